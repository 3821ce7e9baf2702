using System.Windows;
using System.Windows.Controls;

namespace ScadaAdminPresentation
{
    /// <summary>
    /// MainWindow.xaml Tương tác logic
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow() : base()
        {
            InitializeComponent();

            // The window closes itself once loaded; at 1x1 with no taskbar button it is never
            // noticeably shown.
            this.Loaded += MainWindow_Loaded;

            // Thiết lập để cửa sổ gần như không hiện diện
            this.Height = 1;
            this.Width = 1;
            this.ShowInTaskbar = false;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Đóng cửa sổ ngay lập tức
            this.Close();
        }
    }
}
