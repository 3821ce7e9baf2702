/*
 * Converter whose Convert returns 0 for any input and whose ConvertBack hands the value back
 * unchanged, whatever the target type, parameter or culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Scada.Comm.Drivers.DrvAcp.View.Converters;

public class AuthenticationModeToIndexConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return 0;
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
