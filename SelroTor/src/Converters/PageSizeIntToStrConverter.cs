/*
 * Two page-size converters that share the sentinel 100000 for "All". The first turns a collection
 * of sizes into label strings and back. The second maps the selected size to a label with the
 * static ItemAndPage suffix and back.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace SelroTor.Converters;

public class PageSizeIntToStrConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Any value that is not an ObservableCollection<int> gives an empty array.
        ObservableCollection<int> sizeList = value as ObservableCollection<int>;

        var pageList = new List<string>();
        if (sizeList != null && sizeList.Count > 0)
        {
            foreach (var item in sizeList)
            {
                // Example: sizes {5, 20, 100000} become {"5", "20", "All"}, since only values
                // above 99999 are shown as "All".
                if(item > 99999)
                {
                    pageList.Add("All");
                }
                else
                {
                    pageList.Add(item.ToString());
                }
            }
        }
        return pageList.ToArray();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        ObservableCollection<int> sizeList = value as ObservableCollection<int>;
        // Only a List<string> is converted back. Any other value returns sizeList as cast above,
        // which is null unless the value was already an ObservableCollection<int>.
        var pageList = value as List<string>;
        if (pageList != null)
        {
            sizeList = new ObservableCollection<int>();
            foreach (var item in pageList)
            {
                if (item.Equals("All"))
                {
                    // "All" maps back to 100000, the first value above the 99999 threshold used in
                    // Convert.
                    sizeList.Add(100000);
                }
                else
                {
                    var maxSize = 0;
                    // Entries that are neither "All" nor an integer are dropped.
                    if (int.TryParse(item,out maxSize))
                    {
                        sizeList.Add(maxSize);
                    }
                }
            }
           
        }
        return sizeList;
    }
}

public class PageSizeSelectStrToIntConverter : IValueConverter
{
    /// <summary>
    /// The suffix is static, so one assignment changes the labels of every instance; it is appended
    /// only to 5, 10 and 20.
    /// </summary>
    public static string ItemAndPage = "";
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The cast throws if the bound value is not a boxed int.
        int id = (int)value;
        if (id >= 0)
        {

            if (id == 5)
            {
                return "5" + ItemAndPage;
            }
            else if (id == 10)
            {
                return "10" + ItemAndPage;
            }
            else if (id == 20)
            {
                return "20" + ItemAndPage;
            }
            else if(id == 100000)
            {
                return "All";
            }
        }
        // Other sizes, such as 50 or a negative number, pass through unchanged as an int rather
        // than a string.
        return value;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var str = value as string;
        // A cleared selection, or a value that is no text, leaves the page size as it is.
        if (str == null)
        {
            return Binding.DoNothing;
        }
        // Checks run in order, and "5" is tested before "10" and "20"; other text with no match
        // gives 5.
        if (str.Contains("5"))
        {
            return 5;
        }
        else if (str.Contains("10"))
        {
            return 10;
        }
        else if (str.Contains("20"))
        {
            return 20;
        }
        else if(str.Equals("All"))
        {
          return 100000;
        }
        return 5;
    }
}
