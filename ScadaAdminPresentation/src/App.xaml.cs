using System.Windows;

namespace ScadaAdminPresentation
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// 
    public partial class App : Application
    {
        public App() : base()
        {
            // Loads App.xaml, including its StartupUri and application resources.
            InitializeComponent();
        }
    }
}
