using System;
using System.ComponentModel;

/// <summary>
/// 弱引用事件管理器，防止内存泄漏
/// </summary>
public static class WeakEventHelper
{
    /// <summary>
    /// 绑定属性变更事件
    /// </summary>
    /// <typeparam name="T">源对象类型</typeparam>
    /// <param name="source">源对象，必须实现INotifyPropertyChanged</param>
    /// <param name="propertyExpression">属性表达式</param>
    /// <param name="onChanged">属性变更时执行的回调方法</param>
    public static void BindPropertyChanged<T, TProperty>(
        T source,
        System.Linq.Expressions.Expression<Func<T, TProperty>> propertyExpression,
        Action onChanged)
        where T : class, INotifyPropertyChanged
    {
        // Null arguments return without subscribing or calling back.
        if (source == null || onChanged == null || propertyExpression == null)
            return;

        // 存储弱引用，防止内存泄漏
        // The reference is to the subscriber (the callback's target); the handler keeps only it and the method,
        // so a lambda that captures locals stops being called once nothing else holds it.
        var weakRef = new WeakReference(onChanged.Target);
        var method = onChanged.Method;

        // 获取属性名称
        string propertyName = GetPropertyName(propertyExpression);

        // 订阅初始值
        if (source is not null)
        {
            // 触发一次以确保正确绑定
            propertyExpression.Compile().Invoke(source);
            // The callback runs once right away, so the caller starts from the current value.
            onChanged.Invoke();
        }

        // 创建一个弱事件处理程序
        PropertyChangedEventHandler handler = null!;
        // The handler is declared first so the lambda can refer to itself and unsubscribe.
        handler = (sender, e) =>
        {
            // 只处理指定属性的变更
            if (e.PropertyName != propertyName)
                return;

            // 检查弱引用是否仍然有效 (a static callback has no target to lose)
            object? target = weakRef.Target;
            if (target != null || method.IsStatic)
            {
                // 执行回调
                method.Invoke(target, System.Reflection.BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            else
            {
                // 如果对象已经被回收，移除事件订阅
                source.PropertyChanged -= handler;
            }
        };

        // 订阅属性变更事件
        source.PropertyChanged += handler;
    }

    /// <summary>
    /// 从表达式中获取属性名称
    /// </summary>
    private static string GetPropertyName<T, TProperty>(System.Linq.Expressions.Expression<Func<T, TProperty>> expression)
    {
        // Only a member-access body is accepted; anything else throws ArgumentException.
        if (expression.Body is System.Linq.Expressions.MemberExpression memberExpression)
        {
            return memberExpression.Member.Name;
        }

        throw new ArgumentException("Expression must be a member expression", nameof(expression));
    }
}
