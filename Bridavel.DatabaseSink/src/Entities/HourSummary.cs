/*
 * Hourly summary row, stored in FreeSql tables split by its Ts value.
 */
using FreeSql.DataAnnotations;

namespace Bridavel.DatabaseSink.Entities;

[Table(Name = "data_hour{yyyyMMdd}", AsTable = "Ts=2025-1-1(180,7 day)")]
public class HourSummary : SummaryBase;
