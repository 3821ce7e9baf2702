/*
 * Backs a three-way dialog whose button labels come from a loaded resource dictionary rather than
 * from arguments. Yes, No and Cancel set Result to true, false and null, and each then raises
 * CloseEvent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScadaAdminPresentation.ViewModels.Interfaces;
using System;
using SelroTor.ViewModels;

namespace ScadaAdminPresentation.ViewModels.Common
{
    public partial class YesNoCancelDialogViewModel : ViewModelBase, ICloseEvent, ITitle
    {
        // Properties
        [ObservableProperty]
        private string title = "";

        [ObservableProperty]
        private string content = "";

        [ObservableProperty]
        private string yesText = "";

        [ObservableProperty]
        private string noText = "";

        [ObservableProperty]
        private string cancelText = "";

        public YesNoCancelDialogViewModel(string content, string? title = null)
        {
            // The dictionary must be loaded first, because the label lookups below read from it
            // through the base indexer by property name.
            LoadResourceDictionary("ScadaAdminPresentation.Common.YesNoCancelDialog");
            Content = content;
            // A null title replaces the empty-string default.
            Title = title;
            YesText = this[nameof(YesText)];
            NoText = this[nameof(NoText)];
            CancelText = this[nameof(CancelText)];
        }

        public event EventHandler? CloseEvent;

        /// <summary>
        /// Result is null both before any command runs and after Cancel, so a listener cannot tell
        /// these two cases apart.
        /// </summary>
        public bool? Result { get; set; }

        [RelayCommand]
        private void Yes()
        {
            Result = true;
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }

        [RelayCommand]
        private void No()
        {
            Result = false;
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }

        [RelayCommand]
        private void Cancel()
        {
            Result = null;
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
