/*
 * Shows modal info, confirm and yes/no/cancel dialogs. Each method builds a view model, sets it as
 * the DataContext of a new view and calls ShowDialog with the title. Confirm and yes/no/cancel
 * return the view model's Result, read after ShowDialog returns. Blank button texts, and the info
 * title, are filled from the language manager resolved from the shared IOC container, under the
 * "SelroTor" section.
 */
using DryIoc;
using Scada.Admin.App.Extension;
using ScadaAdminPresentation.ViewModels.Common;
using ScadaAdminPresentation.Views.Common;
using ScadaAdminPresentation.Views.View;
using QualeNia.Language;
using SelroTor.ViewModels;

namespace ScadaAdminPresentation.Extension
{
    public static class DialogHelper
    {
        public static void ShowInfo(string content, string title = "", string backText = "")
        {
            var languageManager = IOCHelper.Container.Resolve<ILanguageManager>();
            if (string.IsNullOrWhiteSpace(backText))
                backText = languageManager["SelroTor"]["InfoDialogBack"];
            if (string.IsNullOrWhiteSpace(title))
                title = languageManager["SelroTor"]["InfoDialogTitle"];

            // The info dialog passes null for the confirm and cancel texts and only a back text,
            // with the last flag false where ShowConfirm passes true.
            var viewModel = new InfoViewModel(content, title, null, null, backText, false);
            var view = new InfoView() { DataContext = viewModel };
            view.ShowDialog(title);
        }

        /// <summary>
        /// Unlike ShowInfo, a blank or null title is not replaced with a localized default; it is
        /// passed through to the view model and ShowDialog as given.
        /// </summary>
        public static bool ShowConfirm(string content, string? title = null, string okText = "", string cancelText = "")
        {
            var languageManager = IOCHelper.Container.Resolve<ILanguageManager>();
            if (string.IsNullOrWhiteSpace(okText))
                okText = languageManager["SelroTor"]["DialogConfrim"];
            if (string.IsNullOrWhiteSpace(cancelText))
                cancelText = languageManager["SelroTor"]["DialogCancel"];

            var viewModel = new InfoViewModel(content, title, okText, cancelText, null, true);
            var view = new InfoView() { DataContext = viewModel };
            view.ShowDialog(title);
            return viewModel.Result;
        }

        /// <summary>
        /// No localized defaults are applied here, and the nullable Result can carry a third
        /// outcome besides true and false.
        /// </summary>
        public static bool? ShowYesNoCancel(string content, string? title)
        {
            var viewModel = new YesNoCancelDialogViewModel(content, title);
            var view = new YesNoCancelDialogView() { DataContext = viewModel };
            view.ShowDialog(title);
            return viewModel.Result;
        }
    }
}
