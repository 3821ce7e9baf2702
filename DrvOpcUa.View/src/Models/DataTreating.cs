/*
 * Helpers for building tags from an OPC UA server, bound to one session and one device
 * configuration. GetTagCode picks a node's identifier or display name, depending on the device's
 * editing options. GetDataType finds a node's data type by reading its current Value attribute and
 * inspecting the CLR type of the returned object. That type name and an array flag are returned,
 * while failures are shown to the user as an error and reported as false.
 */
using Opc.Ua;
using Opc.Ua.Client;
using Scada.Comm.Drivers.DrvOpcUa.Config;
using Scada.Comm.Lang;
using Scada.Forms;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Scada.Comm.Drivers.DrvOpcUa.View.Models
{
    public class DataTreating
    {
        public DataTreating(ISession session, OpcDeviceConfig opcDeviceConfig)
        {
            opcSession = session;
            deviceConfig = opcDeviceConfig;
        }
        public ISession opcSession { get; set; }
        public OpcDeviceConfig deviceConfig { get; set; }

        internal string GetTagCode(ServerNodeTag serverNodeTag)
        {
            var tagCode = serverNodeTag.NodeIdStr;
            // Both branches assign tagCode, so the initial NodeIdStr value only stands if neither
            // is taken, which cannot happen.
            if (deviceConfig.EditingOptions.DefaultTagCode == DefaultTagCode.NodeID)
            {
                tagCode = serverNodeTag.NodeIdStr;
            }
            else
            {
                tagCode = serverNodeTag.DisplayName;
            }
            return tagCode;
        }

        internal bool GetDataType(NodeId nodeId, out string dataTypeName, out bool isArray)
        {
            // These checks sit outside the try block, so their exceptions reach the caller instead
            // of the error dialog.
            if (nodeId == null)
                throw new ArgumentNullException(nameof(nodeId));
            if (opcSession == null)
                throw new InvalidOperationException("OPC session must not be null.");

            try
            {
                //读节点值
                var nodesToRead = new ReadValueIdCollection();
                nodesToRead.Add(new ReadValueId
                {
                    NodeId = nodeId,
                    AttributeId = Opc.Ua.Attributes.Value
                });
                // A max age of 0 asks the server for a fresh value rather than a cached one, and
                // no timestamps are requested.
                opcSession.Read(null, 0, Opc.Ua.TimestampsToReturn.Neither, nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos);

                // These throw if the server's results do not match the request, and the catch
                // below handles that case.
                ClientBase.ValidateResponse(results, nodesToRead);
                ClientBase.ValidateDiagnosticInfos(diagnosticInfos, nodesToRead);

                var value = results[0];
                // A bad status or a null value gives no runtime type to inspect, so both are
                // treated as read failures.
                if (StatusCode.IsNotGood(value.StatusCode) || value.Value == null)
                {
                    throw new ScadaException(DriverPhrases.UnableToReadData);
                }

                //根据读取的值获取运行时类型
                var runtimeType = value.Value.GetType();
                // For example, an Int32[] value gives "System.Int32" with isArray true, and a
                // string[] value gives "System.String" with isArray false, because string arrays
                // are excluded.
                var baseType = runtimeType.IsArray ? runtimeType.GetElementType() : runtimeType;
                dataTypeName = baseType.FullName;
                isArray = runtimeType.IsArray && baseType != typeof(string);
                return true;

            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the ScadaException above, ends here.
                ScadaUiUtils.ShowError(ScadaUtils.BuildErrorMessage(ex, DriverPhrases.GetDataTypeError));
                
                dataTypeName = "";
                isArray = false;
                return false;
            }
        }
    }
}
