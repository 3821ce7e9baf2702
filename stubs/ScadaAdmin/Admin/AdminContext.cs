// Stand-in for the base SCADA platform's admin program: what it hands to its extensions, and its directories.
using Scada.Admin.Config;
using Scada.Admin.Project;
using Scada.Log;

namespace Scada.Admin
{
    /// <summary>
    /// The admin program's directories; driver views (Drv*.View.dll) and IDE modules sit in Lib.
    /// </summary>
    public class AdminDirs : AppDirs
    {
        public string LibDir { get; protected set; } = "";

        public override void Init(string exeDir)
        {
            base.Init(exeDir);
            LibDir = Path.Combine(exeDir, "Lib");
        }
    }
}

namespace Scada.Admin.Extensions
{
    public interface IAdminContext
    {
        AdminConfig AppConfig { get; }
        AdminDirs AppDirs { get; }
        ILog ErrLog { get; }
        ScadaProject CurrentProject { get; }
        AdminEventAggregator EventAggregator { get; }
    }

    /// <summary>
    /// Events of the admin program its extensions subscribe to.
    /// </summary>
    public class AdminEventAggregator
    {
        /// <summary>
        /// Raised once, when the main window showing the project tree has loaded.
        /// </summary>
        public event EventHandler MainFormLoaded;

        internal void OnMainFormLoaded(object sender) => MainFormLoaded?.Invoke(sender, EventArgs.Empty);

        /// <summary>
        /// Raised with the table's name, such as "Cnl", after a table of the configuration database is saved.
        /// </summary>
        public event EventHandler<string> DataTableSaved;

        internal void OnDataTableSaved(object sender, string tableName) => DataTableSaved?.Invoke(sender, tableName);
    }
}
