/*
 * A XAML markup extension that looks up a localized string by the key written in markup, using the
 * resource dictionary key that the target element holds through Localization.
 */
using System.Windows;
using System.Windows.Markup;

namespace Scada.Admin.WPF
{

    /// <summary>
    /// 本地化扩展
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocExtension : MarkupExtension
    {
        public string Key { get; set; }

        public LocExtension(string key)
        {
            Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetObject as DependencyObject;
            // If there is no target, or it is not a DependencyObject, no lookup happens; the key
            // comes back in brackets, e.g. "[Title]".
            if (target == null)
                return $"[{Key}]";

            return Scada.Lang.Locale.Get(Scada.Admin.WPF.Localization.GetResourceDictionaryKey(target), Key);
        }
    }

}
