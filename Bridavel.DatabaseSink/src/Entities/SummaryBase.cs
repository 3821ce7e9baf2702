/*
 * Holds one channel's aggregate statistics for one timestamp, with CnlNum and Ts together forming
 * a composite primary key, and exposes each value through a case-insensitive code lookup.
 */
using System;
using FreeSql.DataAnnotations;

namespace Bridavel.DatabaseSink.Entities;

public class SummaryBase
{
    [Column(IsPrimary = true)] public string CnlNum { get; set; }
    [Column(IsPrimary = true)] public DateTime Ts { get; set; }
    public DateTime LastUpdateTime { get; set; }
    public double Sum { get; set; }
    public int Cnt { get; set; }
    public double Min { get; set; }
    public double Max { get; set; }
    public double Fst { get; set; }
    public double Lst { get; set; }
    public double Dlt { get; set; }
    public double Var { get; set; }
    public double Std { get; set; }
    public double S2s { get; set; }
    
    /// <summary>
    /// AVG is worked out here rather than stored: Sum 10 with Cnt 4 gives 2.5, and Cnt 0 gives 0
    /// instead of dividing by zero; any unrecognised code throws ArgumentException.
    /// </summary>
    public double this[string queryType] => queryType.ToUpperInvariant() switch
    {
        "SUM" => Sum,
        "CNT" => Cnt,
        "MIN" => Min,
        "MAX" => Max,
        "FST" => Fst,
        "LST" => Lst,
        "AVG" => Cnt > 0 ? Sum / Cnt : 0,
        "DLT" => Dlt,
        "VAR" => Var,
        "STD" => Std,
        "S2S" => S2s,
        _ => throw new ArgumentException("Unknown query type: " + queryType)
    };
}
