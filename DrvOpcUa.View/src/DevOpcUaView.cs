using System.IO;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvOpcUa.View.Models;
using Scada.Comm.Drivers.DrvOpcUa.View.ViewModels;
using Scada.Comm.Drivers.DrvOpcUa.View.Views;
using Scada.Data.Models;

namespace Scada.Comm.Drivers.DrvOpcUa.View
{
    /// <summary>
    /// Represents a device view for the OPC UA driver.
    /// </summary>
    public class DevOpcUaView : DeviceView
    {
        public DevOpcUaView(DriverView parentView, LineConfig lineConfig, DeviceConfig deviceConfig)
            : base(parentView, lineConfig, deviceConfig)
        {
            CanShowProperties = true;
        }

        /// <summary>
        /// Shows the device configuration window, which edits and saves the line and device files;
        /// the admin's device configuration itself is not changed, hence false.
        /// </summary>
        public override bool ShowProperties()
        {
            DeviceConfigViewModel viewModel = ViewModelLocatorCustom.DeviceConfigVm;
            // Initialized before it becomes the DataContext: its language dictionaries raise no change.
            viewModel.Initialize(AppDirs, LineConfig.CommLineNum, DeviceNum, DeviceConfig);
            DeviceConfigView view = new() { DataContext = viewModel };
            view.ShowDialog();
            return false;
        }

        /// <summary>
        /// Gets the device polling options.
        /// </summary>
        public override PollingOptions GetPollingOptions()
        {
            return PollingOptions.CreateWithDefaultDelay();
        }

        /// <summary>
        /// Gets the channels of the saved device configuration: an input channel per active item, as
        /// the driver makes a tag of it, and an output channel per command. Objects and structures,
        /// and the commands with their codes, carry JSON as the driver reads and writes them.
        /// </summary>
        public override ICollection<CnlPrototype> GetCnlPrototypes()
        {
            OpcDeviceConfig deviceConfig = new();
            string fileName = Path.Combine(AppDirs.ConfigDir, OpcDeviceConfig.GetFileName(DeviceNum));
            if (File.Exists(fileName) && !deviceConfig.Load(fileName, out string errMsg))
                throw new ScadaException(errMsg);

            List<CnlPrototype> cnlPrototypes = [];
            int inputMask = new EventMask { Enabled = true, StatusChange = true }.Value;
            int outputMask = new EventMask { Enabled = true, Command = true }.Value;
            HashSet<string> structCodes = deviceConfig.AllSubscriptions
                .SelectMany(s => s.Items).Where(i => i.IsStruct).Select(i => i.TagCode).ToHashSet();

            foreach (SubscriptionConfig subscriptionConfig in deviceConfig.AllSubscriptions)
            {
                foreach (ItemConfig itemConfig in subscriptionConfig.Items.Where(i => i.Active))
                {
                    PayloadType payloadType = itemConfig.IsStruct ? PayloadType.JSON : new ItemConfigVm
                    {
                        DataTypeName = itemConfig.DataTypeName,
                        IsArray = itemConfig.IsArray
                    }.ReadPayloadType();

                    cnlPrototypes.Add(new CnlPrototype
                    {
                        Name = itemConfig.DisplayName,
                        CnlTypeID = KnownCnlTypes.Input,
                        DataTypeID = (int)(payloadType & ~PayloadType.ARRAY),
                        DataLen = itemConfig.IsArray && itemConfig.DataLen > 0 ? itemConfig.DataLen : null,
                        TagCode = itemConfig.TagCode,
                        EventMask = inputMask
                    });
                }
            }

            foreach (CommandConfig commandConfig in deviceConfig.Commands)
            {
                PayloadType payloadType = structCodes.Contains(commandConfig.CmdCode) ? PayloadType.JSON
                    : new CommandConfigVm { DataTypeName = commandConfig.DataTypeName }.ReadPayloadType();

                // The driver finds a command by its code, or by its number when it has no code.
                cnlPrototypes.Add(new CnlPrototype
                {
                    Name = commandConfig.DisplayName,
                    CnlTypeID = KnownCnlTypes.Output,
                    DataTypeID = (int)payloadType,
                    TagCode = commandConfig.CmdCode,
                    TagNum = string.IsNullOrEmpty(commandConfig.CmdCode) ? commandConfig.CmdNum : null,
                    EventMask = outputMask
                });
            }

            return cnlPrototypes;
        }
    }
}
