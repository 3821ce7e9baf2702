/*
 * Registers an inheritable attached property that holds a resource dictionary key. Setting it on a
 * window or panel lets descendant elements read the same key, and LocExtension uses that key to
 * choose where to look up its strings.
 */
using System.Windows;

namespace Scada.Admin.WPF
{
    /// <summary>
    /// 本地化
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// 国际化资源专用的依赖项属性（不可被外部反射直接操作以改变key，做的只是个引用而已）
        /// </summary>
        public static readonly DependencyProperty ResourceDictionaryKeyProperty =
            DependencyProperty.RegisterAttached("ResourceDictionaryKey", typeof(string), typeof(Localization),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// 设置国际化资源专用的依赖项属性（不可被外部反射直接操作以改变key）
        /// </summary>
        public static void SetResourceDictionaryKey(DependencyObject element, string value)
        {
            // Descendants that have not set their own value inherit this one, so setting it once
            // on a root element covers the whole subtree.
            element.SetValue(ResourceDictionaryKeyProperty, value);
        }

        /// <summary>
        /// 取国际化资源专用的依赖项属性（不可被外部反射直接操作以改变key）
        /// </summary>
        public static string GetResourceDictionaryKey(DependencyObject element)
        {
            // Returns the value set on this element or inherited from an ancestor, or null when
            // neither has set one.
            return (string)element.GetValue(ResourceDictionaryKeyProperty);
        }
    }

}
