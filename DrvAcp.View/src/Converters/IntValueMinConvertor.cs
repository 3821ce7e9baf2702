/*
 * Converter that passes the value through unchanged in both directions; the static DisplayName is
 * a settable string shared by all instances and is not read here.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Scada.Comm.Drivers.DrvAcp.View.Converters;

public class IntValueMinConvertor : IValueConverter
{
    public static string DisplayName { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
