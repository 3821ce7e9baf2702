/*
 * Markup extension that copies Source and Path from the given Binding into a new one-way Binding
 * and returns that binding's provided value. Binding must be set, or ProvideValue throws.
 */
using System.Windows.Data;
using System.Windows.Markup;

namespace SelroTor.Converters
{
    public class LanguageBindingExtension : MarkupExtension
    {
        public Binding Binding { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding
            {
                Source = Binding.Source,
                Path = Binding.Path,
                Mode = BindingMode.OneWay
            }.ProvideValue(serviceProvider);
        }
    }
}
