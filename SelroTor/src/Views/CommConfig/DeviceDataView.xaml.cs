/*
 * Code-behind for the device data view plus a binding converter. The view only loads its markup
 * and is tied to DeviceDataViewModel by attribute. The converter strips a leading bracketed tag
 * from string values before they are displayed.
 */
using System;
using System.Windows.Controls;
using QualeNia.AutoRegister.Attributes;
using SelroTor.ViewModels.CommConfig;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SelroTor.Views.CommConfig
{
    /// <summary>
    /// DeviceDataView.xaml 的交互逻辑
    /// </summary>
    [RegisterAsView(typeof(DeviceDataViewModel))]
    public partial class DeviceDataView : UserControl
    {
        public DeviceDataView()
        {
            InitializeComponent();
        }
    }

    public class RemoveBracketPrefixConverter : IValueConverter
    {
        /// <summary>
        /// The lazy match stops at the first closing bracket and also takes the whitespace after
        /// it, so "[COM1] Temp" becomes "Temp" and "[a][b] x" becomes "[b] x".
        /// </summary>
        private static readonly Regex BracketPrefixRegex = new Regex(@"^\[.*?\]\s*", RegexOptions.Compiled);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not strings, including null, are returned unchanged.
            if (value is string input)
            {
                return BracketPrefixRegex.Replace(input, "");
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
