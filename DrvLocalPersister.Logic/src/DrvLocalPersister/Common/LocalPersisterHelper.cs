/*
 * Works out where each device's SQLite file lives, converts point values between their stored text
 * and typed objects by PayloadType, and turns data points into channel prototypes. The parsing
 * side is what the device logic relies on: sessions parse stored text before publishing it, and
 * commands parse the incoming text before saving it. Format and parse use the same text shapes,
 * with arrays as comma-separated lists, so text written by ConvertValueToString can be read back
 * by TryConvertStringToValue.
 */
using DrvLocalPersister.Logic;
using Scada.Comm.Devices;
using Scada.Transport;
using System.Text.Json;
using DataPoint = DrvLocalPersister.Shared.DataPoint;
namespace DrvLocalPersister.Common
{
    public static class LocalPersisterHelper
    {
        public static string GetFilePath(string configDir, int lineNum, int deviceNum)
        {
            return Path.Combine(configDir, GetFileName(lineNum, deviceNum));
        }

        public static string GetFileName(int lineNum, int deviceNum)
        {
            return $"LocalPersister_Line{lineNum}_Dev{deviceNum}.db";
        }

        // 値を文字列に変換
        public static string ConvertValueToString(object value, PayloadType type)
        {
            // A null value gives an empty string for every type, before any cast is tried.
            if (value == null) return string.Empty;

            // Arrays are joined with commas and no spaces, as in {1.5, 2} giving "1.5,2", which is
            // the form the parser splits back. The casts throw if the object is not exactly int[]
            // or double[]. Types not listed give an empty string.
            return type switch
            {
                PayloadType.INT64_ARRAY => string.Join(',', (int[])value),
                PayloadType.DOUBLE_ARRAY => string.Join(',', ((double[])value).Select(d => d.ToString("G"))), // 浮動小数点数はGで高精度表示
                PayloadType.JSON => value is JsonElement ? ((JsonElement)value).GetRawText():value.ToString() ?? "",
                PayloadType.BOOLEAN => value.ToString() ?? "",
                PayloadType.STRING => value.ToString() ?? "",
                PayloadType.INT64 => value.ToString(),
                PayloadType.DOUBLE => Convert.ToDouble(value).ToString("G"),
                _ => string.Empty
            };
        }

        // 文字列を値に変換
        public static bool TryConvertStringToValue(string? str, PayloadType type, out object? value)
        {
            // Every failing branch leaves value null, because it is set here first.
            value = null;
            switch (type)
            {
                case PayloadType.BOOLEAN:
                    // Case and surrounding whitespace are ignored, so " TRUE " gives true and "0"
                    // gives false. Null or any other word, such as "yes", fails.
                    switch (str?.ToLower().Trim())
                    {
                        case "1":
                        case "true":
                            value = true;
                            return true;
                        case "0":
                        case "false":
                            value = false;
                            return true;
                        default:
                            return false;
                    }
                // STRING never fails and passes null through unchanged.
                case PayloadType.STRING:
                    value = str;
                    return true;
                case PayloadType.INT64:
                    // int.TryParse accepts only 32-bit values, so "3000000000" fails for INT64.
                    // The boxed result is an int.
                    if (int.TryParse(str, out int intVal))
                    {
                        value = intVal;
                        return true;
                    }
                    return false;
                case PayloadType.DOUBLE:
                    // double.TryParse here uses the current culture, so which decimal separator is
                    // accepted depends on it.
                    if (double.TryParse(str, out double doubleVal))
                    {
                        value = doubleVal;
                        return true;
                    }
                    return false;
                case PayloadType.JSON:
                    try
                    {
                        // Null or malformed JSON throws, and the catch turns that into false.
                        using var doc = JsonDocument.Parse(str);
                        // Clone is needed because the using disposes the document, and a root
                        // element taken from it would not be usable after that.
                        value = doc.RootElement.Clone();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                case PayloadType.INT64_ARRAY:
                    // Empty or whitespace text is a valid empty array. Each part is trimmed, so
                    // "1, 2" gives [1, 2]. One bad part fails the whole value, so "1,x" gives
                    // false.
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        value = Array.Empty<int>();
                        return true;
                    }
                    var intParts = str.Split(',');
                    var intList = new List<int>();
                    foreach (var part in intParts)
                    {
                        if (int.TryParse(part.Trim(), out var i))
                            intList.Add(i);
                        else
                            return false;
                    }
                    value = intList.ToArray();
                    return true;
                case PayloadType.DOUBLE_ARRAY:
                    if (string.IsNullOrWhiteSpace(str))
                    {
                        value = Array.Empty<double>();
                        return true;
                    }
                    var doubleParts = str.Split(',');
                    var doubleList = new List<double>();
                    foreach (var part in doubleParts)
                    {
                        if (double.TryParse(part.Trim(), out var d))
                            doubleList.Add(d);
                        else
                            return false;
                    }
                    value = doubleList.ToArray();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the four scalar types are listed here, although JSON and the two array types are
        /// also parsed above.
        /// </summary>
        public static IReadOnlyList<PayloadType> SupportedDataTypes { get; } =
        [
            PayloadType.STRING,
            PayloadType.INT64,
            PayloadType.DOUBLE,
            PayloadType.BOOLEAN
        ];

        /// <summary>
        /// Makes one prototype per point, in list order. Code and TagCode are both the point's
        /// four-digit code, which is the same code InitDeviceTags gives the tag. DataTypeID is the
        /// numeric value of the point's PayloadType.
        /// </summary>
        public static List<CnlPrototype> GetCnlPrototypes(this List<DrvLocalPersister.Shared.DataPoint> data, int startIdx = 1)
        {
            var res = new List<CnlPrototype>(data.Count);

            foreach (var item in data)
            {
                res.Add(new CnlPrototype
                {
                    Active = item.IsActive,
                    Code = item.GetCode(),
                    TagCode = item.GetCode(),
                    Name = item.Name,
                    CnlTypeID = 2,
                    EventMask = 65,
                    DataTypeID = (int)item.DataType,
                });
            }
            return res;
        }
    }
}
