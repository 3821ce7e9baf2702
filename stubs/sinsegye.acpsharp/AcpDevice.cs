// Stand-in for sinsegye.acpsharp: the devices its client talks to, kept in memory and read from
// Config/AcpDevices.json beside the program. Each device has a PLC, whose variables are read, written
// and browsed, and cameras, which answer the camera requests and publish their frames on the topic of
// their serial number.
using System.Runtime.InteropServices;
using System.Text.Json;
using acp_idl.PlcAccess;
using Google.Protobuf;
using sinsegye.acpsharp.plcopen;
using Visiondriver;
using Visiondriver.Device;
using Visiondriver.Enumdef;
using static sinsegye.acpsharp.acp.native.ACPNativeMethods;

namespace sinsegye.acpsharp.acp
{
    internal class AcpException(AcpErrorCode code, string message) : Exception(message)
    {
        public AcpErrorCode Code { get; } = code;
    }

    /// <summary>
    /// A PLC variable: a value of a scalar or array type, or the members of a structure.
    /// </summary>
    internal class PlcVariable
    {
        public IPlcOpenType Value { get; init; }
        public Dictionary<string, PlcVariable> Members { get; init; }

        public static PlcVariable Load(JsonElement elem)
        {
            string type = elem.GetProperty("type").GetString();
            if (type == "STRUCT")
            {
                return new PlcVariable
                {
                    Members = elem.GetProperty("members").EnumerateObject()
                        .ToDictionary(p => p.Name, p => Load(p.Value), StringComparer.OrdinalIgnoreCase)
                };
            }

            JsonElement value = elem.GetProperty("value");
            bool isArray = value.ValueKind == JsonValueKind.Array;
            Type plcType = typeof(STRUCT).Assembly.GetType("sinsegye.acpsharp.plcopen." + (isArray ? "ARRAY_" : "") + type) ??
                throw new NotSupportedException("Unknown PLC type " + type);
            var plcValue = (IPlcOpenType)(isArray ? Activator.CreateInstance(plcType, int.MaxValue, 0) : Activator.CreateInstance(plcType));
            plcValue.WriteValue(isArray ? value.EnumerateArray().Select(ToObject).ToArray() : ToObject(value));
            return new PlcVariable { Value = plcValue };
        }

        private static object ToObject(JsonElement elem) => elem.ValueKind switch
        {
            JsonValueKind.Number => elem.GetDecimal(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => elem.GetString()
        };
    }

    internal class AcpCamera
    {
        private readonly List<(AcpClient Client, pfnSubscribeCallbackClient Callback)> subscribers = [];
        private readonly object publishLock = new();
        private Timer timer;
        private int frameIndex;

        public string Sn { get; init; }
        public int Fps { get; init; }
        public List<byte[]> Frames { get; init; }
        public CameraStatus Status { get; set; }

        public void Subscribe(AcpClient client, pfnSubscribeCallbackClient callback)
        {
            subscribers.Add((client, callback));
            timer ??= new Timer(_ => Publish(), null, 0, 1000 / Fps);
        }

