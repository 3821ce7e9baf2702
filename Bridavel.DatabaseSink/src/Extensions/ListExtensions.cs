/*
 * Adds an in-place trim for lists that drops items past a count, tolerating null lists and
 * negative counts.
 */
using System.Collections.Generic;

namespace Bridavel.DatabaseSink.Extensions;

public static class ListExtensions
{
    /// <summary>
    /// 将List裁剪到指定数量（超出部分删除）。
    /// </summary>
    public static void TrimToCount<T>(this List<T> list, int count)
    {
        if (list == null) return;
        if (count < 0) count = 0;
        if (list.Count > count)
            list.RemoveRange(count, list.Count - count);
    }
}
