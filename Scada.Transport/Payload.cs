/*
 * Create turns a CLR value into a Payload in two steps: GetPayloadType sets the Type tag from the
 * value's runtime type, then the switch stores the value in the slot for its exact CLR type. The
 * tag names only the kind, so the slot can be narrower than the tag suggests. Arrays with no slot
 * of their own are widened by ConvertArray and passed to Create again. Any other value is
 * serialized to JSON text.
 */
using System.Runtime.Serialization;
using System.Text.Json;

namespace Scada.Transport
{
    /// <summary>
    /// A channel value of any kind. <see cref="Type"/> tells which slot holds it: a scalar slot of
    /// the widest width of its kind, an array slot, or <see cref="Json"/> for everything else.
    /// </summary>
    [DataContract]
    public class Payload
    {
        [DataMember(Order = 1)] public PayloadType Type { get; set; }
        [DataMember(Order = 2)] public bool? Boolean { get; set; }
        [DataMember(Order = 3)] public long? Int64 { get; set; }
        [DataMember(Order = 4)] public int? Int32 { get; set; }
        [DataMember(Order = 5)] public short? Int16 { get; set; }
        [DataMember(Order = 6)] public ulong? UInt64 { get; set; }
        [DataMember(Order = 7)] public uint? UInt32 { get; set; }
        [DataMember(Order = 8)] public ushort? UInt16 { get; set; }
        [DataMember(Order = 9)] public byte? Uint8 { get; set; }
        [DataMember(Order = 10)] public double? Double { get; set; }
        [DataMember(Order = 11)] public float? Float { get; set; }
        [DataMember(Order = 12)] public string String { get; set; }
        [DataMember(Order = 13)] public DateTime? DateTime { get; set; }
        [DataMember(Order = 14)] public string Json { get; set; }
        [DataMember(Order = 15)] public bool[] BooleanArray { get; set; }
        [DataMember(Order = 16)] public long[] Int64Array { get; set; }
        [DataMember(Order = 17)] public int[] Int32Array { get; set; }
        [DataMember(Order = 18)] public short[] Int16Array { get; set; }
        [DataMember(Order = 19)] public ulong[] UInt64Array { get; set; }
        [DataMember(Order = 20)] public uint[] UInt32Array { get; set; }
        [DataMember(Order = 21)] public ushort[] UInt16Array { get; set; }
        [DataMember(Order = 22)] public byte[] Uint8Array { get; set; }
        [DataMember(Order = 23)] public double[] DoubleArray { get; set; }
        [DataMember(Order = 24)] public float[] FloatArray { get; set; }
        [DataMember(Order = 25)] public string[] StringArray { get; set; }
        [DataMember(Order = 26)] public DateTime[] DateTimeArray { get; set; }

        /// <summary>
        /// Puts a value into the slot of its type; null gives null.
        /// </summary>
        public static Payload Create(object value)
        {
            // A null value gives no Payload at all, not one tagged Unknown, so callers must handle
            // a null result.
            if (value == null)
                return null;

            // The tag is set before the switch. For example, int 5 is tagged INT64 here but lands
            // in Int32 below, and sbyte -3 is tagged INT64 but stored in Int16.
            Payload p = new() { Type = value.GetType().GetPayloadType() };
            switch (value)
            {
                case bool v: p.Boolean = v; break;
                case long v: p.Int64 = v; break;
                case int v: p.Int32 = v; break;
                case short v: p.Int16 = v; break;
                // sbyte has no slot of its own, so it is widened into the Int16 slot, which holds
                // its whole range.
                case sbyte v: p.Int16 = v; break;
                case ulong v: p.UInt64 = v; break;
                case uint v: p.UInt32 = v; break;
                case ushort v: p.UInt16 = v; break;
                case byte v: p.Uint8 = v; break;
                case double v: p.Double = v; break;
                case float v: p.Float = v; break;
                // decimal is tagged DOUBLE and converted to double, which keeps only about 15 to
                // 17 significant digits.
                case decimal v: p.Double = (double)v; break;
                case string v: p.String = v; break;
                // A char becomes a one-character string, which matches its STRING tag.
                case char v: p.String = v.ToString(); break;
                case DateTime v: p.DateTime = v; break;
                case bool[] v: p.BooleanArray = v; break;
                case long[] v: p.Int64Array = v; break;
                case int[] v: p.Int32Array = v; break;
                case short[] v: p.Int16Array = v; break;
                case ulong[] v: p.UInt64Array = v; break;
                case uint[] v: p.UInt32Array = v; break;
                case ushort[] v: p.UInt16Array = v; break;
                case byte[] v: p.Uint8Array = v; break;
                case double[] v: p.DoubleArray = v; break;
                case float[] v: p.FloatArray = v; break;
                case string[] v: p.StringArray = v; break;
                case DateTime[] v: p.DateTimeArray = v; break;
                // A JsonElement is tagged JSON by GetPayloadType, and its raw text is kept as
                // received rather than being serialized again.
                case JsonElement v: p.Json = v.GetRawText(); break;
                default:
                    // Only arrays whose element kind is known but which have no case above get
                    // here. For example, sbyte[] is tagged INT64_ARRAY, decimal[] DOUBLE_ARRAY and
                    // char[] STRING_ARRAY.
                    if (p.Type.HasFlag(PayloadType.ARRAY))
                        return Create(ConvertArray((Array)value));
                    // Any other object, such as a class instance or a List<int>, is retagged JSON
                    // and serialized with the serializer's default options.
                    p.Type = PayloadType.JSON;
                    p.Json = JsonSerializer.Serialize(value);
                    break;
            }
            return p;
        }

        /// <summary>
        /// Widens an array of a kind that has no slot of its own, such as sbyte[] or decimal[].
        /// </summary>
        private static Array ConvertArray(Array array)
        {
            // The target element type comes from the array's tag. For example, sbyte[] {1, -2}
            // maps to long and becomes {1L, -2L}, while char[] {'a', 'b'} falls to string and
            // becomes {"a", "b"}.
            Type target = array.GetType().GetPayloadType() switch
            {
                PayloadType.INT64_ARRAY => typeof(long),
                PayloadType.UINT64_ARRAY => typeof(ulong),
                PayloadType.DOUBLE_ARRAY => typeof(double),
                _ => typeof(string)
            };
            // A new array of the same length is built, so the caller's array is left unchanged.
            Array result = Array.CreateInstance(target, array.Length);
            for (int i = 0; i < array.Length; i++)
                result.SetValue(Convert.ChangeType(array.GetValue(i), target), i);
            return result;
        }
    }
}
