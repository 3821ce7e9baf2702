/*
 * Backs the item editor: SetItemConfigVm attaches an ItemConfigVm, chooses struct or array layout
 * from its data type name and shows its payload type. Afterwards any property change on that item
 * sets IsModified and reports the node name and modified state to the device configuration view
 * model. CloseWin detaches the handler and clears the item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DryIoc;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels.UserControls
{
    public partial class CtrlItemViewModel : SelroTor.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Set by RefreshCnlType and by item property changes, and cleared only by SetItemConfigVm,
        /// after its own RefreshCnlType call.
        /// </summary>
        public bool IsModified = false;
        public CtrlItemViewModel()
        {
            LangCtrlItem = SelroTor.ViewModels.IOCHelper.Container.Resolve<QualeNia.Language.ILanguageManager>()["Scada.Comm.Drivers.DrvOpcUa.View.Controls.CtrlItem"];
            // The data type choices are the key names of KnownTypes.Types.
            DataTypeItems = new ObservableCollection<string>(KnownTypes.Types.Keys.ToArray<string>().ToList());
        }
        public QualeNia.Language.ILanguageDictionary LangCtrlItem { get; set; }
        [ObservableProperty]
        private ObservableCollection<string> _DataTypeItems;
        [ObservableProperty]
        private string _TxtTagNum;
        [RelayCommand]
        private void ClearExplain()
        {
            if (ItemConfigObj != null)
            {
                ItemConfigObj.Explain = string.Empty;
            }
        }
        private ItemConfigVm _ItemConfigObj;
        public ItemConfigVm ItemConfigObj
        {
            get { return _ItemConfigObj; }
            set { SetProperty(ref _ItemConfigObj, value); }
        }
        [ObservableProperty]
        private string _TbCnltype;

        /// <summary>
        /// Changing the data type or the array flag changes the payload type, so both commands
        /// recompute the text.
        /// </summary>
        [RelayCommand]
        private void DataTypeChanged()
        {
            RefreshCnlType();
        }

        [RelayCommand]
        private void IsArrayChanged()
        {
            RefreshCnlType();
        }
        [RelayCommand]
        private void IsStructChanged()
        {

        }
        [ObservableProperty]
        private double _IsArrayRowHeight = 60;
        [ObservableProperty]
        private bool _IsStructEnable = false;
        [ObservableProperty]
        private bool _DataTypeIsReadOnly = true;
        public void SetItemConfigVm(ItemConfigVm itemConfig)
        {
            if (itemConfig == null)
            {
                return;
            }
            // The previous item is detached first, so edits to it no longer flag this editor as
            // modified.
            if (_ItemConfigObj != null)
            {
                _ItemConfigObj.PropertyChanged -= OnItemConfigObjPropertyChanged;
            }
            ItemConfigObj = itemConfig;
            // DataTypeName must be non-null, because Equals is called on it; for "STRUCT" or
            // "Opc.Ua.ExtensionObject" the array row collapses to height 0 and the data type
            // becomes editable.
            if (_ItemConfigObj.DataTypeName.Equals("STRUCT")|| _ItemConfigObj.DataTypeName.Equals("Opc.Ua.ExtensionObject"))
            {
                IsStructEnable = true;
                IsArrayRowHeight = 0;
                DataTypeIsReadOnly = false;

            }
            else
            {
                IsStructEnable = false;
                IsArrayRowHeight = 60;
                DataTypeIsReadOnly = true;
            }
            RefreshCnlType();
            // Cleared after RefreshCnlType, which sets the flag, so merely loading an item does
            // not count as an edit.
            IsModified = false;
            // Subscribed only after the reset, so only later edits mark the item modified.
            _ItemConfigObj.PropertyChanged += OnItemConfigObjPropertyChanged;
        }
        private void RefreshCnlType()
        {
            if (ItemConfigObj == null)
            {
                return;
            }
            // Shows the item's payload type as text.
            TbCnltype = ItemConfigObj?.ReadPayloadType().ToString() ?? "";
            IsModified = true;
        }
        private void OnItemConfigObjPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            IsModified = true;
            // Every property change also pushes the item's current display name and the modified
            // state to the device configuration view model.
            ViewModelLocatorCustom.DeviceConfigVm.SetDeviceCurrentNodeName(ItemConfigObj.DisplayName);
            ViewModelLocatorCustom.DeviceConfigVm.SetDeviceConfigModified();
        }
        /// <summary>
        /// Detaches before clearing, so the closed item no longer raises modified notices.
        /// </summary>
        public void CloseWin()
        {
            if (_ItemConfigObj != null)
            {
                _ItemConfigObj.PropertyChanged -= OnItemConfigObjPropertyChanged;
            }
            ItemConfigObj = null;
        }

    }
}
