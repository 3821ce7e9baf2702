/*
 * Backs a simple message dialog with observable text for the title, the content and the button
 * labels, plus a needConfirm flag. The Cancel and Confirm commands store the choice in Result and
 * then raise CloseEvent, so a listener on CloseEvent can close the view and read Result
 * afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScadaAdminPresentation.ViewModels.Interfaces;
using System;
using SelroTor.ViewModels;


namespace ScadaAdminPresentation.ViewModels.Common
{
    public partial class InfoViewModel: ViewModelBase, ICloseEvent, ITitle
    {        
        // Properties
        [ObservableProperty]
        private string title = "";

        [ObservableProperty]
        private string content = "";

        [ObservableProperty]
        private string okText = "";

        [ObservableProperty]
        private string cancelText = "";

        [ObservableProperty]
        private string backText = "";

        [ObservableProperty]
        private bool needConfirm = false;

        /// <summary>
        /// Only content is required. The title and button texts are passed straight through, and
        /// needConfirm defaults to false.
        /// </summary>
        public InfoViewModel(string content, string? title = null, string? okText = null, string? cancelText = null, string? backText = null, bool needConfirm = false)
        {
            Content = content;
            // A null argument replaces the empty-string default, so any title or button text that
            // is left out ends up null.
            Title = title;
            OkText = okText;
            CancelText = cancelText;
            BackText = backText;
            NeedConfirm = needConfirm;
        }

        public event EventHandler? CloseEvent;

        /// <summary>
        /// Result stays false until Confirm runs, so a dialog closed without either command reads
        /// the same as a cancel.
        /// </summary>
        public bool Result { get; set; }

        [RelayCommand]
        private void Cancel()
        {
            Result = false;
            // Result is set before the event fires, so handlers already see the choice. With no
            // subscriber, only Result changes.
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }

        [RelayCommand]
        private void Confirm()
        {
            Result = true;
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
