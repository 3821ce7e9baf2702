// Stand-in for the base SCADA platform: phrases shared by its applications.
namespace Scada.Lang
{
    public static class CommonPhrases
    {
        /// <summary>
        /// Shown in place of a value that is not known.
        /// </summary>
        public static string UndefinedSign { get; set; } = "---";
        public static string LoadConfigError { get; set; } = "Error loading the configuration file {0}";
        public static string SaveConfigError { get; set; } = "Error saving the configuration file {0}";
        public static string UnhandledException { get; set; } = "Unhandled exception";
    }
}
