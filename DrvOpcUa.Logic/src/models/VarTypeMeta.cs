using Opc.Ua;
using System;
using System.Linq;

namespace Scada.Comm.Drivers.DrvOpcUa.Logic.models
{
    /// <summary>
    /// Тип данных переменной
    /// </summary>
    public sealed record VarTypeMeta
    {
        /// <summary>
        /// Scalar rank with no dimensions, so IsArray is false and OneDimLength is null.
        /// </summary>
        public static VarTypeMeta Unknown { get; } =
        new VarTypeMeta
        {
            DataTypeId = Opc.Ua.NodeId.Null,
            BuiltInType = Opc.Ua.BuiltInType.Null,
            ValueRank = Opc.Ua.ValueRanks.Scalar,
            ArrayDimensions = null
        };


        /// <summary>
        /// Идентификатор типа данных
        /// </summary>
        public NodeId DataTypeId { get; init; } = NodeId.Null;

        /// <summary>
        /// Встроенный тип данных
        /// </summary>
        public BuiltInType BuiltInType { get; init; }
        /// <summary>
        /// Ранг (размерность) массива
        /// </summary>
        public int ValueRank { get; init; } = ValueRanks.Scalar;
        /// <summary>
        /// Размерность каждого измерения массива
        /// </summary>
        public uint[]? ArrayDimensions { get; init; }

        /// <summary>
        /// Показывает, есть ли массив
        /// </summary>
        public bool IsArray => ValueRank >= ValueRanks.OneOrMoreDimensions;
        /// <summary>
        /// Показывает длину массива, если это 1D
        /// </summary>
        public int? OneDimLength
        {
            get
            {
                // Returns null unless the value is an array with exactly one declared dimension of
                // non-zero length; in OPC UA a zero dimension means the length is not fixed.
                if (!IsArray || ArrayDimensions is null || ArrayDimensions.Length != 1 || ArrayDimensions[0] == 0u)
                    return null;

                return (int)ArrayDimensions[0];
            }
        }

        public override string ToString()
        {
            // Keeps null distinct from an empty array: null gives "null", {} gives "[]", and {3,4}
            // gives "[3,4]".
            var dims = ArrayDimensions is null ? "null" : "[" + string.Join(",", ArrayDimensions) + "]";
            return $"{BuiltInType}, rank={ValueRank}, dims={dims}";
        }



    }

    internal enum UaFieldKind
    {
        BuiltIn,
        Enum,
        Structure,
        ByteString
    }
}
