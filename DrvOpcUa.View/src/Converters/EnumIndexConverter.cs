using System.Globalization;
using System.Windows.Data;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Converters;

/// <summary>
/// Converts an enumeration value to the index of its entry in a list that starts at the value given
/// as the parameter (0 when none), and an index back to the value.
/// </summary>
public class EnumIndexConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is Enum ? System.Convert.ToInt32(value) - GetFirstValue(parameter) : -1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is int index && index >= 0
            ? Enum.ToObject(targetType, index + GetFirstValue(parameter))
            : Binding.DoNothing;
    }

    private static int GetFirstValue(object parameter) =>
        parameter == null ? 0 : int.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
}
