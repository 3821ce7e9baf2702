// Stand-in for the base SCADA platform: phrases shared by its applications.
namespace Scada.Lang
{
    public static class CommonPhrases
    {
        /// <summary>
        /// Shown in place of a value that is not known.
        /// </summary>
        public static string UndefinedSign { get; set; } = "---";
    }
}
