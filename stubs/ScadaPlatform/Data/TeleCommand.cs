// Stand-in for the base SCADA platform: telecontrol commands and the flags of data and command writes.
using System.Runtime.Serialization;
using System.Text.Json;

namespace Scada.Data.Models
{
    /// <summary>
    /// A command for a device, sent from a client through the server to the communicator. Its
    /// value is CmdVal, CmdData or the JSON Payload.
    /// </summary>
    [DataContract]
    public class TeleCommand
    {
        [DataMember(Order = 1)] public long CommandID { get; set; }
        [DataMember(Order = 2)] public DateTime CreationTime { get; set; }
        [DataMember(Order = 3)] public int UserID { get; set; }
        [DataMember(Order = 4)] public int CnlNum { get; set; }
        [DataMember(Order = 5)] public int DeviceNum { get; set; }
        [DataMember(Order = 6)] public int CmdNum { get; set; }
        [DataMember(Order = 7)] public string CmdCode { get; set; }
        [DataMember(Order = 8)] public double CmdVal { get; set; }
        [DataMember(Order = 9)] public byte[] CmdData { get; set; }
        [DataMember(Order = 10)] public string PayloadJson { get; set; }

        /// <summary>
        /// The command's JSON value; an undefined element when there is none.
        /// </summary>
        public JsonElement Payload
        {
            get => string.IsNullOrEmpty(PayloadJson) ? default : JsonDocument.Parse(PayloadJson).RootElement;
            set => PayloadJson = value.ValueKind == JsonValueKind.Undefined ? null : value.GetRawText();
        }
    }
}

namespace Scada.Protocol
{
    [Flags]
    public enum WriteDataFlags
    {
        None = 0,
        Default = 0
    }

    [Flags]
    public enum WriteCommandFlags
    {
        None = 0,
        Default = 0
    }
}

namespace Scada.Server.Engine.Core
{
    /// <summary>
    /// Outcome of sending a command.
    /// </summary>
    public class CommandResult
    {
        public bool IsSuccessful { get; set; }
        public bool TransmitToClients { get; set; }
        public string ErrorMessage { get; set; }
    }
}
