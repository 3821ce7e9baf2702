using System.Numerics;
using System.Text;
using Scada.Data.Models;
using Scada.Extension;
using Scada.Transport;

namespace LiveData.Engine;

/// <summary>
/// Reads channel values for the web. A value carried in the payload is taken from there; otherwise
/// a channel of several elements has one element in each number from its first on, and a text
/// channel has its characters packed into the numbers' values, 8 ASCII or 4 Unicode characters each.
/// </summary>
internal static class CnlDataConverter
{
    public static double GetDouble(CnlData[] data, int index) =>
        data[index].TryGetNumber(out double value) ? value : data[index].Val;

    public static long GetInt64(CnlData[] data, int index) =>
        data[index].Payload?.Int64 ?? (long)GetDouble(data, index);

    public static double[] GetDoubleArray(CnlData[] data, int index, int length) =>
        NumericArray(data[index].Payload) ?? Elements(data, index, length).Select(i => GetDouble(data, i)).ToArray();

    public static long[] GetInt64Array(CnlData[] data, int index, int length) =>
        data[index].Payload?.Int64Array ?? NumericArray(data[index].Payload)?.Select(x => (long)x).ToArray() ?? Elements(data, index, length).Select(i => GetInt64(data, i)).ToArray();

    public static string GetAscii(CnlData[] data, int index, int length) => GetString(data, index, length, Encoding.ASCII);

    public static string GetUnicode(CnlData[] data, int index, int length) => GetString(data, index, length, Encoding.Unicode);

    /// <summary>
    /// Gets a numeric array carried in the payload, whichever width fills it, widened to double.
    /// </summary>
    private static double[] NumericArray(Payload p) => p == null ? null :
        p.DoubleArray ?? Widen(p.FloatArray) ?? Widen(p.Int64Array) ?? Widen(p.Int32Array) ?? Widen(p.Int16Array)
        ?? Widen(p.UInt64Array) ?? Widen(p.UInt32Array) ?? Widen(p.UInt16Array) ?? Widen(p.Uint8Array);

    private static double[] Widen<T>(T[] values) where T : INumberBase<T> => values?.Select(double.CreateTruncating).ToArray();

    /// <summary>
    /// Gets the indexes of a channel's elements that the data holds.
    /// </summary>
    private static IEnumerable<int> Elements(CnlData[] data, int index, int length) =>
        Enumerable.Range(index, Math.Min(length, data.Length - index));

    private static string GetString(CnlData[] data, int index, int length, Encoding encoding)
    {
        if (data[index].TryGetString(out string value))
            return value;

        byte[] bytes = Elements(data, index, length).SelectMany(i => BitConverter.GetBytes(data[i].Val)).ToArray();
        return encoding.GetString(bytes).TrimEnd('\0');
    }
}
