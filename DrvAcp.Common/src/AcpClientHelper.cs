using acp_idl.PlcAccess;
using Google.Protobuf;
using sinsegye.acpsharp.acp;
using static sinsegye.acpsharp.acp.native.ACPNativeMethods;

namespace Scada.Comm.Drivers.DrvAcp.Common;

/// <summary>
/// The ACP client of a device's PLC, with browsing of its symbol tree.
/// </summary>
public class AcpClientHelper
{
	private readonly ACPConnectionOptions options;

	public AcpClientHelper(ACPConnectionOptions options)
	{
		this.options = options;
		Client = new AcpClient(new AcpClientConfig { DeviceID = options.DeviceId, IPAddress = options.IPAddress });
	}

	public AcpClient Client { get; }

	/// <summary>
	/// Gets the children of the named node of the PLC's symbol tree, "root" naming the root; empty
	/// when the PLC does not answer or has no such node.
	/// </summary>
	public List<VarQueryNode> GetVar(string nodeName)
	{
		var request = new VarQueryReq { NodeName = nodeName };
		AcpErrorCode ret = Client.AcpCall(options.Port, (uint)IdGroups.Query, 0, request.ToByteArray(), out byte[] response,
			(ushort)options.SendTimeoutMS, (ushort)options.RecTimeoutMS);
		if (ret != AcpErrorCode.ACP_ERR_OK || response == null)
			return new List<VarQueryNode>();

		VarQueryResp varQueryResp = VarQueryResp.Parser.ParseFrom(response);
		return varQueryResp.Rst == AccessRst.AccessOk ? varQueryResp.Nodes.ToList() : new List<VarQueryNode>();
	}
}
