// Stand-in for sinsegye.acpsharp: the native layer's result codes, connection types and the
// subscription callback.
namespace sinsegye.acpsharp.acp.native
{
    public static class ACPNativeMethods
    {
        /// <summary>
        /// Result of a call; 0 is success.
        /// </summary>
        public enum AcpErrorCode : uint
        {
            ACP_ERR_OK = 0,
            ACP_ERR_FAILED = 1,
            ACP_ERR_TARGETMACHINENOTFOUND = 2,
            ACP_ERR_TARGETPORTNOTFOUND = 3,
            ACP_ERR_IDGROUPNOTFOUND = 4,
            ACP_ERR_SYMBOLNOTFOUND = 5,
            ACP_ERR_INVALIDTYPE = 6,
            ACP_ERR_INVALIDSIZE = 7,
            ACP_ERR_DESERIALIZED = 8
        }

        public enum ConnectionType
        {
            Tcp = 0
        }

        /// <summary>
        /// Receives a message published on a subscribed topic; req points to req_len bytes that are
        /// valid only during the call.
        /// </summary>
        public delegate void pfnSubscribeCallbackClient(uint idGroup, uint idOffset, string szTopic, nint req, uint req_len, nint lpContext);
    }
}
