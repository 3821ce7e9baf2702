using System.Text.Json;
using System.Text.Json.Serialization;
using Scada.Data.Models.EventLogDomain;
using Scada.Server.Enums;

namespace Scada.Server.AlarmRulesData
{
    /// <summary>
    /// One condition on one channel, given by number or, when CnlID is 0, by SiteName.
    /// </summary>
    public class AlarmRuleDataConfig
    {
        public int CnlID { get; set; }
        public string SiteName { get; set; }
        public AlarmRule AlarmRule { get; set; }
        public string JudgeContent { get; set; }
        public RuleContentType? RuleContentType { get; set; }
        /// <summary>
        /// Dotted path into a JSON value, for example "status[0].code".
        /// </summary>
        public string PropertyName { get; set; }
        /// <summary>
        /// Element of an array value to compare; negative compares the value itself.
        /// </summary>
        public int ArrayIndex { get; set; } = -1;
    }

    /// <summary>
    /// One alarm: it fires when all of its rules match, or any one unless IsMatchAll.
    /// </summary>
    public class AlarmDataConfig
    {
        public Guid Guid { get; set; }
        /// <summary>
        /// Event description; {chname} and {chname:value} are replaced by the matching channels.
        /// </summary>
        public string AlarmContent { get; set; }
        public EventLevel Alarmlevel { get; set; }
        public bool IsMatchAll { get; set; }
        public List<AlarmRuleDataConfig> AlarmRules { get; set; } = [];
    }

    public class AlarmDataSetting
    {
        public List<AlarmDataConfig> AlarmDatas { get; set; } = [];
    }

    /// <summary>
    /// The server's alarm rules, kept in the configuration directory.
    /// </summary>
    public class AlarmRulesDataServer
    {
        public const string FileName = "AlarmRules.json";

        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public AlarmDataSetting alarmDataSetting { get; private set; } = new();

        /// <summary>
        /// Loads the rules from the file in the directory.
        /// </summary>
        public bool LoadFormFileName(string configDir, out string errMsg)
        {
            try
            {
                string fileName = Path.Combine(configDir, FileName);
                alarmDataSetting = JsonSerializer.Deserialize<AlarmDataSetting>(File.ReadAllText(fileName), JsonOptions)
                    ?? new AlarmDataSetting();
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the rules to the file in the directory, in the format LoadFormFileName reads.
        /// </summary>
        public bool SaveToFileName(string configDir, out string errMsg)
        {
            try
            {
                Directory.CreateDirectory(configDir);
                File.WriteAllText(Path.Combine(configDir, FileName), JsonSerializer.Serialize(alarmDataSetting, JsonOptions));
                errMsg = "";
                return true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }
    }
}
