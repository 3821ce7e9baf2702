/*
 * Converter whose Convert and ConvertBack both return the incoming value as it is, without looking
 * at target type, parameter or culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Scada.Comm.Drivers.DrvAcp.View.Converters;

public class SecurityPolicyToIndexConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
