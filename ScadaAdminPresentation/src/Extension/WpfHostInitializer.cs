/*
 * Creates the WPF App once per process and keeps it running until it is shut down explicitly.
 */
using System.Windows;

namespace ScadaAdminPresentation.Extension
{
    public static class WpfHostInitializer
    {
        private static bool _isInitialized = false;

        public static void Initialize()
        {
            if (!_isInitialized)
            {
                // Khởi tạo Application và đặt ShutdownMode
                var app = new App();
                // The app stays alive after its last window closes.
                app.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                _isInitialized = true;
            }
        }
    }
}
