// Stand-in for sinsegye.acpsharp: the ACP client. It talks to the in-memory devices of AcpDevice:
// calls to their services, subscriptions to their topics and PLC variable access.
using sinsegye.acpsharp.plcopen;
using static sinsegye.acpsharp.acp.native.ACPNativeMethods;

namespace sinsegye.acpsharp.acp
{
    public class AcpClientConfig
    {
        /// <summary>
        /// The target's ID; its first four parts are the address of the target's device.
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// The device's address; when empty, the one in DeviceID is used.
        /// </summary>
        public string IPAddress { get; set; }
    }

    public class AcpClient
    {
        private readonly string address;

        public AcpClient(AcpClientConfig config)
        {
            address = string.IsNullOrEmpty(config.IPAddress)
                ? string.Join(".", (config.DeviceID ?? "").Split('.').Take(4))
                : config.IPAddress;
        }

        private AcpErrorCode Run(Action<AcpDevice> action, out string error)
        {
            try
            {
                action(AcpDevice.Find(address) ??
                    throw new AcpException(AcpErrorCode.ACP_ERR_TARGETMACHINENOTFOUND, $"No ACP device at {address}"));
                error = null;
                return AcpErrorCode.ACP_ERR_OK;
            }
            catch (AcpException ex)
            {
                error = ex.Message;
                return ex.Code;
            }
        }

        /// <summary>
        /// Sends a request to the service on the port and group of the target and gets its response.
        /// </summary>
        public AcpErrorCode AcpCall(ushort port, uint idGroup, uint idOffset, byte[] request, out byte[] response,
            ushort sendTimeout, ushort receiveTimeout)
        {
            byte[] result = null;
            AcpErrorCode code = Run(device => result = device.Call(port, idGroup, request), out _);
            response = result;
            return code;
        }

        /// <summary>
        /// Calls the callback with each message published on the topic until unsubscribed.
        /// </summary>
        public AcpErrorCode libacp_Subscribe(string topic, pfnSubscribeCallbackClient callback) =>
            Run(device => device.Subscribe(this, topic, callback), out _);

        public AcpErrorCode libacp_Unsubscribe(string topic) =>
            Run(device => device.Unsubscribe(this, topic), out _);

        /// <summary>
        /// Reads the PLC variable into the value, which must be of the variable's type.
        /// </summary>
        public AcpErrorCode ReadVar(string varName, IPlcOpenType value, out string error) =>
            Run(device => device.Transfer(varName, value, true), out error);

        /// <summary>
        /// Writes the value, which must be of the variable's type, to the PLC variable.
        /// </summary>
        public AcpErrorCode WriteVar(string varName, IPlcOpenType value, out string error) =>
            Run(device => device.Transfer(varName, value, false), out error);
    }
}
