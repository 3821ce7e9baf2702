/*
 * Backs the subscription editor: SetSubscriptionConfigVm swaps in a SubscriptionConfigVm and
 * clears IsModified, then watches its property changes. Each change sets IsModified and passes the
 * display name and modified state to the device configuration view model. CloseWin detaches the
 * handler and sets the object to null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DryIoc;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using System.ComponentModel;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels.UserControls
{
    public class CtrlSubscriptionViewModel : SelroTor.ViewModels.ViewModelBase
    {
        public bool IsModified = false;
        /// <summary>
        /// Starts as an empty instance, so bindings have an object before the first
        /// SetSubscriptionConfigVm call.
        /// </summary>
        private SubscriptionConfigVm _SubscriptionConfigObj = new SubscriptionConfigVm();
        public CtrlSubscriptionViewModel()
        {
            LangCtrlSubscription = SelroTor.ViewModels.IOCHelper.Container.Resolve<QualeNia.Language.ILanguageManager>()["Scada.Comm.Drivers.DrvOpcUa.View.Controls.CtrlSubscription"];
        }

        public QualeNia.Language.ILanguageDictionary LangCtrlSubscription { get; set; }

        public SubscriptionConfigVm SubscriptionConfigObj
        {
            get { return _SubscriptionConfigObj; }
            set { SetProperty(ref _SubscriptionConfigObj, value); }
        }

        public void SetSubscriptionConfigVm(SubscriptionConfigVm configVm)
        {
            // A null argument leaves the current subscription and its handler in place.
            if (configVm == null)
            {
                return;
            }
            // The null check also covers a prior CloseWin, which leaves the field null.
            if(_SubscriptionConfigObj!=null)
            {
                _SubscriptionConfigObj.PropertyChanged -= OnSubscriptionConfigObjPropertyChanged;
            }
            SubscriptionConfigObj=configVm;
            // Reset before subscribing, so assigning the object itself is not reported as an edit.
            IsModified = false;
            _SubscriptionConfigObj.PropertyChanged += OnSubscriptionConfigObjPropertyChanged;
        }

        private void OnSubscriptionConfigObjPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            IsModified = true;
            // Sends the edited subscription's display name and the modified state to the device
            // configuration view model.
            ViewModelLocatorCustom.DeviceConfigVm.SetDeviceCurrentNodeName(SubscriptionConfigObj.DisplayName);
            ViewModelLocatorCustom.DeviceConfigVm.SetDeviceConfigModified();
        }
        public void CloseWin()
        {
            if(_SubscriptionConfigObj!=null)
            {
                _SubscriptionConfigObj.PropertyChanged -= OnSubscriptionConfigObjPropertyChanged;
            }
            SubscriptionConfigObj = null;
        }
    }
}
