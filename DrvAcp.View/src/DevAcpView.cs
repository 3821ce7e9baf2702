/*
 * Gives the ACP device a configuration dialog and builds channel prototypes from the device's
 * saved configuration. ShowProperties opens the configuration view for this line and device
 * number. GetCnlPrototypes loads the same line and device configuration through AcpConfigService.
 * It turns each variable read item into a channel with status-change events, and each write item
 * into an output channel with command events. Read channels come first in the returned list, then
 * write channels.
 */
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvAcp.View.ViewModels;
using Scada.Comm.Drivers.DrvAcp.View.Views;
using Scada.Data.Models;
using Scada.Transport;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Scada.Comm.Drivers.DrvAcp.View
{
    /// <summary>
    /// Represents a device view for the ACP driver.
    /// </summary>
    internal class DevAcpView : DeviceView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DevAcpView"/> class.
        /// </summary>
        /// <param name="parentView">The parent view.</param>
        /// <param name="lineConfig">The communication line configuration.</param>
        /// <param name="deviceConfig">The device configuration.</param>
        public DevAcpView(DriverView parentView, LineConfig lineConfig, DeviceConfig deviceConfig)
            : base(parentView, lineConfig, deviceConfig)
        {
            // Enabling this flag makes the host offer the properties command, which calls
            // ShowProperties.
            CanShowProperties = true;
        }

        /// <summary>
        ///  Shows the device properties.
        ///  
        /// 显示设备属性。
        /// </summary>
        public override bool ShowProperties()
        {
            // The view model comes from ViewModelLocatorCustom rather than being created here,
            // then is bound as the dialog's DataContext.
            var viewModel = ViewModelLocatorCustom.DeviceConfigVm;
            var view = new DeviceConfigurationView() { DataContext = viewModel };
            // Initialize runs before ShowDialog so the dialog opens with this line's and device's
            // configuration loaded.
            viewModel.Initialize(AppDirs, LineConfig.CommLineNum, DeviceNum);
            view.ShowDialog();
            // ShowDialog blocks until the window closes, and the method returns false whatever the
            // user did in the dialog.
            return false;
        }

        /// <summary>
        /// Gets the device polling options.
        /// </summary>
        public override PollingOptions GetPollingOptions()
        {
            // Uses the polling options with the default delay, with no device-specific settings.
            return PollingOptions.CreateWithDefaultDelay();
        }

        /// <summary>
        /// Gets the prototypes of the communication line channels.
        /// </summary>
        public override ICollection<CnlPrototype> GetCnlPrototypes()
        {
            var acpConfigService = new Services.AcpConfigService(AppDirs, LineConfig.CommLineNum, DeviceNum);
            var deviceConfigRes = acpConfigService.GetDeviceConfigBn();
            var cnlPrototypeList = new List<CnlPrototype>();
            // The counter starts at 1 and rises for every read item that is not skipped, so
            // numbers follow item position. For example, items A (no TagCode), B (TagCode "x") and
            // C (no TagCode) get TagNum 1, null and 3.
            var _tagNum = 1;
            // The bits are combined into the packed integer stored in each prototype; read
            // channels get Enabled, StatusChange and Command, while write channels get only
            // Enabled and Command.
            var statusChangeMask = new EventMask() { Enabled = true, StatusChange = true, Command = true }.Value;
            var commandMask = new EventMask() { Enabled = true, Command = true }.Value;
            // The groups are flattened, so item order across all groups decides the tag numbers.
            foreach (var subVm in deviceConfigRes.readItemGroup)
            {
                foreach (var readItem in subVm.Items)
                {
                    // Members and Root nodes only give the tree its structure and hold no value,
                    // so they get no channel and do not advance the counter.
                    if (readItem.QueryNodeType == acp_idl.PlcAccess.VarQueryNodeType.Members || readItem.QueryNodeType == acp_idl.PlcAccess.VarQueryNodeType.Root)
                        continue;

                    // The payload type sets DataTypeID, and JSON payloads also get channel type
                    // Input instead of 2. A channel is addressed by TagCode when one is set and by
                    // TagNum otherwise, and DataLen is set only for arrays.
                    var payloadType = readItem.ReadPayloadType();
                    var cnlProto = new CnlPrototype
                    {
                        Active = readItem.Active,
                        Name = readItem.DisplayName,
                        CnlTypeID = payloadType == PayloadType.JSON ? KnownCnlTypes.Input : 2,
                        DataTypeID = (int)payloadType,
                        TagNum = string.IsNullOrEmpty(readItem.TagCode) ? _tagNum : (int?)null,
                        TagCode = readItem.TagCode,
                        DataLen = readItem.IsArray ? readItem.DataLen : (int?)null,
                        EventMask = statusChangeMask
                    };
                    _tagNum++;
                    cnlPrototypeList.Add(cnlProto);
                }
            }

            // Write items become Output channels whose numeric tag is the item's CmdNum, not the
            // counter, and is used only when CmdCode is empty.
            foreach (var writeItem in deviceConfigRes.writeItemGroup)
            {
                var cnlProto = new CnlPrototype
                {
                    Active = true,
                    Name = writeItem.DisplayName,
                    CnlTypeID = KnownCnlTypes.Output,
                    TagNum = string.IsNullOrEmpty(writeItem.CmdCode) ? writeItem.CmdNum : (int?)null,
                    TagCode = writeItem.CmdCode,
                    EventMask = commandMask,
                    DataLen = writeItem.IsArray ? writeItem.DataLen : (int?)null,
                };
                _tagNum++;
                // DataTypeID is set after construction from the write item's own payload type.
                var payloadType = writeItem.ReadPayloadType();
                cnlProto.DataTypeID = (int)payloadType;
                cnlPrototypeList.Add(cnlProto);
            }
            return cnlPrototypeList;
        }

        #region debug
        /// <summary>
        /// Formats a prototype's properties one per line, each prefixed with "- ", under a header.
        /// </summary>
        public string ToDetailedString(CnlPrototype cnlPrototype)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Cnl 详细信息:");
            sb.AppendLine($"- CnlNum: {cnlPrototype.CnlNum}");
            sb.AppendLine($"- Active: {cnlPrototype.Active}");
            sb.AppendLine($"- Name: {cnlPrototype.Name}");
            sb.AppendLine($"- Code: {cnlPrototype.Code}");
            sb.AppendLine($"- DataTypeID: {cnlPrototype.DataTypeID}");
            sb.AppendLine($"- DataLen: {cnlPrototype.DataLen}");
            sb.AppendLine($"- CnlTypeID: {cnlPrototype.CnlTypeID}");
            sb.AppendLine($"- ObjNum: {cnlPrototype.ObjNum}");
            sb.AppendLine($"- DeviceNum: {cnlPrototype.DeviceNum}");
            sb.AppendLine($"- TagNum: {cnlPrototype.TagNum}");
            sb.AppendLine($"- TagCode: {cnlPrototype.TagCode}");
            sb.AppendLine($"- FormulaEnabled: {cnlPrototype.FormulaEnabled}");
            sb.AppendLine($"- InFormula: {cnlPrototype.InFormula}");
            sb.AppendLine($"- OutFormula: {cnlPrototype.OutFormula}");
            sb.AppendLine($"- FormatID: {cnlPrototype.FormatID}");
            sb.AppendLine($"- OutFormatID: {cnlPrototype.OutFormatID}");
            sb.AppendLine($"- QuantityID: {cnlPrototype.QuantityID}");
            sb.AppendLine($"- UnitID: {cnlPrototype.UnitID}");
            sb.AppendLine($"- LimID: {cnlPrototype.LimID}");
            sb.AppendLine($"- ArchiveMask: {cnlPrototype.ArchiveMask}");
            sb.AppendLine($"- EventMask: {cnlPrototype.EventMask}");
            sb.AppendLine($"- QuantityCode: {cnlPrototype.QuantityCode}");
            sb.AppendLine($"- FormatCode: {cnlPrototype.FormatCode}");
            sb.AppendLine($"- OutFormatCode: {cnlPrototype.OutFormatCode}");
            sb.AppendLine($"- UnitCode: {cnlPrototype.UnitCode}");
            // AppendLine adds its own line break after the "\n", so two line breaks separate
            // successive outputs.
            sb.AppendLine("\n");
            return sb.ToString();
        }
        #endregion
    }
}
