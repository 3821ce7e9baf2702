/*
 * Provides the MQTT driver's device-level UI: a properties dialog and the generation of channel
 * prototypes. ShowProperties builds a view model for this device's line and device number and
 * shows it as a modal window. GetCnlPrototypes reads the topic configuration through
 * MqttConfigService. It turns each entry of the first list into an output channel and each entry
 * of the second list into an input channel, and all of them share one event mask.
 */
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvMqtt.View.Servers;
using Scada.Comm.Drivers.DrvMqtt.View.ViewModels;
using Scada.Comm.Drivers.DrvMqtt.View.Views;
using Scada.Data.Models;
using Scada.Transport;
using System.Collections.Generic;
using System.ComponentModel;

namespace Scada.Comm.Drivers.DrvMqtt.View
{
    public class DevMqttView : DeviceView
    {
        // Конструктор класса
        public DevMqttView(DriverView parentView, LineConfig lineConfig, DeviceConfig deviceConfig)
          : base(parentView, lineConfig, deviceConfig)
        {
            // Set in the constructor so this device reports that it offers a properties dialog.
            CanShowProperties = true;
        }
        public override bool ShowProperties()
        {
            DevConfigViewModel devConfigViewModel = new DevConfigViewModel();
            devConfigViewModel.Init(AppDirs, LineConfig.CommLineNum, DeviceNum);

            DevConfigView devConfigView = new DevConfigView();
            devConfigView.DataContext = devConfigViewModel;

            devConfigView.ShowDialog();
            // Returns false whatever the dialog does or how it closes.
            return false;
        }

        public override ICollection<CnlPrototype> GetCnlPrototypes()
        {
            MqttConfigService mqttConfigModelService = new MqttConfigService(AppDirs, LineConfig.CommLineNum, DeviceNum);
            // The result is a pair: entries in Item1 carry command numbers and codes, and entries
            // in Item2 carry only tag codes.
            var topicConfigs = mqttConfigModelService.GetConfig();

            // Список CnlPrototype
            List<CnlPrototype> cnlList = new List<CnlPrototype>();

            EventMask mask = new EventMask
            {
                Enabled = true,
                StatusChange = true,
                Command = true
            };
            // Computed once and shared by every prototype, so input and output channels get the
            // same enabled, status-change and command flags.
            int eventMask = mask.Value;

            foreach (var item in topicConfigs.Item1)
            {
                // The payload type's numeric value is used directly as the channel data type ID,
                // so it relies on the two enumerations having matching values.
                PayloadType payloadType = item.ReadPayloadType();
                CnlPrototype tag = new CnlPrototype
                {
                    Active = item.Active,
                    Name = item.DisplayName,
                    CnlTypeID = KnownCnlTypes.Output,
                    DataTypeID = (int)payloadType,
                    DataLen = null, // DataLen
                    TagNum = item.CmdNum,
                    TagCode = item.CmdCode,
                    EventMask = eventMask
                };
                cnlList.Add(tag);
            }
            // создай сигнал для каждого свойства topicsub

            foreach (var sub in topicConfigs.Item2)
            {
                // Input channels get no tag number, so TagCode alone ties each one to its
                // subscribed topic.
                PayloadType payloadType = sub.ReadPayloadType();
                CnlPrototype tag = new CnlPrototype
                {
                    Active = sub.Active,
                    Name = sub.DisplayName,
                    CnlTypeID = KnownCnlTypes.Input,
                    DataTypeID = (int)payloadType,
                    DataLen = null, // DataLen
                    TagNum = null,
                    TagCode = sub.TagCode,
                    EventMask = eventMask // если тип сигнал, то сигнал изменения статуса
                };
                cnlList.Add(tag);
            }
            // Outputs come first, then inputs, each group in configuration order.
            return cnlList;
        }

    }
}
