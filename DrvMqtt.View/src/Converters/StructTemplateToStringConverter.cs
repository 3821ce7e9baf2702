using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;

using SelroTor.Models;

namespace Scada.Comm.Drivers.DrvMqtt.View.Converters
{
    /// <summary>
    /// Класс несущий в себе перевод из одного типа в список строк
    /// </summary>
    public class StructTemplateToStringConverter : IValueConverter
    {
        /// <summary>
        /// Перевод
        /// </summary>
        /// <param name="value">ожидаемый входящий тип</param>
        /// <param name="targetType">выходящий/возвращающий тип</param>
        /// <param name="parameter">параметр</param>
        /// <param name="culture">культура</param>
        /// <returns>возвращаемый тип</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A fresh list is built on every call, so the result never tracks later changes to the
            // source collection.
            List<string> listTemplate = [];

            // Any other input, including null, gives an empty list instead of failing the binding.
            if (value is ObservableCollection<StructTemplateModel> collection)
            {
                foreach (StructTemplateModel item in collection)
                {
                    // Names are taken in collection order; duplicates and nulls are kept as they
                    // are.
                    listTemplate.Add(item.TemlateName);
                }
            }
            
            return listTemplate;
        }

        /// <summary>
        /// Перевод
        /// </summary>
        /// <param name="value">ожидаемый входящий тип</param>
        /// <param name="targetType">выходящий/возвращающий тип</param>
        /// <param name="parameter">параметр</param>
        /// <param name="culture">культура</param>
        /// <returns>возвращаемый тип</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is passed back unchanged, so two-way binding does not rebuild a template
            // collection.
            return value;
        }
    }
}
