namespace Scada.Server.DataStorage
{
    /// <summary>
    /// Database kinds a data store can use; the admin lists them in this order.
    /// </summary>
    public enum DatabaseType
    {
        InfluxDB,
        PgSql,
        MySql,
        SQLite
    }
}
