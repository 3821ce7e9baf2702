/*
 * Backs the OPC UA security options window. The constructor fills localized choice lists, and
 * SetSecurityOptions copies a connection's settings into OpcConnectionVm and starts watching it,
 * so any later property change sets IsModified. The commands adjust dependent fields as the user
 * changes mode. Save and Cancel record the outcome in IsSave, detach and drop OpcConnectionVm
 * through CloseWin, then broadcast a CloseMessages carrying that outcome. SetSecurityOptions must
 * run before each showing so the window gets a fresh, subscribed object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DryIoc;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.View.Messages;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using QualeNia.Language;
using SelroTor.ViewModels;

namespace Scada.Comm.Drivers.DrvOpcUa.View.ViewModels
{
    public partial class SecurityOptionsViewModel :ViewModelBase
    {
        public OpcConnectionOptions OpcConnection { get; set; }

        public ILanguageDictionary LangSecurityOptions { get; set; }

        [ObservableProperty]
        private ObservableCollection<string> _SecurityModeEnumStrs;

        [ObservableProperty]
        private ObservableCollection<string> _SecurityPolicyEnumStrs;

        [ObservableProperty]
        private ObservableCollection<string> _AuthenticationModeEnumStrs;

        /// <summary>
        /// Plain fields, not observable properties, so setting them raises no change notification
        /// to bindings.
        /// </summary>
        public bool IsModified = false;

        public bool IsSave = false;

        private OpcConnectionOptionsVm? _OpcConnectionVm;
        public OpcConnectionOptionsVm? OpcConnectionVm
        {
            get { return _OpcConnectionVm; }
            set { SetProperty(ref _OpcConnectionVm, value); }
        }

        [ObservableProperty]
        private bool _UserPasswordEn;
        public SecurityOptionsViewModel()
        {
            // Resolved through the DryIoc container in IOCHelper, so that container must be ready
            // before this view model is first created.
            LangSecurityOptions = SelroTor.ViewModels.IOCHelper.Container.Resolve<ILanguageManager>()["Scada.Comm.Drivers.DrvOpcUa.View.Forms.FrmSecurityOptions"];
            //安全类型
            SecurityModeEnumStrs = new ObservableCollection<string>();
            // The list order here is the order the three localized mode texts appear in the choice
            // list.
            SecurityModeEnumStrs.Add(LangSecurityOptions["cbSecurityMode.Items[0]"]);
            SecurityModeEnumStrs.Add(LangSecurityOptions["cbSecurityMode.Items[1]"]);
            SecurityModeEnumStrs.Add(LangSecurityOptions["cbSecurityMode.Items[2]"]);
            //安全策略
            SecurityPolicyEnumStrs = EnumToStringList<SecurityPolicy>();
            // Only the first name, as ordered by Enum.GetNames, is replaced by its localized text;
            // the rest stay raw enum names.
            SecurityPolicyEnumStrs[0] = LangSecurityOptions["cbSecurityPolicy.Items[0]"];
            //身份验证方式
            AuthenticationModeEnumStrs = new ObservableCollection<string>();
            AuthenticationModeEnumStrs.Add(LangSecurityOptions["cbAuthenticationMode.Items[0]"]);
            AuthenticationModeEnumStrs.Add(LangSecurityOptions["cbAuthenticationMode.Items[1]"]);
            // This object is not subscribed, so edits to it leave IsModified false until
            // SetSecurityOptions runs.
            OpcConnectionVm = new OpcConnectionOptionsVm();
        }

        [RelayCommand]
        void SecurityModeChanged()
        {
            if (OpcConnectionVm == null ) return;

            // Any mode change overwrites the chosen policy: None gives policy None, while Sign and
            // SignAndEncrypt both give Basic256. Other mode values leave the policy unchanged.
            if (OpcConnectionVm.SecurityMode == Opc.Ua.MessageSecurityMode.None)
            {
                OpcConnectionVm.SecurityPolicy = SecurityPolicy.None;
            }
            else if (OpcConnectionVm.SecurityMode == Opc.Ua.MessageSecurityMode.Sign)
            {
                OpcConnectionVm.SecurityPolicy = SecurityPolicy.Basic256;
            }
            else if (OpcConnectionVm.SecurityMode == Opc.Ua.MessageSecurityMode.SignAndEncrypt)
            {
                OpcConnectionVm.SecurityPolicy = SecurityPolicy.Basic256;
            }
        }

        [RelayCommand]
        void SecurityPolicyChanged()
        {
            if (OpcConnectionVm == null) return;
        }

        [RelayCommand]
        void AuthenticationModeChanged()
        {
            if (OpcConnectionVm == null) return;
            // Anonymous disables the user name and password inputs; every other authentication
            // mode enables them.
            if (OpcConnectionVm.AuthenticationMode == Config.AuthenticationMode.Anonymous)
            {
                UserPasswordEn = false;
                return;
            }
            UserPasswordEn = true;
        }

        [RelayCommand]
        void BtnSave()
        {
            IsSave = true;
            // CloseWin runs before the message is sent, so receivers find OpcConnectionVm already
            // null and must use their own reference to the settings.
            CloseWin();

            WeakReferenceMessenger.Default.Send(new CloseMessages(true));
        }

        [RelayCommand]
        void BtnCancel()
        {
            IsSave = false;
            CloseWin();
            WeakReferenceMessenger.Default.Send(new CloseMessages(false));
        }

        /// <summary>
        /// Copies the values into the current OpcConnectionVm rather than adopting the argument,
        /// so the caller's object changes only when the caller has set it as OpcConnectionVm.
        /// </summary>
        public void SetSecurityOptions(OpcConnectionOptionsVm opcConnection)
        {
            // A null argument leaves the current object, its subscription and the flags untouched.
            if (opcConnection == null) return;

            if (_OpcConnectionVm != null)
            {
                // Detaching first keeps the copy below from setting IsModified and stops the
                // handler from being attached twice.
                _OpcConnectionVm.PropertyChanged -= OnOpcConnectionVmPropertyChanged;
            }


            IsSave = false;
            // CloseWin leaves OpcConnectionVm null, so a dialog opened again gets a new object.
            OpcConnectionVm ??= new OpcConnectionOptionsVm();
            OpcConnectionVm.ServerUrl = opcConnection.ServerUrl;
            OpcConnectionVm.SecurityMode = opcConnection.SecurityMode;
            OpcConnectionVm.SecurityPolicy = opcConnection.SecurityPolicy;
            OpcConnectionVm.AuthenticationMode = opcConnection.AuthenticationMode;
            OpcConnectionVm.Username = opcConnection.Username;
            OpcConnectionVm.Password = opcConnection.Password;
            UserPasswordEn = opcConnection.AuthenticationMode != Config.AuthenticationMode.Anonymous;
            IsModified = false;
            // Subscribing only after the copy and the IsModified reset means loading the values
            // does not count as an edit.
            _OpcConnectionVm.PropertyChanged += OnOpcConnectionVmPropertyChanged;
        }

        /// <summary>
        /// Names come from Enum.GetNames, ordered by the members' underlying values, so list
        /// indexes follow that order.
        /// </summary>
        public ObservableCollection<string> EnumToStringList<T>() where T : Enum
        {
            var list = Enum.GetNames(typeof(T)).ToList();
            return new ObservableCollection<string>(list);
        }

        /// <summary>
        /// Any property change counts, including a policy reset made by SecurityModeChanged.
        /// </summary>
        private void OnOpcConnectionVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            IsModified = true;
        }

        public void CloseWin()
        {
            if (_OpcConnectionVm != null)
            {
                _OpcConnectionVm.PropertyChanged -= OnOpcConnectionVmPropertyChanged;
            }

            // Assigning through the property raises change notification, so bound views clear.
            // Afterwards every command returns early on its null check until SetSecurityOptions
            // supplies a new object.
            OpcConnectionVm = null;
        }
    }
}
