using ScadaAdminPresentation.Extension;

namespace XvisualControls.Helper
{
    /// <summary>
    /// Dialogs for the controls library, shown through the presentation library's dialog helper.
    /// </summary>
    public static class DialogHelperControl
    {
        /// <summary>
        /// Shows an information dialog; button is the text of its only button.
        /// </summary>
        public static void ShowInfo(string content, string title = "", string button = "")
        {
            DialogHelper.ShowInfo(content, title, button);
        }
    }
}
