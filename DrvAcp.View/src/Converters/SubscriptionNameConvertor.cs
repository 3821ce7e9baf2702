/*
 * Swaps an empty name with the static DisplayName shared by all instances. Example with
 * DisplayName "Sub": Convert("") gives "Sub", Convert("Sub") gives "", and ConvertBack("") gives
 * "Sub". Non-string values, null included, pass through.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Scada.Comm.Drivers.DrvAcp.View.Converters;

public class SubscriptionNameConvertor : IValueConverter
{
    public static string DisplayName { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string str)
        {
            if (string.IsNullOrEmpty(str) || str == "") value = DisplayName;
            if (str.Equals(DisplayName)) value = string.Empty;
        }

        return value;
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string str)
        {
            if (string.IsNullOrEmpty(str) || str == "") value = DisplayName;
        }

        return value;
    }
}
