/*
 * Turns an icon name string into a new WPF element. Names ending in .png are loaded as embedded
 * bitmaps and wrapped in an Image, and any other name is parsed as a PackIconKind.
 */
using MaterialDesignThemes.Wpf;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SelroTor.Converters;

public class IconPathToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, empty or non-string values give no icon.
        if (value is not string iconPath || string.IsNullOrEmpty(iconPath))
            return null;

        // 处理PNG图标
        if (iconPath?.ToLower().EndsWith(".png") == true)
        {
            // The path is taken relative to the SelroTor.Resources embedded resource prefix.
            var bitmap = LoadBitmapFromEmbeddedResource("SelroTor.Resources." + iconPath);
            // A missing resource or a load error makes the loader return null.
            if (bitmap != null)
            {
                return new Image { Source = bitmap };
            }
            return null; // 加载失败
        }

        // 处理MaterialDesignIcons
        if (Enum.TryParse<PackIconKind>(iconPath, out var packIconKind))
        {
            // 创建新实例避免重复使用同一个引用
            return new PackIcon { Kind = packIconKind };
        }

        // A name that is neither a .png nor a PackIconKind name (the parse is case-sensitive)
        // gives null.
        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // One-way only; binding back to the source throws.
        throw new NotSupportedException();
    }

    // 从嵌入资源加载BitmapImage
    public static BitmapImage LoadBitmapFromEmbeddedResource(string resourcePath)
    {
        try
        {
            // The executing assembly is the one that contains this converter, so icons must be
            // embedded there.
            var assembly = Assembly.GetExecutingAssembly();
            // The returned files are not used, and are closed again.
            foreach (var file in assembly.GetFiles())
                file.Dispose();
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            {
                // A wrong resource name gives a null stream rather than an exception.
                if (stream == null) return null;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad reads the whole stream during EndInit, so the image stays valid after the
                // using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                image.Freeze();
                return image;
            }
        }
        catch
        {
            // Any exception while reading or decoding is swallowed and gives null.
            return null;
        }
    }
}
