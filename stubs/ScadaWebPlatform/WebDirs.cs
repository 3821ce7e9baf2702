// Stand-in for the base SCADA platform's web application: its directories, configuration database,
// phrases, channel records and module interface.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Scada.Data.Entities;

namespace Scada.Web
{
    /// <summary>
    /// The web application's directories; views are kept in Views below the executable directory.
    /// </summary>
    public class WebDirs : AppDirs
    {
        public string ViewDir { get; protected set; } = "";

        public override void Init(string exeDir)
        {
            base.Init(exeDir);
            ViewDir = Path.Combine(exeDir, "Views");
        }
    }

    /// <summary>
    /// The tables of the configuration database the web application reads, loaded from
    /// ConfigDatabase.json in the configuration directory.
    /// </summary>
    public class ConfigDatabase
    {
        public const string FileName = "ConfigDatabase.json";

        public List<Cnl> CnlTable { get; set; } = [];
        public List<View> ViewTable { get; set; } = [];
        public List<Right> RightTable { get; set; } = [];

        public static ConfigDatabase Load(string configDir) =>
            JsonSerializer.Deserialize<ConfigDatabase>(File.ReadAllText(Path.Combine(configDir, FileName)));
    }
}

namespace Scada.Web.Interfaces
{
    /// <summary>
    /// A module of the web application: it adds its services, then sets up the built application.
    /// Its controllers are found in its assembly.
    /// </summary>
    public interface IWebModule
    {
        string Name { get; }
        void ConfigureServices(IServiceCollection services);
        void Configure(WebApplication app);
    }
}

namespace Scada.Web.Lang
{
    public static class WebPhrases
    {
        /// <summary>
        /// Takes the name of the API method.
        /// </summary>
        public static string ErrorInWebApi { get; set; } = "Error in web API method {0}";
    }
}

namespace Scada.Web.Records
{
    /// <summary>
    /// One channel number as the web sees it. A channel of several elements takes that many
    /// numbers from its own on; each number's record names the channel's first number as StartNumber.
    /// DataType is 1 for integer, 2 for ASCII text, 3 for Unicode text, and any other or none for double.
    /// </summary>
    public class ChannelInfo
    {
        public int Number { get; init; }
        public int StartNumber { get; init; }
        public int DataType { get; init; }
        public int DataLength { get; init; } = 1;

        /// <summary>
        /// The first number of a numeric channel of several elements.
        /// </summary>
        public bool IsNumericArray => Number == StartNumber && DataLength > 1 && DataType is not (2 or 3);

        /// <summary>
        /// A number after the first of a text channel.
        /// </summary>
        public bool IsSubChannelInString => Number != StartNumber && DataType is 2 or 3;
    }
}
