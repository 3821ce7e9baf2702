namespace Scada.Admin.WPF
{
    /// <summary>
    /// WPF Dialog Helper
    /// </summary>
    public class DialogHelper
    {
        /// <summary>
        /// Runs once before first use, so global WPF resources exist.
        /// </summary>
        static DialogHelper()
        {
            WpfAppInitializer.MakeSureInitialized();
        }
    }
}