        public void Unsubscribe(AcpClient client)
        {
            subscribers.RemoveAll(s => s.Client == client);
            if (subscribers.Count == 0)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Publishes the next frame to the subscribers while the camera runs; a tick coming while
        /// the last one is still publishing is skipped.
        /// </summary>
        private void Publish()
        {
            if (!Monitor.TryEnter(publishLock))
                return;
            try
            {
                byte[] message;
                pfnSubscribeCallbackClient[] callbacks;
                lock (this)
                {
                    if (Status != CameraStatus.Running || subscribers.Count == 0)
                        return;
                    message = Frames[frameIndex++ % Frames.Count];
                    callbacks = subscribers.Select(s => s.Callback).ToArray();
                }

                nint buffer = Marshal.AllocHGlobal(message.Length);
                try
                {
                    Marshal.Copy(message, 0, buffer, message.Length);
                    foreach (pfnSubscribeCallbackClient callback in callbacks)
                        callback(0, 0, Sn, buffer, (uint)message.Length, 0);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                Monitor.Exit(publishLock);
            }
        }
    }

    internal class AcpDevice
    {
        private const string RootName = "root";
        private static readonly Lazy<List<AcpDevice>> devices = new(LoadDevices);

        public string Address { get; init; }
        public ushort PlcPort { get; init; }
        public ushort CameraPort { get; init; }
        public Dictionary<string, PlcVariable> Variables { get; init; }
        public List<AcpCamera> Cameras { get; init; }

        public static AcpDevice Find(string address) => devices.Value.FirstOrDefault(d => d.Address == address);

        private static List<AcpDevice> LoadDevices()
        {
            string fileName = Path.Combine(AppContext.BaseDirectory, "Config", "AcpDevices.json");
            if (!File.Exists(fileName))
                return [];
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(fileName));
            return doc.RootElement.GetProperty("devices").EnumerateArray().Select(d => new AcpDevice
            {
                Address = d.GetProperty("address").GetString(),
                PlcPort = d.GetProperty("plcPort").GetUInt16(),
                CameraPort = d.GetProperty("cameraPort").GetUInt16(),
                Variables = d.GetProperty("variables").EnumerateObject()
                    .ToDictionary(p => p.Name, p => PlcVariable.Load(p.Value), StringComparer.OrdinalIgnoreCase),
                Cameras = d.GetProperty("cameras").EnumerateArray().Select(c => new AcpCamera
                {
                    Sn = c.GetProperty("sn").GetString(),
                    Fps = c.GetProperty("fps").GetInt32(),
                    Status = c.GetProperty("running").GetBoolean() ? CameraStatus.Running : CameraStatus.Idle,
                    Frames = c.GetProperty("frames").EnumerateArray().Select(f => new ImageDisplayFrameInfo
                    {
                        TransType = TransmitType.Compressed,
                        ImageData = ByteString.CopyFrom(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(fileName), f.GetString())))
                    }.ToByteArray()).ToList()
                }).ToList()
            }).ToList();
        }

        /// <summary>
        /// Copies the variable into the value when reading, else the value into the variable. The
        /// types are checked throughout before anything is copied.
        /// </summary>
        public void Transfer(string varName, IPlcOpenType value, bool read)
        {
            lock (this)
            {
                if (!Variables.TryGetValue(varName ?? "", out PlcVariable variable))
                    throw new AcpException(AcpErrorCode.ACP_ERR_SYMBOLNOTFOUND, "Unknown variable " + varName);
                Transfer(varName, variable, value, read, false);
                Transfer(varName, variable, value, read, true);
            }
        }

        private static void Transfer(string name, PlcVariable variable, IPlcOpenType value, bool read, bool apply)
        {
            switch (value)
            {
                case STRUCT structure:
                    if (variable.Members == null)
                        throw TypeError(name);
                    foreach (var (memberName, member) in structure.GetMembers())
                    {
                        if (!variable.Members.TryGetValue(memberName, out PlcVariable memberVariable))
                            throw new AcpException(AcpErrorCode.ACP_ERR_SYMBOLNOTFOUND, $"{name} has no member {memberName}");
                        Transfer(name + "." + memberName, memberVariable, member, read, apply);
                    }
                    break;

                case IPlcArray array:
                    if (variable.Value is not IPlcArray stored || stored.ElementTypeName != array.ElementTypeName)
                        throw TypeError(name);
                    if (!read && array.Items.Count != stored.Items.Count || read && stored.Items.Count > array.Capacity)
                        throw new AcpException(AcpErrorCode.ACP_ERR_INVALIDSIZE, $"{name} has {stored.Items.Count} elements");
                    if (apply)
                        (read ? array : stored).WriteValue((read ? stored : array).Items.ToArray());
                    break;

                default:
                    if (variable.Value == null || variable.Value.GetType() != value?.GetType())
                        throw TypeError(name);
                    if (apply)
                        (read ? value : variable.Value).WriteValue((read ? variable.Value : value).GetValue());
                    break;
            }
        }

        private static AcpException TypeError(string name) =>
            new(AcpErrorCode.ACP_ERR_INVALIDTYPE, $"The value is not of the type of {name}");

