namespace Scada.Transport
{
    /// <summary>
    /// Kind of value a <see cref="Payload"/> carries. The low bits name the element kind and the
    /// high bit <see cref="ARRAY"/> marks an array of that kind.
    /// </summary>
    [Flags]
    public enum PayloadType : uint
    {
        Unknown = 0,
        INT64 = 1,
        STRING = 2,
        DOUBLE = 4,
        BOOLEAN = 5,
        DATETIME = 6,
        JSON = 7,
        UINT64 = 8,
        ARRAY = 0x80000000,
        BOOLEAN_ARRAY = BOOLEAN | ARRAY,
        INT64_ARRAY = INT64 | ARRAY,
        UINT64_ARRAY = UINT64 | ARRAY,
        DOUBLE_ARRAY = DOUBLE | ARRAY,
        STRING_ARRAY = STRING | ARRAY,
        DATETIME_ARRAY = DATETIME | ARRAY
    }

    public static class PayloadTypeExtensions
    {
        /// <summary>
        /// Gets the payload type that carries values of the CLR type; an array type gives its
        /// element's kind with the array flag, any other type is carried as JSON.
        /// </summary>
        public static PayloadType GetPayloadType(this Type type)
        {
            if (type.IsArray)
            {
                PayloadType element = type.GetElementType().GetPayloadType();
                return element == PayloadType.JSON ? PayloadType.JSON : element | PayloadType.ARRAY;
            }

            switch (Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type))
            {
                case TypeCode.Boolean:
                    return PayloadType.BOOLEAN;
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return PayloadType.INT64;
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return PayloadType.UINT64;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return PayloadType.DOUBLE;
                case TypeCode.String:
                case TypeCode.Char:
                    return PayloadType.STRING;
                case TypeCode.DateTime:
                    return PayloadType.DATETIME;
                default:
                    return PayloadType.JSON;
            }
        }
    }
}
