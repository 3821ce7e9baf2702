/*
 * Watches a property path such as root.A.B and reports the value at its end each time any link
 * changes. RebindChain walks the path from the root and subscribes to every notifying object on
 * the way, listening only for the one property that object contributes. When that property
 * changes, the whole path is unbound and walked again from the root, and the callback receives the
 * new end value. If the end value itself notifies, any change on it re-reads the last property
 * from its owner. The two lists are filled in step, so index i of one matches index i of the
 * other.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;

using System.Linq.Expressions;
using System.Reflection;


namespace PropertyChainObserver
{
    internal class PropertyChainObserver : IDisposable
    {
        private readonly List<PropertyInfo> _chain;
        private readonly Action<object?> _onChanged;

        private readonly List<INotifyPropertyChanged> _currentObjects = new();
        private readonly List<PropertyChangedEventHandler> _handlers = new();

        // ⭐⭐⭐ 缓存最后一个属性
        private INotifyPropertyChanged? _finalObject;
        private PropertyChangedEventHandler? _finalHandler;

        public PropertyChainObserver(
            object root,
            List<PropertyInfo> chain,
            Action<object?> onChanged)
        {
            _chain = chain;
            _onChanged = onChanged;

            RebindChain(root);
        }

        private void RebindChain(object root)
        {
            UnbindAll();

            object? current = root;
            // The object that holds the last property, read again when the final value changes.
            object? owner = null;

            // 处理中间属性
            for (int i = 0; i < _chain.Count; i++)
            {
                // A null link ends the walk with a null report; handlers already attached to
                // earlier links stay in place, so a later change there triggers a rebind.
                if (current == null)
                {
                    _onChanged(null);
                    return;
                }

                var prop = _chain[i];
                var obj = current;
                owner = obj;

                var next = prop.GetValue(obj);

                if (obj is INotifyPropertyChanged inpc)
                {
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (e.PropertyName == prop.Name || string.IsNullOrEmpty(e.PropertyName))
                        {
                            // Rebuilding from the root re-reads every link below it; for example,
                            // replacing root.A with a new object moves the B subscription onto
                            // that object.
                            RebindChain(root);
                        }
                    };

                    inpc.PropertyChanged += handler;

                    _currentObjects.Add(inpc);
                    _handlers.Add(handler);
                }

                current = next;
            }
            // ⭐⭐⭐ 处理最后一个属性（关键）
            if (current is INotifyPropertyChanged lastInpc)
            {
                _finalObject = lastInpc;

                _finalHandler = (s, e) =>
                {
                    var lastProp = _chain[_chain.Count - 1];


                    var newValue = lastProp.GetValue(owner);


                    _onChanged(newValue);
                };

                lastInpc.PropertyChanged += _finalHandler;
            }

            // 初始回调
            _onChanged(current);
        }

        private void UnbindAll()
        {
            for (int i = 0; i < _currentObjects.Count; i++)
            {
                _currentObjects[i].PropertyChanged -= _handlers[i];
            }

            _currentObjects.Clear();
            _handlers.Clear();

            // ⭐⭐⭐ 解绑最后一个属性
            if (_finalObject != null && _finalHandler != null)
            {
                _finalObject.PropertyChanged -= _finalHandler;
                _finalObject = null;
                _finalHandler = null;
            }
        }
        public void Dispose()
        {
            UnbindAll();
        }
    }
}
