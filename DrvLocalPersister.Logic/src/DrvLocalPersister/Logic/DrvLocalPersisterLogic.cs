/*
 * Acts as the driver entry point. It names itself by the code "DrvLocalPersister" and makes a new
 * DevLocalPersisterLogic for each device it is asked to create, passing the driver's comm context
 * together with that device's line context and configuration.
 */
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;

namespace DrvLocalPersister.Logic
{
    public class DrvLocalPersisterLogic : DriverLogic
    {
        public DrvLocalPersisterLogic(
            ICommContext commContext)
            : base(commContext)
        {
        }

        /// <summary>
        /// Получить код драйвера
        /// </summary>
        public override string Code
        {
            get
            {
                return "DrvLocalPersister";
            }
        }

        /// <summary>
        /// Creates a new device
        /// </summary>
        public override DeviceLogic CreateDevice(ILineContext lineContext, DeviceConfig deviceConfig)
        {
            Log.WriteAction("CreateDevice");
            return new DevLocalPersisterLogic(
                CommContext, lineContext, deviceConfig);

        }

    }
}
