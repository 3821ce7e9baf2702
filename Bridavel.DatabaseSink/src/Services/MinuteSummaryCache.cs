using Scada.Extension;
using Scada.Server.Models;
using System.Collections.Concurrent;
using Bridavel.DatabaseSink.Entities;

namespace Bridavel.DatabaseSink.Services;

/// <summary>
/// 聚合缓存
/// </summary>
public class MinuteSummaryCache
{
    private readonly ConcurrentDictionary<
        (string CnlNum, DateTime Ts), MinuteSummary> _cache = new();
    /// <summary>
    /// 初始化或更新聚合数据
    /// </summary>
    /// <param name="item"></param>
    /// <param name="tsMin"></param>
    public void AddOrUpdate(CnlDataItem item, DateTime tsMin)
    {
        // Points without a numeric value are dropped and do not add to Cnt.
        if (!item.Data.TryGetNumber(out var val))
            return;
        // The key uses the channel number as a string so that it matches the CnlNum stored on
        // MinuteSummary, which MarkClean and Put look up by.
        var key = (item.CnlNum.ToString(), tsMin);
        _cache.AddOrUpdate(
           key,
           _ => new MinuteSummary                  // 新增（还没有缓存）
           {
               CnlNum = item.CnlNum.ToString(),
               Ts = tsMin,
               Sum = val,
               Cnt = 1,
               Min = val,
               Max = val,
               Fst = val,
               Lst = val,
               Dlt = 0,
               S2s = val * val,
               Var = 0,
               Std = 0,
               IsDirty = true
           },
           (_, old) =>                              // 命中旧值时合并
           {
               // A copy is updated and swapped in, so a concurrent update retries on the newer
               // entry and a flush keeps the whole summary it took.
               var agg = old.Copy();
               agg.Sum += val;
               agg.Cnt += 1;
               agg.Min = Math.Min(agg.Min, val);
               agg.Max = Math.Max(agg.Max, val);
               agg.Lst = val;
               // Dlt is the last value minus the first value in the minute. For example, with
               // Fst=5 and Lst=8, Dlt is 3.
               agg.Dlt = agg.Lst - agg.Fst;
               agg.S2s += val * val;
               // Population variance E[x²]−E[x]². For 2 and 4: 20/2−3² = 1. Rounding can push the
               // result slightly below zero, so Std treats anything not above zero as 0.
               agg.Var = agg.Cnt > 1
                         ? agg.S2s / agg.Cnt - Math.Pow(agg.Sum / agg.Cnt, 2)
                         : 0;
               agg.Std = agg.Var > 0 ? Math.Sqrt(agg.Var) : 0;
               agg.IsDirty = true;
               return agg;
           });
    }
  
    /// <summary>
    /// For each cache entry, minutes.Contains walks the whole minutes sequence.
    /// </summary>
    public List<MinuteSummary> GetDirtySummaries(IEnumerable<DateTime> minutes)
        => _cache
        .Where(kv => minutes.Contains(kv.Key.Ts) && kv.Value.IsDirty)
        .Select(kv => kv.Value)
        .ToList();
    /// <summary>
    /// 将 MinuteSummaryCache 中指定实体的 IsDirty 标记为 false，表示它们已经被处理或持久化。
    /// An entry updated since it was taken is no longer the same instance and stays dirty.
    /// </summary>
    /// <param name="summaries">需要标记为非脏状态的 MinuteSummary 实体集合。可以是一批实体。</param>
    public void MarkClean(IEnumerable<MinuteSummary> summaries)
    {
        foreach (var agg in summaries)
            if (_cache.TryGetValue((agg.CnlNum, agg.Ts), out var cached) && ReferenceEquals(cached, agg))
                cached.IsDirty = false;
    }
    /// <summary>
    /// 插入或更新一个 MinuteSummary 实体到缓存中。
    /// </summary>
    /// <param name="summary"> 需要添加或更新的 MinuteSummary 实体。</param>
    public void Put(MinuteSummary summary)
    {
        var key = (summary.CnlNum, summary.Ts);
        // Replaces any entry already in the cache, which throws away points already gathered for
        // that minute.
        summary.IsDirty = false;
        _cache[key] = summary;
    }
    /// <summary>
    /// 移除缓存中所有时间戳（Ts）小于指定阈值 (threshold) 且未被标记为脏 (IsDirty == false) 的条目。
    /// </summary>
    /// <param name="threshold">一个 DateTime，表示截止时间。</param>
    public void RemoveOldClean(DateTime threshold)
    {
        // ① 快照：拿到所有 key
        var staleKeys = _cache
                         .Where(kv => kv.Key.Ts < threshold && !kv.Value.IsDirty)
                         .Select(kv => kv.Key)
                         .ToList();                  // ← 物化列表

        // ② 逐个 TryRemove
        foreach (var key in staleKeys)
            _cache.TryRemove(key, out _);
    }
    public List<MinuteSummary> GetPendingSummaries(Predicate<MinuteSummary>? predicate = null)
    {
        // ToArray takes a snapshot, so the filter does not see later writes.
        return _cache.ToArray()
            .Where(kv => kv.Value.IsDirty && (predicate == null || predicate(kv.Value)))
            .Select(kv => kv.Value)
            .ToList();
    }
}
