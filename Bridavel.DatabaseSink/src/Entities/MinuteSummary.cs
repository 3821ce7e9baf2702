/*
 * Per-minute summary row with an unmapped dirty flag and a shallow copy, stored in tables split by
 * Ts.
 */
using FreeSql.DataAnnotations;

namespace Bridavel.DatabaseSink.Entities;

[Table(Name = "data_minute{yyyyMMdd}", AsTable = "Ts=2025-1-1(180,7 day)")]
public class MinuteSummary : SummaryBase
{
    [Column(IsIgnore = true)] public bool IsDirty { get; set; } = false;

    public MinuteSummary Copy() => (MinuteSummary)MemberwiseClone();
}