        /// <summary>
        /// Answers a request to the PLC's symbol service or to the camera service.
        /// </summary>
        public byte[] Call(ushort port, uint idGroup, byte[] request)
        {
            try
            {
                if (port == PlcPort && idGroup == (uint)IdGroups.Query)
                {
                    List<VarQueryNode> nodes;
                    lock (this)
                        nodes = Browse(VarQueryReq.Parser.ParseFrom(request).NodeName);
                    return new VarQueryResp { Rst = nodes == null ? AccessRst.AccessFailed : AccessRst.AccessOk, Nodes = { nodes ?? [] } }.ToByteArray();
                }
                if (port == CameraPort)
                    return CallCamera(idGroup, request);
            }
            catch (InvalidProtocolBufferException ex)
            {
                throw new AcpException(AcpErrorCode.ACP_ERR_DESERIALIZED, ex.Message);
            }

            throw port == PlcPort || port == CameraPort
                ? new AcpException(AcpErrorCode.ACP_ERR_IDGROUPNOTFOUND, $"No group {idGroup} on port {port}")
                : new AcpException(AcpErrorCode.ACP_ERR_TARGETPORTNOTFOUND, $"No port {port}");
        }

        /// <summary>
        /// Gets the children of a node of the symbol tree, whose folders are the parts of the
        /// variables' dotted names; null when there is no such node.
        /// </summary>
        private List<VarQueryNode> Browse(string nodeName)
        {
            if (Variables.TryGetValue(nodeName, out PlcVariable variable))
            {
                return (variable.Members?.Keys ?? Enumerable.Empty<string>())
                    .Select(m => new VarQueryNode { NodeName = nodeName + "." + m, NodeType = VarQueryNodeType.Members }).ToList();
            }

            string prefix = nodeName == RootName ? "" : nodeName + ".";
            var nodes = Variables
                .Where(v => v.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(v =>
                {
                    int dot = v.Key.IndexOf('.', prefix.Length);
                    return dot < 0
                        ? new VarQueryNode { NodeName = v.Key, NodeType = v.Value.Members == null ? VarQueryNodeType.Leaf : VarQueryNodeType.Structure }
                        : new VarQueryNode { NodeName = v.Key[..dot], NodeType = VarQueryNodeType.Folder };
                })
                .DistinctBy(n => n.NodeName).ToList();
            return nodes.Count > 0 || prefix == "" ? nodes : null;
        }

        private byte[] CallCamera(uint idGroup, byte[] request)
        {
            switch (idGroup)
            {
                case 0:
                    return new ScanResponse { Deviceinfos = { Cameras.Select(c => new DeviceInfo { Sn = c.Sn }) } }.ToByteArray();

                case 2:
                    return new PropertyResponse { Error = FindCamera(PropertyRequest.Parser.ParseFrom(request).Sn) == null ? Error.Failed : Error.Success }.ToByteArray();

                case 3:
                    var ctlRequest = CameraCtlRequest.Parser.ParseFrom(request);
                    AcpCamera camera = FindCamera(ctlRequest.Sn);
                    if (camera != null)
                    {
                        lock (camera)
                        {
                            camera.Status = ctlRequest.Type switch
                            {
                                CameraCtlType.Init => CameraStatus.Idle,
                                CameraCtlType.Uninit => CameraStatus.Disconnected,
                                CameraCtlType.Play => CameraStatus.Running,
                                _ => CameraStatus.Paused
                            };
                        }
                    }
                    return new CameraCtlResponse { Error = camera == null ? Error.Failed : Error.Success }.ToByteArray();

                case 5:
                    return new CameraStatusResponse { Status = FindCamera(CameraStatusRequest.Parser.ParseFrom(request).Sn)?.Status ?? CameraStatus.Disconnected }.ToByteArray();

                default:
                    throw new AcpException(AcpErrorCode.ACP_ERR_IDGROUPNOTFOUND, $"No camera group {idGroup}");
            }
        }

        private AcpCamera FindCamera(string sn) => Cameras.FirstOrDefault(c => c.Sn == sn);

        public void Subscribe(AcpClient client, string topic, pfnSubscribeCallbackClient callback)
        {
            AcpCamera camera = FindCamera(topic);
            if (camera != null)
            {
                lock (camera)
                    camera.Subscribe(client, callback);
            }
        }

        public void Unsubscribe(AcpClient client, string topic)
        {
            AcpCamera camera = FindCamera(topic);
            if (camera != null)
            {
                lock (camera)
                    camera.Unsubscribe(client);
            }
        }
    }
}
