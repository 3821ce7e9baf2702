// Stand-in for the FreeSql ORM: entity descriptions (names, keys, date-split tables), CodeFirst, DbFirst,
// Aop and GlobalFilter.
using System.Collections.Concurrent;
using System.Data.Common;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using LinqToDB.Mapping;

namespace FreeSql
{
    /// <summary>
    /// How an entity is stored: table name, keys, ignored and stamped columns, indexes, date split.
    /// </summary>
    public class TableInfo
    {
        internal TableInfo(Type type)
        {
            Type = type;
            var table = type.GetCustomAttribute<DataAnnotations.TableAttribute>();
            Name = table?.Name ?? type.Name;
            if (table?.AsTable != null)
                AsTableImpl = new AsTableImpl(this, table.AsTable);
            foreach (var p in type.GetProperties())
            {
                var column = p.GetCustomAttribute<DataAnnotations.ColumnAttribute>();
                if (column?.IsPrimary == true) Primary.Add(p.Name);
                if (column?.IsIgnore == true) Ignored.Add(p.Name);
            }
        }

        public Type Type { get; }
        public string Name { get; internal set; }
        /// <summary>
        /// The date split rule, or null for an entity kept in one table.
        /// </summary>
        public AsTableImpl AsTableImpl { get; internal set; }

        internal HashSet<string> Primary { get; } = [];
        internal HashSet<string> Ignored { get; } = [];
        internal string Identity { get; set; }
        internal Dictionary<string, short> Positions { get; } = [];
        internal Dictionary<string, string> ColumnNames { get; } = [];
        internal Dictionary<string, DateTimeKind> ServerTimes { get; } = [];
        internal List<(string Name, string Fields, bool IsUnique)> Indexes { get; } = [];

        internal IEnumerable<PropertyInfo> Columns => Type.GetProperties()
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !Ignored.Contains(p.Name));

        internal string TableFor(object entity) =>
            AsTableImpl == null ? Name : AsTableImpl.GetTableNameByColumnValue(AsTableImpl.Column.GetValue(entity));

        /// <summary>
        /// Sets the server-time columns the filter lets through to the current time.
        /// </summary>
        internal void Stamp(object entity, Func<string, bool> include)
        {
            foreach (var (name, kind) in ServerTimes.Where(x => include(x.Key)))
                Type.GetProperty(name).SetValue(entity, kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now);
        }

        /// <summary>
        /// Gives an empty Guid primary key a new Guid, as an insert does.
        /// </summary>
        internal void NewGuidKeys(object entity)
        {
            foreach (var key in Primary.Select(Type.GetProperty).Where(p => p.PropertyType == typeof(Guid)))
            {
                if ((Guid)key.GetValue(entity) == Guid.Empty)
                    key.SetValue(entity, Guid.NewGuid());
            }
        }

        internal void Map(FluentMappingBuilder builder)
        {
            var indexed = Indexes.SelectMany(i => i.Fields.Split(',').Select(f => f.Trim().Split(' ')[0])).ToHashSet();
            builder.HasAttribute(Type, new LinqToDB.Mapping.TableAttribute(Name));
            var columns = Columns.ToList();
            foreach (var p in Type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
            {
                if (!columns.Contains(p))
                {
                    builder.HasAttribute(p, new NotColumnAttribute());
                    continue;
                }
                var column = new LinqToDB.Mapping.ColumnAttribute
                {
                    IsPrimaryKey = Primary.Contains(p.Name),
                    IsIdentity = Identity == p.Name
                };
                // Keys and indexed text get a bounded length, which every database can index.
                if (p.PropertyType == typeof(string) && (column.IsPrimaryKey || indexed.Contains(p.Name)))
                    column.Length = 255;
                if (Positions.TryGetValue(p.Name, out short position))
                    column.Order = position;
                if (ColumnNames.TryGetValue(p.Name, out string columnName))
                    column.Name = columnName;
                builder.HasAttribute(p, column);
            }
            builder.Build();
        }
    }

