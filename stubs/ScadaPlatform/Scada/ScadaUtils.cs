// Stand-in for the base SCADA platform: common helpers.
using System.Globalization;
using System.Text.Json;
using System.Xml;

namespace Scada
{
    public static class ScadaUtils
    {
        /// <summary>
        /// Marks a time of unspecified kind as UTC and converts a local time to UTC.
        /// </summary>
        public static DateTime EnsureUtcKind(this DateTime dateTime)
        {
            return dateTime.Kind switch
            {
                DateTimeKind.Utc => dateTime,
                DateTimeKind.Local => dateTime.ToUniversalTime(),
                _ => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)
            };
        }

        /// <summary>
        /// Builds an error message from a text, formatted with the arguments, and the exception's message.
        /// </summary>
        public static string BuildErrorMessage(Exception ex, string text = "", params object[] args)
        {
            string message = args.Length > 0 ? string.Format(text, args) : text;
            return string.IsNullOrEmpty(message) ? ex.Message : message + ":" + Environment.NewLine + ex.Message;
        }

        public static T DeepCloneByJson<T>(this T obj) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(obj));

        public static string GetAttrAsString(this XmlElement xmlElem, string attrName, string defaultVal = "") =>
            xmlElem.HasAttribute(attrName) ? xmlElem.GetAttribute(attrName) : defaultVal;

        public static int GetAttrAsInt(this XmlElement xmlElem, string attrName, int defaultVal = 0) =>
            int.TryParse(xmlElem.GetAttribute(attrName), NumberStyles.Integer, CultureInfo.InvariantCulture, out int val) ? val : defaultVal;

        public static bool GetAttrAsBool(this XmlElement xmlElem, string attrName, bool defaultVal = false) =>
            bool.TryParse(xmlElem.GetAttribute(attrName), out bool val) ? val : defaultVal;

        public static T GetAttrAsEnum<T>(this XmlElement xmlElem, string attrName, T defaultVal = default) where T : struct =>
            Enum.TryParse(xmlElem.GetAttribute(attrName), true, out T val) ? val : defaultVal;

        /// <summary>
        /// Sets an attribute to the value's invariant text.
        /// </summary>
        public static void SetAttribute(this XmlElement xmlElem, string attrName, object value) =>
            xmlElem.SetAttribute(attrName, Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
    }
}
