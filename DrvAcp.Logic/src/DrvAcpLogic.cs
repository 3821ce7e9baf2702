/*
 * Registers the driver under the code DrvAcp and creates a DevAcpLogic for each device the host
 * requests, passing along the shared comm context.
 */
using sinsegye.acpsharp;
using Scada.Comm.Drivers.DrvAcp.Common;
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers;

namespace Scada.Comm.Drivers.DrvAcp.Logic
{
    public class DrvAcpLogic : DriverLogic
    {
        public DrvAcpLogic(ICommContext commContext) : base(commContext)
        {
        }

        public override string Code => "DrvAcp";

        public override DeviceLogic CreateDevice(ILineContext lineContext, DeviceConfig deviceConfig)
        {
            return new DevAcpLogic(CommContext, lineContext, deviceConfig);
        }
    }
}
