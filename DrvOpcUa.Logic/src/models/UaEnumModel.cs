/*
 * Describes an enumeration data type: its type id, name, underlying built-in type and its named
 * values, which are looked up ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.models
{
    using Opc.Ua;
    internal sealed class UaEnumModel
    {
        public NodeId TypeId { get; set; } = NodeId.Null;
        public string Name { get; set; } = "";
        public BuiltInType Underlying { get; set; } = BuiltInType.Int32; // usually int32
        public Dictionary<string, long> NameToValue { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
