/*
 * Driver entry point with the code DrvMqtt; for each configured device it creates a DevMqttLogic
 * bound to that device's line context and config.
 */
using Scada.Comm.Devices;
using Scada.Comm.Config;
using Scada.Comm.Drivers;

namespace Scada.Comm.Drivers.DrvMqtt.Logic
{
    public class DrvMqttLogic : DriverLogic
    {
        public DrvMqttLogic(ICommContext commContext)
            : base(commContext)
        {
        }

        public override string Code
        {
            get
            {
                return "DrvMqtt";
            }
        }

        public override DeviceLogic CreateDevice(ILineContext lineContext, DeviceConfig deviceConfig)
        {
            return new DevMqttLogic(CommContext, lineContext, deviceConfig);
        }
    }
}
