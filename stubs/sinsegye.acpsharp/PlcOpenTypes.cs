// Stand-in for sinsegye.acpsharp: the PLCopen value types that variables are read into and written
// from. A STRUCT's members are its public fields of these types.
using System.Globalization;
using System.Reflection;

namespace sinsegye.acpsharp.plcopen
{
    public interface IPlcOpenType
    {
        object GetValue();

        /// <summary>
        /// Sets the value, converting it to the type's CLR type.
        /// </summary>
        void WriteValue(object value);
    }

    public abstract class PlcOpenType<T> : IPlcOpenType
    {
        public T Value { get; set; }

        public object GetValue() => Value;

        public void WriteValue(object value) =>
            Value = value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public class BOOL : PlcOpenType<bool> { }
    public class BYTE : PlcOpenType<byte> { }
    public class WORD : PlcOpenType<ushort> { }
    public class DWORD : PlcOpenType<uint> { }
    public class LWORD : PlcOpenType<ulong> { }
    public class USINT : PlcOpenType<byte> { }
    public class UINT : PlcOpenType<ushort> { }
    public class UDINT : PlcOpenType<uint> { }
    public class ULINT : PlcOpenType<ulong> { }
    public class SINT : PlcOpenType<sbyte> { }
    public class INT : PlcOpenType<short> { }
    public class DINT : PlcOpenType<int> { }
    public class LINT : PlcOpenType<long> { }
    public class REAL : PlcOpenType<float> { }
    public class LREAL : PlcOpenType<double> { }
    public class STRING : PlcOpenType<string> { public STRING() => Value = ""; }

    /// <summary>
    /// A PLC structure; a derived class declares the members as public fields.
    /// </summary>
    public abstract class STRUCT : IPlcOpenType
    {
        public IEnumerable<(string Name, IPlcOpenType Value)> GetMembers() =>
            GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => typeof(IPlcOpenType).IsAssignableFrom(f.FieldType))
                .Select(f => (f.Name, (IPlcOpenType)f.GetValue(this)));

        /// <summary>
        /// Gets the members' values by name.
        /// </summary>
        public object GetValue() => GetMembers().ToDictionary(m => m.Name, m => m.Value?.GetValue());

        /// <summary>
        /// Sets the members named in a dictionary of values.
        /// </summary>
        public void WriteValue(object value)
        {
            var values = (IDictionary<string, object>)value;
            foreach (var (name, member) in GetMembers())
            {
                if (values.TryGetValue(name, out object memberValue))
                    member.WriteValue(memberValue);
            }
        }
    }

    /// <summary>
    /// What the device sees of an array of any element type.
    /// </summary>
    internal interface IPlcArray : IPlcOpenType
    {
        string ElementTypeName { get; }
        int Capacity { get; }
        IReadOnlyList<IPlcOpenType> Items { get; }
    }

    /// <summary>
    /// A one-dimensional array of elements of type T.
    /// </summary>
    public abstract class ARRAY<T, TValue> : IPlcArray where T : PlcOpenType<TValue>, new()
    {
        /// <summary>
        /// The elements; callers may read them through this field by its name.
        /// </summary>
        protected IPlcOpenType[] _oneDimensionalItems;

        /// <summary>
        /// Creates an array that may hold up to capacity elements, with length default elements.
        /// </summary>
        protected ARRAY(int capacity, int length)
        {
            ArgumentOutOfRangeException.ThrowIfGreaterThan(length, capacity);
            Capacity = capacity;
            _oneDimensionalItems = Enumerable.Range(0, length).Select(_ => (IPlcOpenType)new T()).ToArray();
        }

        public int Capacity { get; }
        public IReadOnlyList<IPlcOpenType> Items => _oneDimensionalItems;
        public string ElementTypeName => typeof(T).Name;

        /// <summary>
        /// Gets the elements' values as a TValue[].
        /// </summary>
        public object GetValue() => _oneDimensionalItems.Select(i => (TValue)i.GetValue()).ToArray();

        /// <summary>
        /// Takes the elements of an array of values or of PLCopen values.
        /// </summary>
        public void WriteValue(object value)
        {
            var values = ((Array)value).Cast<object>().Select(v => v is IPlcOpenType item ? item.GetValue() : v).ToArray();
            ArgumentOutOfRangeException.ThrowIfGreaterThan(values.Length, Capacity);
            _oneDimensionalItems = values.Select(v =>
            {
                T item = new();
                item.WriteValue(v);
                return (IPlcOpenType)item;
            }).ToArray();
        }
    }

    public class ARRAY_BOOL(int capacity, int length) : ARRAY<BOOL, bool>(capacity, length) { public ARRAY_BOOL() : this(int.MaxValue, 0) { } }
    public class ARRAY_WORD(int capacity, int length) : ARRAY<WORD, ushort>(capacity, length) { public ARRAY_WORD() : this(int.MaxValue, 0) { } }
    public class ARRAY_DWORD(int capacity, int length) : ARRAY<DWORD, uint>(capacity, length) { public ARRAY_DWORD() : this(int.MaxValue, 0) { } }
    public class ARRAY_LWORD(int capacity, int length) : ARRAY<LWORD, ulong>(capacity, length) { public ARRAY_LWORD() : this(int.MaxValue, 0) { } }
    public class ARRAY_USINT(int capacity, int length) : ARRAY<USINT, byte>(capacity, length) { public ARRAY_USINT() : this(int.MaxValue, 0) { } }
    public class ARRAY_UINT(int capacity, int length) : ARRAY<UINT, ushort>(capacity, length) { public ARRAY_UINT() : this(int.MaxValue, 0) { } }
    public class ARRAY_UDINT(int capacity, int length) : ARRAY<UDINT, uint>(capacity, length) { public ARRAY_UDINT() : this(int.MaxValue, 0) { } }
    public class ARRAY_ULINT(int capacity, int length) : ARRAY<ULINT, ulong>(capacity, length) { public ARRAY_ULINT() : this(int.MaxValue, 0) { } }
    public class ARRAY_SINT(int capacity, int length) : ARRAY<SINT, sbyte>(capacity, length) { public ARRAY_SINT() : this(int.MaxValue, 0) { } }
    public class ARRAY_INT(int capacity, int length) : ARRAY<INT, short>(capacity, length) { public ARRAY_INT() : this(int.MaxValue, 0) { } }
    public class ARRAY_DINT(int capacity, int length) : ARRAY<DINT, int>(capacity, length) { public ARRAY_DINT() : this(int.MaxValue, 0) { } }
    public class ARRAY_LINT(int capacity, int length) : ARRAY<LINT, long>(capacity, length) { public ARRAY_LINT() : this(int.MaxValue, 0) { } }
    public class ARRAY_REAL(int capacity, int length) : ARRAY<REAL, float>(capacity, length) { public ARRAY_REAL() : this(int.MaxValue, 0) { } }
    public class ARRAY_LREAL(int capacity, int length) : ARRAY<LREAL, double>(capacity, length) { public ARRAY_LREAL() : this(int.MaxValue, 0) { } }
    public class ARRAY_STRING(int capacity, int length) : ARRAY<STRING, string>(capacity, length) { public ARRAY_STRING() : this(int.MaxValue, 0) { } }
}
