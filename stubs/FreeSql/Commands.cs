// Stand-in for the FreeSql ORM: select, insert, update, upsert and delete on an entity's tables, run as
// linq2db queries; a date-split entity is written to the table of each row's period and read from
// all its tables.
using System.Linq.Expressions;
using LinqToDB;
using LinqToDB.Linq;

namespace FreeSql
{
    /// <summary>
    /// Each command builder collects conditions and settings, then runs them through FreeSqlOrm, on
    /// the unit of work's connection when it has one and otherwise on a new connection. A
    /// date-split entity is read from all its tables and written to each row's table. Every Async
    /// method here runs the command synchronously and returns a completed task, unlike FreeSql,
    /// whose async methods run the query asynchronously.
    /// </summary>
    public class SqlSelect<T> where T : class
    {
        private readonly FreeSqlOrm orm;
        private readonly UnitOfWork uow;
        private readonly List<Expression<Func<T, bool>>> wheres = [];
        private readonly List<Func<IQueryable<T>, bool, IQueryable<T>>> orders = [];
        private int skip;
        private int? take;
        private string[] disabledFilters = [];

        internal SqlSelect(FreeSqlOrm orm, UnitOfWork uow)
        {
            this.orm = orm;
            this.uow = uow;
        }

        public SqlSelect<T> Where(Expression<Func<T, bool>> exp)
        {
            wheres.Add(exp);
            return this;
        }

        public SqlSelect<T> WhereIf(bool condition, Expression<Func<T, bool>> exp) => condition ? Where(exp) : this;

        /// <summary>
        /// Leaves out the named global filters.
        /// </summary>
        public SqlSelect<T> DisableGlobalFilter(params string[] names)
        {
            disabledFilters = names;
            return this;
        }

        /// <summary>
        /// Adds a sort key after those already given.
        /// </summary>
        public SqlSelect<T> OrderBy<TKey>(Expression<Func<T, TKey>> column) =>
            Order((q, first) => first ? q.OrderBy(column) : ((IOrderedQueryable<T>)q).ThenBy(column));

        public SqlSelect<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> column) =>
            Order((q, first) => first ? q.OrderByDescending(column) : ((IOrderedQueryable<T>)q).ThenByDescending(column));

        private SqlSelect<T> Order(Func<IQueryable<T>, bool, IQueryable<T>> order)
        {
            orders.Add(order);
            return this;
        }

        /// <summary>
        /// Takes page pageNumber, counted from 1, of pageSize rows.
        /// </summary>
        public SqlSelect<T> Page(int pageNumber, int pageSize)
        {
            skip = Math.Max(0, pageNumber - 1) * pageSize;
            take = pageSize;
            return this;
        }

        public SqlSelect<T> Limit(int limit)
        {
            take = limit;
            return this;
        }

        /// <summary>
        /// Counts the matching rows, regardless of page and limit.
        /// </summary>
        public long Count() => Run(q => q.LongCount(), false);
        public Task<long> CountAsync() => Task.FromResult(Count());
        public bool Any() => Run(q => q.Any(), false);
        /// <summary>
        /// Gets the first row, or null when none matches.
        /// </summary>
        public T First() => Run(q => q.FirstOrDefault(), true);
        public List<T> ToList() => Run(q => q.ToList(), true);
        public Task<List<T>> ToListAsync() => Task.FromResult(ToList());

