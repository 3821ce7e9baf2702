using System;
using System.Collections.Generic;
using System.Linq;
using Bridavel.DatabaseSink.Entities;

namespace Bridavel.DatabaseSink.Extensions;

public static class SummaerExt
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

        // 以cnt为权重的加权方差、标准差、平均平方
        var varSum = ordered.Sum(x => x.Var * x.Cnt);
        // Averages are weighted by Cnt, for example Std 2 over 10 samples and Std 4 over 30 give
        // (20 + 120) / 40 = 3.5.
        var stdSum = ordered.Sum(x => x.Std * x.Cnt);
        var s2sSum = ordered.Sum(x => x.S2s * x.Cnt);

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
            Std = totalCnt > 0 ? stdSum / totalCnt : 0,
            S2s = totalCnt > 0 ? s2sSum / totalCnt : 0
        };
    }
}
