using System.Data.Common;
using System.IO;

namespace Bridavel.DatabaseSink.Utils;

/// <summary>
/// Server, port, database and login of a database server.
/// </summary>
public record DatabaseParameters(string DataBaseName, string Address, int Port, string UserName, string Password);

/// <summary>
/// Name and folder of an embedded database file.
/// </summary>
public record EmbeddedParameters(string Name, string Directory);

/// <summary>
/// Builds the connection strings of the supported databases; values are quoted where needed.
/// </summary>
public static class ConnectionStringHelper
{
    public static string BuildMySqlConnection(DatabaseParameters p) => Build(new()
    {
        ["Server"] = p.Address,
        ["Port"] = p.Port,
        ["Database"] = p.DataBaseName,
        ["User ID"] = p.UserName,
        ["Password"] = p.Password
    });

    public static string BuildPgSqlConnection(DatabaseParameters p) => Build(new()
    {
        ["Host"] = p.Address,
        ["Port"] = p.Port,
        ["Database"] = p.DataBaseName,
        ["Username"] = p.UserName,
        ["Password"] = p.Password
    });

    /// <summary>
    /// The file is Name.db in Directory, created when missing.
    /// </summary>
    public static string BuildSQLiteConnection(EmbeddedParameters p) => Build(new()
    {
        ["Data Source"] = Path.Combine(p.Directory, p.Name + ".db"),
        ["Pooling"] = true
    });

    private static string Build(Dictionary<string, object> values)
    {
        var builder = new DbConnectionStringBuilder();
        foreach (var (key, value) in values.Where(x => x.Value != null))
            builder[key] = value;
        return builder.ConnectionString;
    }
}
