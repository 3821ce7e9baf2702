/*
 * Driver entry point that reports the code "DrvOpcUa" and builds a DevOpcUaLogic for each
 * configured device on a line, handing it the shared communication context along with the line
 * context and device config.
 */
using Scada.Comm.Config;
using Scada.Comm.Devices;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Drivers.DrvOpcUa.Logic.Services;
using Scada.Log;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic;

public class DrvOpcUaLogic : DriverLogic
{
    public DrvOpcUaLogic(ICommContext commContext) : base(commContext)
    {
    }

    public override string Code => "DrvOpcUa";

    public override DeviceLogic CreateDevice(ILineContext lineContext, DeviceConfig deviceConfig) =>
        new DevOpcUaLogic(CommContext, lineContext, deviceConfig);
}
