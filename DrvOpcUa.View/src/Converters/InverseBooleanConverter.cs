/*
 * Two-way binding converter that negates a bool in both directions.
 */
using System.Globalization;
using System.Windows.Data;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Converters;

/// <summary>
/// Negates a Boolean value.
/// </summary>
public class InverseBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any non-bool value returns Binding.DoNothing, which leaves the target unchanged.
        return value is bool b ? !b : Binding.DoNothing;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool b ? !b : Binding.DoNothing;
    }
}