    /// <summary>
    /// Date split rule such as "Ts=2025-1-1(180,7 day)": periods of 7 days from 1 January 2025, each in
    /// its own table named by the period's start. The leading count of recent tables changes nothing
    /// here, since reads take every existing split table.
    /// </summary>
    public class AsTableImpl
    {
        private readonly TableInfo table;
        private readonly DateTime start;
        private readonly int months;
        private readonly long ticks;

        internal AsTableImpl(TableInfo table, string rule)
        {
            this.table = table;
            var m = Regex.Match(rule, @"^\s*(\w+)\s*=\s*([^(]+)\(\s*(?:\d+\s*,\s*)?(\d+)\s*(year|month|day|hour)s?\s*\)\s*$",
                RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ArgumentException("Unknown AsTable rule: " + rule);
            Column = table.Type.GetProperty(m.Groups[1].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            start = DateTime.Parse(m.Groups[2].Value.Trim(), CultureInfo.InvariantCulture);
            int n = int.Parse(m.Groups[3].Value);
            switch (m.Groups[4].Value.ToLowerInvariant())
            {
                case "year": months = n * 12; break;
                case "month": months = n; break;
                case "day": ticks = n * TimeSpan.TicksPerDay; break;
                default: ticks = n * TimeSpan.TicksPerHour; break;
            }
        }

        internal PropertyInfo Column { get; }

        private DateTime PeriodStart(long k) => months > 0 ? start.AddMonths((int)k * months) : start.AddTicks(k * ticks);

        /// <summary>
        /// Gets the name of the table holding rows with the given split column value. Every period has
        /// a name, so autoExpand changes nothing here.
        /// </summary>
        public string GetTableNameByColumnValue(object columnValue, bool autoExpand = false)
        {
            var time = Convert.ToDateTime(columnValue, CultureInfo.InvariantCulture);
            long k = months > 0
                ? ((time.Year - start.Year) * 12 + time.Month - start.Month) / months
                : (time - start).Ticks / ticks;
            while (PeriodStart(k) > time) k--;
            while (PeriodStart(k + 1) <= time) k++;
            DateTime period = PeriodStart(k);
            return Regex.Replace(table.Name, @"\{([^}]+)\}", x => period.ToString(x.Groups[1].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Tells whether a table name is one of this rule's split tables.
        /// </summary>
        internal bool IsMatch(string tableName) => Regex.IsMatch(tableName,
            "^" + string.Concat(Regex.Split(table.Name, @"(\{[^}]+\})").Select(p => p.StartsWith('{') ? @"\d+" : Regex.Escape(p))) + "$",
            RegexOptions.IgnoreCase);
    }

    public class EntityConfig<T>
    {
        private readonly TableInfo info;

        internal EntityConfig(TableInfo info) => this.info = info;

        public EntityConfig<T> Name(string value)
        {
            info.Name = value;
            return this;
        }

        public ColumnConfig Property<TMember>(Expression<Func<T, TMember>> column)
        {
            var body = column.Body is UnaryExpression u ? u.Operand : column.Body;
            return new ColumnConfig(info, ((MemberExpression)body).Member.Name);
        }

        /// <summary>
        /// Adds an index made when a table is created; "{tablename}" in its name stands for the table.
        /// </summary>
        public EntityConfig<T> Index(string name, string fields, bool isUnique = false)
        {
            info.Indexes.Add((name, fields, isUnique));
            return this;
        }

        public EntityConfig<T> AsTable(string value)
        {
            info.AsTableImpl = new AsTableImpl(info, value);
            return this;
        }
    }

    public class ColumnConfig
    {
        private readonly TableInfo info;
        private readonly string name;

        internal ColumnConfig(TableInfo info, string name)
        {
            this.info = info;
            this.name = name;
        }

        private ColumnConfig Set(bool value, HashSet<string> set)
        {
            if (value) set.Add(name); else set.Remove(name);
            return this;
        }

        public ColumnConfig IsPrimary(bool value) => Set(value, info.Primary);
        public ColumnConfig IsIgnore(bool value) => Set(value, info.Ignored);

        /// <summary>
        /// Name of the column in the table, when it differs from the property's.
        /// </summary>
        public ColumnConfig Name(string value)
        {
            info.ColumnNames[name] = value;
            return this;
        }

        public ColumnConfig IsIdentity(bool value)
        {
            info.Identity = value ? name : info.Identity == name ? null : info.Identity;
            return this;
        }

        /// <summary>
        /// Place of the column in a created table: from the start when positive, from the end when negative.
        /// </summary>
        public ColumnConfig Position(short value)
        {
            info.Positions[name] = value;
            return this;
        }

        /// <summary>
        /// The column takes the current time of the given kind on every insert and update that writes it.
        /// </summary>
        public ColumnConfig ServerTime(DateTimeKind value)
        {
            info.ServerTimes[name] = value;
            return this;
        }
    }

    public class CodeFirst
    {
        private readonly FreeSqlOrm orm;

        internal CodeFirst(FreeSqlOrm orm) => this.orm = orm;

        /// <summary>
        /// Describes an entity; must run before the entity is first used.
        /// </summary>
        public CodeFirst ConfigEntity<T>(Action<EntityConfig<T>> entity)
        {
            entity(new EntityConfig<T>(orm.Info(typeof(T))));
            return this;
        }

        public void SyncStructure<T>() => SyncStructure(typeof(T));

        /// <summary>
        /// Creates the entity's table, by default the current one of a split entity, when it is
        /// missing. Existing tables are looked up once per name either way.
        /// </summary>
        public void SyncStructure(Type entityType, string tableName = null, bool isForceSync = false)
        {
            var info = orm.Mapped(entityType);
            using var db = orm.Open();
            orm.EnsureTable(db, info, tableName ?? info.AsTableImpl?.GetTableNameByColumnValue(DateTime.Now) ?? info.Name);
        }

        public TableInfo GetTableByEntity(Type type) => orm.Info(type);
    }

    public class DbFirst
    {
        private readonly FreeSqlOrm orm;

        internal DbFirst(FreeSqlOrm orm) => this.orm = orm;

        public bool ExistsTable(string name, bool ignoreCase = false)
        {
            using var db = orm.Open();
            return orm.ListTables(db).Contains(name, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }
    }

    public class CommandAfterEventArgs : EventArgs
    {
        public CommandAfterEventArgs(DbCommand command, long elapsedMilliseconds)
        {
            Command = command;
            ElapsedMilliseconds = elapsedMilliseconds;
        }

        public DbCommand Command { get; }
        public long ElapsedMilliseconds { get; }
    }

    public class Aop
    {
        /// <summary>
        /// Raised after each command has run.
        /// </summary>
        public event EventHandler<CommandAfterEventArgs> CommandAfter;

        internal void OnCommandAfter(object sender, DbCommand command, long elapsedMilliseconds) =>
            CommandAfter?.Invoke(sender, new CommandAfterEventArgs(command, elapsedMilliseconds));
    }

    public class GlobalFilter
    {
        private readonly ConcurrentDictionary<(Type, string), LambdaExpression> filters = new();

        /// <summary>
        /// Adds a named filter; one enabled by default is applied to every select of the entity.
        /// </summary>
        public GlobalFilter Apply<T>(string name, Expression<Func<T, bool>> expression, bool isDefault = true)
        {
            if (isDefault) filters[(typeof(T), name)] = expression;
            else filters.TryRemove((typeof(T), name), out _);
            return this;
        }

        internal IQueryable<T> ApplyTo<T>(IQueryable<T> query, string[] disabled) => filters
            .Where(x => x.Key.Item1 == typeof(T) && !disabled.Contains(x.Key.Item2))
            .Aggregate(query, (q, x) => q.Where((Expression<Func<T, bool>>)x.Value));
    }
}
