using AutoMapper;
using Scada.Comm.Drivers.DrvMqtt.View.Models;
using Scada.Comm.Drivers.DrvMqtt.View.Profiles;
using Scada.Comm.Drivers.DrvSMQTTClient.Common;
using Scada.Config;
using System.IO;

namespace Scada.Comm.Drivers.DrvMqtt.View.Servers
{
    /// <summary>
    /// Reads and writes the line and device configuration files that the MQTT driver reads at run time.
    /// </summary>
    public class MqttConfigService
    {
        private static readonly IMapper Mapper =
            new MapperConfiguration(cfg => cfg.AddProfile<DrvMqttViewMapperProfile>()).CreateMapper();

        private readonly string lineFileName;
        private readonly string deviceFileName;

        public MqttConfigService(AppDirs appDirs, int commLineNum, int deviceNum)
        {
            lineFileName = Path.Combine(appDirs.ConfigDir, MQTTLineConfig.GetFileName(commLineNum));
            deviceFileName = Path.Combine(appDirs.ConfigDir, MQTTDeviceConfig.GetFileName(deviceNum));
        }

        /// <summary>
        /// Gets the broker connection of the line; a line without a file gets the default connection.
        /// </summary>
        public MQTTConnectionOptionsVm GetLineConfig()
        {
            MQTTLineConfig lineConfig = new();
            Load(lineConfig, lineFileName);
            return Mapper.Map<MQTTConnectionOptionsVm>(lineConfig.ConnectionOptions);
        }

        /// <summary>
        /// Gets the device's publish topics (commands) and subscribe topics; a device without a file has none.
        /// </summary>
        public (List<PubConfigVm>, List<SubConfigVm>) GetConfig()
        {
            MQTTDeviceConfig deviceConfig = new();
            Load(deviceConfig, deviceFileName);
            return (Mapper.Map<List<PubConfigVm>>(deviceConfig.PubConfigs),
                Mapper.Map<List<SubConfigVm>>(deviceConfig.SubConfigs));
        }

        public void SaveLineConfig(MQTTConnectionOptionsVm connectionOptionsVm)
        {
            MQTTLineConfig lineConfig = new();
            Mapper.Map(connectionOptionsVm, lineConfig.ConnectionOptions);
            Save(lineConfig, lineFileName);
        }

        public void SaveConfig(List<PubConfigVm> pubConfigs, List<SubConfigVm> subConfigs)
        {
            MQTTDeviceConfig deviceConfig = new();
            deviceConfig.PubConfigs.AddRange(Mapper.Map<List<PubConfig>>(pubConfigs));
            deviceConfig.SubConfigs.AddRange(Mapper.Map<List<SubConfig>>(subConfigs));
            Save(deviceConfig, deviceFileName);
        }

        private static void Load(XmlConfig config, string fileName)
        {
            if (File.Exists(fileName) && !config.Load(fileName, out string errMsg))
                throw new ScadaException(errMsg);
        }

        private static void Save(XmlConfig config, string fileName)
        {
            if (!config.Save(fileName, out string errMsg))
                throw new ScadaException(errMsg);
        }
    }
}
