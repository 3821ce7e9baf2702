using System;
using sinsegye.acpsharp.plcopen;

namespace Scada.Comm.Drivers.DrvAcp.Logic
{
    public partial class DevAcpLogic
    {
        /// <summary>
        /// Creates an empty value of the data type for a variable to be read into: a struct's class
        /// comes from the run-time compiled assembly, any other type from the ACP library, and an
        /// array gets the configured length.
        /// </summary>
        private bool CreateInstance(string plcdataType, bool isArray, bool isStruct, int length, out IPlcOpenType plcOpenValue, out string error)
        {
            plcOpenValue = null;
            error = null;

            Type targetClrType = isStruct ? _customizeAssembly?.GetType(plcdataType) : _acpAssembly.GetType(plcdataType);
            if (targetClrType == null)
            {
                error = $"Data type {plcdataType} is not supported";
                return false;
            }

            try
            {
                object createObj = isArray
                    ? Activator.CreateInstance(targetClrType, new object[] { 1600, length })
                    : Activator.CreateInstance(targetClrType);
                plcOpenValue = createObj as IPlcOpenType;
                return plcOpenValue != null;
            }
            catch (Exception ex)
            {
                error = "Error creating the value: " + ex.Message;
                return false;
            }
        }
    }
}
