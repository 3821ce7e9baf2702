/*
 * Backs the dialog for naming a new .xsv file or renaming an existing one in a folder. The
 * constructor chooses the mode: a blank old name means create, and any other old name means
 * rename. It also loads the localized phrases used for the title, the indexer and the error text.
 * Each change to Name makes the toolkit re-query CanSave, which checks the name against the folder
 * and writes the matching message to Error. Save sets Result and Cancel leaves it false, and both
 * raise CloseEvent so the host can close and then read Result, Name and FullPath.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScadaAdminPresentation.ViewModels.Interfaces;
using ScadaAdminPresentation.ViewModels.View;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace ScadaAdminPresentation.ViewModels.View
{
    public partial class ViewConfigViewModel : ObservableObject, ICloseEvent, ITitle
    {
        public event EventHandler? CloseEvent;

        private Dictionary<string, string>? langDic = null;

        /// <summary>
        /// Each set of the generated Name property re-runs CanSave, so Error updates as the user
        /// types.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private string name = "NewFile";

        [ObservableProperty]
        private string title = "";

        [ObservableProperty]
        private string error = string.Empty;

        public ViewConfigViewModel(string? inputName = null, string? inputOldName = null, string? inputFolder = null)
        {
            if (!string.IsNullOrWhiteSpace(inputName))
                Name = inputName;

            // These properties are still null here, so these lines simply take the inputs.
            OldName ??= inputOldName;
            Folder ??= inputFolder;

            langDic = Scada.Lang.Locale.LoadResourceDictionary("ScadaAdminPresentation.View.ViewConfig");
            Title = string.IsNullOrWhiteSpace(OldName)
                ? Scada.Lang.Locale.GetPhrase(langDic, "New")
                : Scada.Lang.Locale.GetPhrase(langDic, "Rename");
        }

        /// <summary>
        /// Looks up a localized phrase; an unknown key such as "Ok" yields "[Ok]".
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (langDic != null && langDic.ContainsKey(key))
                    return langDic[key];

                return "[" + key + "]";
            }
        }

        public bool Result { get; set; } = false;

        public string? OldName { get; set; } = null;
        public string? Folder { get; set; } = null;

        public string FileName => Name + ".xsv";
        /// <summary>
        /// Folder must be set before this is read; CanSave reads it once Name is non-blank.
        /// </summary>
        public string FullPath => Path.Combine(Folder!, FileName);
        public bool HasChanged => Name != OldName;

        [RelayCommand]
        private void Cancel()
        {
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }

        [RelayCommand(CanExecute = nameof(CanSave))]
        private void Save()
        {
            // Result is set before CloseEvent is raised, so a handler that reads it sees true.
            Result = true;
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }

        private bool CanSave()
        {
            if (string.IsNullOrWhiteSpace(OldName))
            {
                // Thêm mới
                if (string.IsNullOrWhiteSpace(Name))
                {
                    Error = Scada.Lang.Locale.GetPhrase(langDic, "EnterName");
                    return false;
                }
                // A new file may not reuse a name already present in Folder; for example, "Main"
                // fails if Main.xsv exists.
                if (File.Exists(FullPath))
                {
                    Error = Scada.Lang.Locale.GetPhrase(langDic, "DuplicateFilename");
                    return false;
                }
                if (!IsValidName(Name))
                {
                    Error = Scada.Lang.Locale.GetPhrase(langDic, "InvalidFilenameCharacters");
                    return false;
                }
                Error = string.Empty;
                return true;
            }
            else
            {
                // Đổi tên
                if (string.IsNullOrWhiteSpace(Name))
                {
                    Error = Scada.Lang.Locale.GetPhrase(langDic, "EnterName");
                    return false;
                }
                // Renames that differ only in case, such as "Pump" to "pump", skip the existence
                // check.
                if (Name.ToLower() != OldName.ToLower() && File.Exists(FullPath))
                {
                    Error = Scada.Lang.Locale.GetPhrase(langDic, "DuplicateFilename");
                    return false;
                }
                if (!IsValidName(FileName))
                {
                    Error = Scada.Lang.Locale.GetPhrase(langDic, "InvalidFilenameCharacters");
                    return false;
                }
                Error = string.Empty;
                return true;
            }
        }
        /// <summary>
        /// Returns true when the text has none of the platform's invalid file name characters; for
        /// example, "a/b" fails.
        /// </summary>
        public static bool IsValidName(string fileName)
        {
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
            return fileName.IndexOfAny(invalidChars) < 0;
        }
    }
}
