using System;
using System.Collections.Generic;
using System.Linq;
using Bridavel.DatabaseSink.Entities;

namespace Bridavel.DatabaseSink.Extensions;

public static class SummaryExt
{
    /// <summary>
    /// Merges summaries of one channel into one stamped with ts, as Aggregate&lt;TIn, TOut&gt; does.
    /// </summary>
    public static SummaryBase Aggregate(this IEnumerable<SummaryBase> items, DateTime ts) =>
        Aggregate<SummaryBase, SummaryBase>(items, ts);

    /// <summary>
    /// Merges several summaries for one channel into one. items must not be empty, because
    /// ordered[0] and Min/Max throw on an empty list.
    /// </summary>
    public static TOut Aggregate<TIn, TOut>(IEnumerable<TIn> items, DateTime ts = default)
        where TIn : SummaryBase
        where TOut : SummaryBase, new()
    {
        // Sorted by Ts so Fst comes from the earliest item and Lst from the latest.
        var ordered = items.OrderBy(i => i.Ts).ToList();

        var totalSum = ordered.Sum(x => x.Sum);
        var totalCnt = ordered.Sum(x => x.Cnt);
        var minVal = ordered.Min(x => x.Min);
        var maxVal = ordered.Max(x => x.Max);
        var fst = ordered.FirstOrDefault()?.Fst ?? 0;
        var lst = ordered.LastOrDefault()?.Lst ?? 0;
        // Change over the whole span, for example first 10 and last 14 give 4.
        var dlt = lst - fst;

        // Pooled population variance: each item's variance plus the spread of its mean around the
        // overall mean, weighted by Cnt. Values 1, 3 in one item and 5, 7 in another give
        // (2 * (1 + 4) + 2 * (1 + 4)) / 4 = 5. S2s is a sum of squares, so the items' sums add up.
        var mean = totalCnt > 0 ? totalSum / totalCnt : 0;
        var varSum = ordered.Sum(x => x.Cnt > 0 ? x.Cnt * (x.Var + Math.Pow(x.Sum / x.Cnt - mean, 2)) : 0);
        var s2sSum = ordered.Sum(x => x.S2s);

        return new TOut
        {
            CnlNum = ordered[0].CnlNum,
            Ts = ts,
            LastUpdateTime = DateTime.Now,
            Sum = totalSum,
            Cnt = totalCnt,
            Min = minVal,
            Max = maxVal,
            Fst = fst,
            Lst = lst,
            Dlt = dlt,
            Var = totalCnt > 0 ? varSum / totalCnt : 0,
            Std = totalCnt > 0 && varSum > 0 ? Math.Sqrt(varSum / totalCnt) : 0,
            S2s = s2sSum
        };
    }
}
