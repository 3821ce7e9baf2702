/*
 * Creates the IFreeSql instance that backs the event log: a SQLite file in the data directory,
 * named after the project, with tables created automatically. The EventLog mapping is applied
 * before the instance is returned. That mapping sets the primary key and two indexes, and splits
 * rows into monthly tables by TriggerTime.
 */
using FreeSql;
using FreeSql.DataAnnotations;
using Scada.Data.Models.EventLogDomain;
using Scada.Log;
using Scada.Server;
using Scada.Server.Config;
using System;
using System.IO;

namespace Bridavel.EventCenter.DataBase
{
    internal class FreeSqlFactory
    {
        private readonly ServerDirs _dirs;
        private readonly ServerConfig _config;

        public FreeSqlFactory(
            ServerDirs dirs,
            ServerConfig config,
            ILog log)
        {
            _dirs = dirs;
            _config = config;
        }

        internal IFreeSql Build()
        {
            var generalOptions = _config?.GeneralOptions;
            // A missing config, missing options or missing project name all fall back to
            // "default", which gives the file name default_eventlog.db.
            var prjName = generalOptions?.ProjectName ?? "default";
            var file = Path.Combine(_dirs.DataDir, $"{prjName}_eventlog.db");

            // The directory must exist before SQLite can create the database file inside it.
            var dir = new FileInfo(file).Directory!;
            if (!dir.Exists) dir.Create();

            // A 5 second busy timeout lets commands wait for a lock while inserts happen instead of
            // failing at once; the file is created when missing.
            var cs = $"Data Source={file};" +
                           "Pooling=True;" +
                           "Default Timeout=5;";

            // 建 FreeSql
            IFreeSql sql = new FreeSqlBuilder()
                .UseConnectionString(DataType.Sqlite, cs)
                .UseAutoSyncStructure(true)   // 仍然自动建表
                .Build();
            // Applying the entity configuration before returning means the first insert already
            // uses the monthly table names and indexes.
            ConfigureEventLog(sql);
            return sql;
        }
        private void ConfigureEventLog(IFreeSql sql)
        {
            sql.CodeFirst.ConfigEntity<EventLog>(cfg =>
            {
                cfg.Name("eventlog_{yyyyMM}");   // = eventlog_202508
                // 1) 主键
                cfg.Property(e => e.EventId).IsPrimary(true);

                // 2) 索引（可选，提升查询速度）
                cfg.Index("{tablename}_ix_time_source",
                          "TriggerTime,Source", false);

                // This index supports lookups by the rule that raised the event; "{tablename}"
                // gives each monthly table its own index name.
                cfg.Index("{tablename}_ix_triggerid",
                          "TriggerId", false);

                // 3) 按月分表（字符串表达式）
                //    注意：2025-01-01 是表起始日期，可写任意
                cfg.AsTable("TriggerTime=2025-01-01(1 month)");
            });
        }
    }
}
