/*
 * Converts server enum values to display text for WPF bindings and back: alarm levels, storage
 * coverage cycles, sampling intervals and database types. Each converter is a pair of fixed
 * lookups, with Convert going from enum to label and ConvertBack from label to enum. A round trip
 * works only when both sides use the same literal text. In the three storage converters, Convert
 * casts the bound value directly, while AlarmLevelConverter tests its type first. Unmatched input
 * is handled differently: AlarmLevelConverter hands the value back, and the others produce an
 * empty string. No state is kept, so each call depends only on its arguments.
 */
using System.Globalization;
using System.Windows.Data;
using Scada.Server;
using Scada.Server.AlarmRulesData;
using AlarmLevel = Scada.Data.Models.EventLogDomain.EventLevel;

namespace SelroTor.Converters;
/// <summary>
/// Values outside the three known levels are passed through unchanged both ways.
/// </summary>
class AlarmLevelConverter : IValueConverter
{
    /// <summary>
    /// Each known level maps to text equal to its member name, and ConvertBack uses those same
    /// three strings.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is AlarmLevel alarmLevel)
        {
            switch (alarmLevel)
            {
                case AlarmLevel.Info:
                    return "Info";
                case AlarmLevel.Warning:
                    return "Warning";
                case AlarmLevel.Error:
                    return "Error";
                default:
                    break;
            }
        }
        // An undefined level, such as one cast from an unlisted number, comes back as the enum
        // object itself, not as text.
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The switch compares strings exactly and case-sensitively, so "info" comes back as the
        // string "info", not as AlarmLevel.Info.
        if(value is string s)
            switch (s)
            {
                case "Info":
                    return AlarmLevel.Info;
                case "Warning":
                    return AlarmLevel.Warning;
                case "Error":
                    return AlarmLevel.Error;
                default:
                    break;
            }
        return value;
    }
}

/// <summary>
/// Convert and ConvertBack are mirror lookups over three cycles: Seconds15 gives "15s", and "15s"
/// gives Seconds15 again.
/// </summary>
public class StringToCoverageCycleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The cast throws if the binding supplies null or another type.
        var coverageCycle = (Scada.Server.DataStorage.CoverageCycle)value;
        // The enum values are milliseconds, so 15000 is shown as "15s".
        if (coverageCycle == Scada.Server.DataStorage.CoverageCycle.Seconds15)
        {
            return "15s";
        }
        if (coverageCycle == Scada.Server.DataStorage.CoverageCycle.Seconds30)
        {
            return "30s";
        }
        if (coverageCycle == Scada.Server.DataStorage.CoverageCycle.Seconds60)
        {
            return "60s";
        }
        // Any other cycle value shows as an empty string.
        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        string? coverageCycle = value as string;
        // A non-string value, including null, fails the as-cast and falls through to the
        // empty-string result.
        if (coverageCycle != null)
        {
            // String.Equals here is ordinal and case-sensitive, so "15S" or " 15s" matches
            // nothing.
            if (coverageCycle.Equals("15s"))
            {
                return Scada.Server.DataStorage.CoverageCycle.Seconds15;
            }
            if (coverageCycle.Equals("30s"))
            {
                return Scada.Server.DataStorage.CoverageCycle.Seconds30;
            }
            if (coverageCycle.Equals("60s"))
            {
                return Scada.Server.DataStorage.CoverageCycle.Seconds60;
            }
        }
        // Unknown text returns an empty string, not a CoverageCycle value.
        return string.Empty;
    }
}

/// <summary>
/// Maps eight fixed intervals to labels and back, and the two lookups must stay in step whenever
/// one of them changes.
/// </summary>
public class StringToSamplingIntervalConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Values are milliseconds; below two seconds they show in ms, from 2000 up in seconds, so
        // 2000 is "2s".
        var samplingInterval = (Scada.Server.DataStorage.SamplingInterval)value;
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Ms100)
        {
            return "100ms";
        }
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Ms200)
        {
            return "200ms";
        }
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Ms500)
        {
            return "500ms";
        }
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Ms1000)
        {
            return "1000ms";
        }
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Seconds2)
        {
            return "2s";
        }
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Seconds5)
        {
            return "5s";
        }
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Seconds10)
        {
            return "10s";
        }
        if (samplingInterval == Scada.Server.DataStorage.SamplingInterval.Seconds30)
        {
            return "30s";
        }
        // Any value not in the list shows as empty text.
        return string.Empty;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A non-string value becomes null here, skips every comparison and ends as an empty
        // string.
        string samplingInterval = value as string;
        if (samplingInterval != null)
        {
            // Only the exact labels from Convert are recognised, so "1000ms" maps back to Ms1000
            // but "1s" does not.
            if (samplingInterval.Equals("100ms"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Ms100;
            }
            if (samplingInterval.Equals("200ms"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Ms200;
            }
            if (samplingInterval.Equals("500ms"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Ms500;
            }
            if (samplingInterval.Equals("1000ms"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Ms1000;
            }
            if (samplingInterval.Equals("2s"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Seconds2;
            }
            if (samplingInterval.Equals("5s"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Seconds5;
            }
            if (samplingInterval.Equals("10s"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Seconds10;
            }
            if (samplingInterval.Equals("30s"))
            {
                return Scada.Server.DataStorage.SamplingInterval.Seconds30;
            }
        }
        // Unknown text returns an empty string, not a SamplingInterval value.
        return string.Empty;
    }
}

/// <summary>
/// Maps four database kinds to display labels and back. Convert casts the value without a type
/// check, in the same way as the other storage converters.
/// </summary>
public class StringToDatabaseTypeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only the four listed members have labels, and they are tested one after another in the
        // order below.
        var databaseType = (Scada.Server.DataStorage.DatabaseType)value;
        if (databaseType == Scada.Server.DataStorage.DatabaseType.InfluxDB)
        {
            return "InfluxDB";
        }
        if (databaseType == Scada.Server.DataStorage.DatabaseType.PgSql)
        {
            return "PosgresSQL";
        }
        if (databaseType == Scada.Server.DataStorage.DatabaseType.MySql)
        {
            return "MySQL";
        }
        if (databaseType == Scada.Server.DataStorage.DatabaseType.SQLite)
        {
            return "SQLite";
        }
        // Any other DatabaseType shows as empty text, and ConvertBack also turns empty text into
        // an empty string, so that choice never yields a DatabaseType.
        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or non-string value skips all four comparisons, which are exact and
        // case-sensitive.
        string databaseType = value as string;
        if (databaseType != null)
        {
            if (databaseType.Equals("InfluxDB"))
            {
                return Scada.Server.DataStorage.DatabaseType.InfluxDB;
            }
            // This text must match the label from Convert exactly for the round trip to work.
            if (databaseType.Equals("PosgresSQL"))
            {
                return Scada.Server.DataStorage.DatabaseType.PgSql;
            }
            if (databaseType.Equals("MySQL"))
            {
                return Scada.Server.DataStorage.DatabaseType.MySql;
            }
            if (databaseType.Equals("SQLite"))
            {
                return Scada.Server.DataStorage.DatabaseType.SQLite;
            }
        }
        // Unknown text returns an empty string, not a DatabaseType value.
        return string.Empty;
    }
}
