/*
 * Edits one command configuration shown in a user control. SetCommandConfigVm takes the caller's
 * object itself, not a copy, and subscribes to it. Each later property change marks this view
 * model and the shared device configuration as modified and pushes the command's DisplayName to
 * the device view. CnlType shows the payload type that the object reports.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DryIoc;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using QualeNia.Language;
using SelroTor.ViewModels;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels.UserControls
{
    public partial class CtrlCommandViewModel : ViewModelBase
    {
        public bool IsModified = false;

        [ObservableProperty]
        private ObservableCollection<string> _DataTypeItems;

        [ObservableProperty]
        private string _CnlType;

        private CommandConfigVm _CommandConfigObj = new CommandConfigVm();

        public ILanguageDictionary LangCtrlCommand { get; set; }

        public CtrlCommandViewModel()
        {

            LangCtrlCommand = IOCHelper.Container.Resolve<ILanguageManager>()["Scada.Comm.Drivers.DrvOpcUa.View.Controls.CtrlCommand"];
            // Choices are the keys of KnownTypes.Types, in that dictionary's enumeration order.
            DataTypeItems = new(KnownTypes.Types.Keys.ToArray().ToList());
        }

        public CommandConfigVm CommandConfigObj
        {
            get { return _CommandConfigObj; }
            set { SetProperty(ref _CommandConfigObj, value); }
        }

        [RelayCommand]
        void ClearExplain()
        {
            if (CommandConfigObj != null)
            {
                CommandConfigObj.Explain = string.Empty;
            }

        }

        [RelayCommand]
        void DataTypeChanged()
        {
            RefreshCnlType();
        }


        public void SetCommandConfigVm(CommandConfigVm? itemConfig)
        {
            if (itemConfig == null) return;

            if (_CommandConfigObj != null)
            {
                _CommandConfigObj.PropertyChanged -= OnCommandConfigObjPropertyChanged;
            }

            CommandConfigObj = itemConfig;

            // RefreshCnlType sets IsModified to true, so the reset on the next line must follow
            // it.
            RefreshCnlType();
            IsModified = false;
            _CommandConfigObj.PropertyChanged += OnCommandConfigObjPropertyChanged;
        }

        private void RefreshCnlType()
        {
            if (CommandConfigObj == null) return;
            // The shown text is the ToString of whatever ReadPayloadType returns for the current
            // settings.
            CnlType = CommandConfigObj?.ReadPayloadType().ToString() ?? "";
            IsModified = true;
        }

        private void OnCommandConfigObjPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            IsModified = true;

            // Uses the locator's cached DeviceConfigViewModel, so this reaches the single device
            // view shared across the application.
            ViewModelLocatorCustom.DeviceConfigVm.SetDeviceCurrentNodeName(CommandConfigObj.DisplayName);
            ViewModelLocatorCustom.DeviceConfigVm.SetDeviceConfigModified();
        }

        public void CloseWin()
        {
            if (_CommandConfigObj != null)
            {
                _CommandConfigObj.PropertyChanged -= OnCommandConfigObjPropertyChanged;
            }

            // Setting the property raises change notification, and ClearExplain and RefreshCnlType
            // then do nothing until a new object is set.
            CommandConfigObj = null;
        }
    }
}
