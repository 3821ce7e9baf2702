/*
 * Forces a sequence to an exact array length by dropping extra items and padding a short input
 * with paddingValue.
 */
namespace Scada.Comm.Drivers.DrvOpcUa.Logic;

internal static class ArrayExt
{
    internal static T[] AdjustArrayLength<T>(this IEnumerable<T> source, int targetLength, T paddingValue = default!)
    {
        var list = source.Take(targetLength).ToList();
        // For example, [1] at length 3 with padding 0 gives [1,0,0], and a negative length gives
        // an empty array.
        while (list.Count < targetLength)
            list.Add(paddingValue);
        return list.ToArray();
    }
}
