namespace ScadaAdminPresentation.Converters
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    public class ImagePathToBitmapConverter : IValueConverter
    {
        /// <summary>
        /// Only the source-to-target direction is supported, so any write-back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string path || string.IsNullOrWhiteSpace(path)) return null;

            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad; // 立即读取到内存
                if (File.Exists(path))
                {
                    // 用 FileSystem 协议 + 时间戳绕开 URI 同名缓存
                    var baseUri = new Uri(path, UriKind.Absolute).ToString();
                    // The v value is the tick count of the UTC last write time, so rewriting the
                    // file changes the URI string.
                    var bustedUri = $"{baseUri}?v={File.GetLastWriteTimeUtc(path).Ticks}";
                    bitmap.UriSource = new Uri(bustedUri);
                }
                else if (path.StartsWith("pack://application:", StringComparison.OrdinalIgnoreCase))
                {
                    bitmap.UriSource = new Uri(path, UriKind.Absolute);
                }
                else
                {
                    return null;
                }
                bitmap.EndInit();

                bitmap.Freeze(); // 跨线程可用，释放文件句柄
                return bitmap;
            }
            catch (Exception ex)
            {
                // Errors go only to the console, and the binding receives null.
                Console.WriteLine("加载图片失败：" + ex.Message);
                return null;
            }
        }
    }
}
