/*
 * Runs one callback whenever a chosen property changes on any element of an ObservableCollection,
 * and also whenever the collection itself changes. The constructor subscribes to every current
 * element first and only then to CollectionChanged. Each element subscription is recorded as an
 * item/handler pair so that exactly that delegate can be removed later. Collection events detach
 * handlers for removed items and attach handlers for new ones, and Dispose removes all of them
 * along with the collection subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

/// <summary>
/// ObservableCollection 元素属性监听器
/// 当集合中单个元素的某个属性变化时通知
/// </summary>
/// <typeparam name="T">集合元素类型，必须实现 INotifyPropertyChanged</typeparam>
public class CollectionItemObserver<T>
    : IDisposable
    where T : INotifyPropertyChanged
{
    private readonly ObservableCollection<T> _collection;
    private readonly string _propertyName;

    /// <summary>
    /// Holds one entry per Attach call, because only the stored delegate instance can be
    /// unsubscribed; an item present twice in the collection gets two entries.
    /// </summary>
    private readonly List<(T Item, PropertyChangedEventHandler Handler)> _handlers = new();
    private readonly Action _onAnyChanged;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="collection">目标集合</param>
    /// <param name="propertyName">要监听的属性名</param>
    /// <param name="onAnyChanged">任意元素属性变化时的回调</param>
    public CollectionItemObserver(
        ObservableCollection<T> collection,
        string propertyName,
        Action onAnyChanged)
    {
        _collection = collection;
        _propertyName = propertyName;
        _onAnyChanged = onAnyChanged;

        AttachAll();

        _collection.CollectionChanged += OnCollectionChanged;
    }

    /// <summary>
    /// 给现有元素挂事件
    /// </summary>
    private void AttachAll()
    {
        foreach (var item in _collection)
        {
            Attach(item);
        }
    }

    /// <summary>
    /// 挂单个元素的事件
    /// </summary>
    private void Attach(T item)
    {
        // 创建一个判断是否要执行的测试方法
        // 当监听的属性值变化时，触发回调
        PropertyChangedEventHandler handler = (s, e) =>
        {
            // A null or empty PropertyName means all properties changed, so it counts as a change
            // of the watched one.
            if (e.PropertyName == _propertyName || string.IsNullOrEmpty(e.PropertyName))
                _onAnyChanged();
        };

        item.PropertyChanged += handler;
        _handlers.Add((item, handler));
    }

    /// <summary>
    /// 取消单个元素的事件
    /// </summary>
    private void Detach(T item)
    {
        // When nothing matches, Find returns the default tuple whose handler is null, so nothing
        // is removed; otherwise only the first matching entry goes.
        var entry = _handlers.Find(h => h.Item1.Equals(item));
        if (entry.Item2 != null)
        {
            item.PropertyChanged -= entry.Item2;
            _handlers.Remove(entry);
        }
    }

    /// <summary>
    /// 监听集合本身变化（增删改）
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            // A Reset carries no list of old items, so every recorded handler is dropped and the
            // current contents are attached again.
            foreach (var (item, handler) in _handlers)
            {
                item.PropertyChanged -= handler;
            }
            _handlers.Clear();
            AttachAll();
        }

        if (e.OldItems != null)
        {
            foreach (T item in e.OldItems)
            {
                Detach(item);
            }
        }

        if (e.NewItems != null)
        {
            foreach (T item in e.NewItems)
            {
                Attach(item);
            }
        }

        // Fires once for any collection change, after the subscriptions have been brought up to
        // date.
        _onAnyChanged();
    }

    /// <summary>
    /// 释放所有事件
    /// </summary>
    public void Dispose()
    {
        foreach (var (item, handler) in _handlers)
        {
            item.PropertyChanged -= handler;
        }

        _handlers.Clear();
        _collection.CollectionChanged -= OnCollectionChanged;
    }
}