        private TResult Run<TResult>(Func<IQueryable<T>, TResult> read, bool paged)
        {
            // Mapped before the connection opens, so that the connection sees the entity's mapping.
            var info = orm.Mapped(typeof(T));
            return orm.Run(uow, db =>
            {
                var q = orm.GlobalFilter.ApplyTo(orm.TablesToRead(db, info)
                    .Select(name => orm.Filtered(db, name, wheres))
                    .Aggregate((a, b) => a.Concat(b)), disabledFilters);
                if (paged)
                {
                    for (int i = 0; i < orders.Count; i++)
                        q = orders[i](q, i == 0);
                    if (skip > 0) q = q.Skip(skip);
                    if (take.HasValue) q = q.Take(take.Value);
                }
                return read(q);
            });
        }
    }

    public class SqlInsert<T> where T : class
    {
        private readonly FreeSqlOrm orm;
        private readonly UnitOfWork uow;
        private readonly IEnumerable<T> source;

        internal SqlInsert(FreeSqlOrm orm, UnitOfWork uow, IEnumerable<T> source)
        {
            this.orm = orm;
            this.uow = uow;
            this.source = source;
        }

        public int ExecuteAffrows() => orm.WriteEach(uow, source, (db, info, e, table) =>
        {
            info.NewGuidKeys(e);
            info.Stamp(e, _ => true);
            return db.Insert(e, tableName: table);
        });

        public Task<int> ExecuteAffrowsAsync() => Task.FromResult(ExecuteAffrows());
    }

    /// <summary>
    /// Updates the given rows by primary key, or sets columns on the rows matching Where.
    /// </summary>
    public class SqlUpdate<T> where T : class
    {
        private readonly FreeSqlOrm orm;
        private readonly UnitOfWork uow;
        private readonly List<Expression<Func<T, bool>>> wheres = [];
        private readonly List<Func<IUpdatable<T>, IUpdatable<T>>> sets = [];
        private List<T> source;
        private Func<string, bool> include = _ => true;

        internal SqlUpdate(FreeSqlOrm orm, UnitOfWork uow)
        {
            this.orm = orm;
            this.uow = uow;
        }

        public SqlUpdate<T> SetSource(T source) => SetSource([source]);

        public SqlUpdate<T> SetSource(IEnumerable<T> source)
        {
            this.source = source.ToList();
            return this;
        }

        public SqlUpdate<T> Set<TMember>(Expression<Func<T, TMember>> column, TMember value)
        {
            sets.Add(u => u.Set(column, value));
            return this;
        }

        public SqlUpdate<T> Where(Expression<Func<T, bool>> exp)
        {
            wheres.Add(exp);
            return this;
        }

        /// <summary>
        /// Leaves the given columns, one or a new { ... } of several, out of a SetSource update.
        /// </summary>
        public SqlUpdate<T> IgnoreColumns(Expression<Func<T, object>> columns)
        {
            var names = Names(columns);
            return Include(n => !names.Contains(n));
        }

        /// <summary>
        /// Writes only the given columns in a SetSource update.
        /// </summary>
        public SqlUpdate<T> UpdateColumns(Expression<Func<T, object>> columns)
        {
            var names = Names(columns);
            return Include(names.Contains);
        }

        internal SqlUpdate<T> Include(Func<string, bool> columnFilter)
        {
            include = columnFilter;
            return this;
        }

        private static HashSet<string> Names(Expression<Func<T, object>> columns)
        {
            var body = columns.Body is UnaryExpression u ? u.Operand : columns.Body;
            var members = body is NewExpression n ? n.Arguments : (IEnumerable<Expression>)[body];
            return members.Select(m => ((MemberExpression)m).Member.Name).ToHashSet();
        }

        public int ExecuteAffrows()
        {
            if (source != null)
            {
                return orm.WriteEach(uow, source, (db, info, e, table) =>
                {
                    info.Stamp(e, include);
                    return db.Update(e, (_, column) => include(column.MemberName), tableName: table);
                });
            }
            var info = orm.Mapped(typeof(T));
            // With no Where this updates every row of every table read, unlike FreeSql, which runs
            // no update without a condition.
            return orm.Run(uow, db => orm.TablesToRead(db, info)
                .Sum(name => sets.Aggregate(orm.Filtered(db, name, wheres).AsUpdatable(), (u, set) => set(u)).Update()));
        }

        public Task<int> ExecuteAffrowsAsync() => Task.FromResult(ExecuteAffrows());
    }

    /// <summary>
    /// Inserts the given rows, or updates those whose primary key is already stored.
    /// </summary>
    public class SqlInsertOrUpdate<T> where T : class
    {
        private readonly FreeSqlOrm orm;
        private readonly UnitOfWork uow;
        private IEnumerable<T> source = [];

        internal SqlInsertOrUpdate(FreeSqlOrm orm, UnitOfWork uow)
        {
            this.orm = orm;
            this.uow = uow;
        }

        public SqlInsertOrUpdate<T> SetSource(IEnumerable<T> source)
        {
            this.source = source;
            return this;
        }

        public int ExecuteAffrows() => orm.WriteEach(uow, source, (db, info, e, table) =>
        {
            info.Stamp(e, _ => true);
            return db.InsertOrReplace(e, tableName: table);
        });

        public Task<int> ExecuteAffrowsAsync() => Task.FromResult(ExecuteAffrows());
    }

    public class SqlDelete<T> where T : class
    {
        private readonly FreeSqlOrm orm;
        private readonly UnitOfWork uow;
        private readonly List<Expression<Func<T, bool>>> wheres = [];

        internal SqlDelete(FreeSqlOrm orm, UnitOfWork uow)
        {
            this.orm = orm;
            this.uow = uow;
        }

        public SqlDelete<T> Where(Expression<Func<T, bool>> exp)
        {
            wheres.Add(exp);
            return this;
        }

        public int ExecuteAffrows()
        {
            var info = orm.Mapped(typeof(T));
            // With no Where this deletes every row of every table read, unlike FreeSql, which runs
            // no delete without a condition and returns 0.
            return orm.Run(uow, db => orm.TablesToRead(db, info).Sum(name => orm.Filtered(db, name, wheres).Delete()));
        }

        public Task<int> ExecuteAffrowsAsync() => Task.FromResult(ExecuteAffrows());
    }
}
