// Stand-in for the base SCADA platform: the language the applications use.
using System.Globalization;

namespace Scada.Lang
{
    public static class Locale
    {
        /// <summary>
        /// The culture of the user interface.
        /// </summary>
        public static CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

        public static bool IsRussian => Culture.TwoLetterISOLanguageName == "ru";
    }
}
