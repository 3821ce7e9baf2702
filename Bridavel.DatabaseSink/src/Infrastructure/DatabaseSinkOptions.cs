/*
 * Settings for the database sink: database kind, an enable flag, project name, connection details
 * and retention days. IsSqlite is derived from DbType.
 */
using Scada.Server.DataStorage;

namespace Bridavel.DatabaseSink.Infrastructure;

public class DatabaseSinkOptions
{
    public DatabaseType DbType { get; set; }

    public bool IsSqlite => DbType == DatabaseType.SQLite;
    public bool Enable { get; set; }

    public string ProjectName { get; set; }


    public string? Address { get; set; }
    public int? Port { get; set; }
    public string? UserName { get; set; }
    public string? Password { get; set; }

    public string? DataBaseName { get; set; }

    public int RetentionDays { get; set; }
}
