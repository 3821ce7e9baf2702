/*
 * Turns lambda expressions into observers. ObservePropertyChain converts a path lambda into an
 * ordered property list for PropertyChainObserver, and ObserveCollectionItemProperty takes a
 * single property name for CollectionItemObserver. Both return the observer as IDisposable, and
 * disposing it removes the subscriptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace PropertyChainObserver
{
    public static class PropertyObserverExtensions
    {
        /// <summary>
        /// 监听属性链（支持深层 + 中间对象切换）
        /// </summary>
        public static IDisposable ObservePropertyChain<TSource>(
            this TSource source,
            Expression<Func<TSource, object>> propertyChain,
            Action<object?> onChanged)
            where TSource : INotifyPropertyChanged
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (propertyChain == null) throw new ArgumentNullException(nameof(propertyChain));

            var chain = ExtractPropertyChain(propertyChain);

            return new PropertyChainObserver(source, chain, onChanged);
        }
        /// <summary>
        /// 解析指定的属性表达式链
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        private static List<PropertyInfo> ExtractPropertyChain(LambdaExpression expr)
        {
            var chain = new List<PropertyInfo>();
            var current = expr.Body;

            // ⭐ 属性链
            while (current is MemberExpression || current is UnaryExpression)
            {
                if (current is UnaryExpression unary)
                {
                    if (unary.Operand is MemberExpression m)
                        current = m;
                }

                if (current is not MemberExpression member)
                    break;

                // A field or other non-property member stops the walk, so only the properties
                // outside it are kept; x => x.F.B with field F gives [B].
                if (member.Member is not PropertyInfo prop)
                    break;

                chain.Insert(0, prop);
                current = member.Expression;
            }

            return chain;
        }

        public static IDisposable ObserveCollectionItemProperty<TItem, TProp>(
    this ObservableCollection<TItem> collection,
    Expression<Func<TItem, TProp>> propertyExpression,
    Action onAnyItemChanged)
    where TItem : INotifyPropertyChanged
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (propertyExpression == null)
                throw new ArgumentNullException(nameof(propertyExpression));
            if (onAnyItemChanged == null)
                throw new ArgumentNullException(nameof(onAnyItemChanged));


            // Only the last member is used, so x => x.A.B watches B on each item; the unary case
            // covers a conversion wrapped around the access.
            string propName = GetPropertyName(propertyExpression);
            return new CollectionItemObserver<TItem>(collection, propName, onAnyItemChanged);
        }

        /// <summary>
        /// 从表达式中获取属性名称
        /// </summary>
        private static string GetPropertyName<TItem, TProp>(Expression<Func<TItem, TProp>> expression)
        {
            if (expression.Body is MemberExpression memberExpression)
            {
                if (memberExpression.Member is PropertyInfo propertyInfo)
                    return propertyInfo.Name;
            }
            if (expression.Body is UnaryExpression unary)
            {
                if (unary.Operand is MemberExpression m && m.Member is PropertyInfo pi)
                    return pi.Name;
            }

            // Reached when the body is not a property access, for example a method call or a
            // constant.
            throw new ArgumentException("表达式必须是属性访问", nameof(expression));
        }
    }
}
