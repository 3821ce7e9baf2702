using System.Globalization;
using Scada.Data.Models;
using Scada.Transport;

namespace Scada.Extension
{
    /// <summary>
    /// Reads a channel's value as a number or as text.
    /// </summary>
    public static class CnlDataExtension
    {
        /// <summary>
        /// Gets a scalar number, true as 1 and false as 0; data without a payload gives its Val
        /// when its status is set.
        /// </summary>
        public static bool TryGetNumber(this CnlData data, out double value)
        {
            value = double.NaN;
            Payload p = data?.Payload;
            double? number = p == null
                ? (data?.Stat > 0 ? data.Val : null)
                : p.Type switch
                {
                    PayloadType.BOOLEAN => p.Boolean is bool b ? (b ? 1 : 0) : null,
                    PayloadType.INT64 => p.Int64 ?? p.Int32 ?? p.Int16,
                    PayloadType.UINT64 => p.UInt64 ?? p.UInt32 ?? p.UInt16 ?? p.Uint8,
                    PayloadType.DOUBLE => p.Double ?? p.Float,
                    _ => null
                };

            if (number == null)
                return false;

            value = number.Value;
            return true;
        }

        /// <summary>
        /// Gets a text, date or JSON value as a string.
        /// </summary>
        public static bool TryGetString(this CnlData data, out string value)
        {
            Payload p = data?.Payload;
            value = p?.Type switch
            {
                PayloadType.STRING => p.String,
                PayloadType.DATETIME => p.DateTime?.ToString("O", CultureInfo.InvariantCulture),
                PayloadType.JSON => p.Json,
                _ => null
            };
            return value != null;
        }
    }
}
