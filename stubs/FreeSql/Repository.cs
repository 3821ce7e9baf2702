// Stand-in for the FreeSql ORM: repositories and units of work over IFreeSql.
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using LinqToDB.Data;

namespace FreeSql
{
    /// <summary>
    /// Commands on one entity, run in the unit of work's transaction when it comes from one.
    /// </summary>
    public class Repository<T> where T : class
    {
        private readonly FreeSqlOrm orm;
        private readonly ConditionalWeakTable<T, object[]> snapshots = new();

        internal Repository(FreeSqlOrm orm, UnitOfWork unitOfWork)
        {
            this.orm = orm;
            UnitOfWork = unitOfWork;
        }

        public IFreeSql Orm => orm;
        public UnitOfWork UnitOfWork { get; }
        public SqlSelect<T> Select => new(orm, UnitOfWork);
        public SqlUpdate<T> UpdateDiy => new(orm, UnitOfWork);

        public int Insert(IEnumerable<T> entities) => new SqlInsert<T>(orm, UnitOfWork, entities).ExecuteAffrows();
        public Task<int> InsertAsync(IEnumerable<T> entities) => Task.FromResult(Insert(entities));
        public int Delete(Expression<Func<T, bool>> predicate) => new SqlDelete<T>(orm, UnitOfWork).Where(predicate).ExecuteAffrows();

        /// <summary>
        /// Remembers the entity's column values, so that its next update writes only the columns
        /// changed since.
        /// </summary>
        public void Attach(T entity) => snapshots.AddOrUpdate(entity, Values(entity));

        public Task<int> UpdateAsync(T entity)
        {
            var info = orm.Mapped(typeof(T));
            var update = new SqlUpdate<T>(orm, UnitOfWork).SetSource(entity);
            if (snapshots.TryGetValue(entity, out var before))
            {
                var now = Values(entity);
                var changed = info.Columns.Where((_, i) => !Equals(before[i], now[i])).Select(p => p.Name).ToHashSet();
                update.Include(n => changed.Contains(n) || info.ServerTimes.ContainsKey(n));
            }
            int count = update.ExecuteAffrows();
            Attach(entity);
            return Task.FromResult(count);
        }

        private object[] Values(T entity) => orm.Info(typeof(T)).Columns.Select(p => p.GetValue(entity)).ToArray();
    }

    /// <summary>
    /// One connection whose commands run in a transaction, begun on first use after each commit or
    /// rollback; disposing it rolls back what was not committed.
    /// </summary>
    public class UnitOfWork : IDisposable
    {
        private readonly FreeSqlOrm orm;
        private DataConnection connection;

        internal UnitOfWork(FreeSqlOrm orm) => this.orm = orm;

        internal DataConnection Connection
        {
            get
            {
                connection ??= orm.Open();
                if (connection.Transaction == null)
                    connection.BeginTransaction();
                return connection;
            }
        }

        public Repository<T> GetRepository<T>() where T : class => new(orm, this);

        public void Commit()
        {
            if (connection?.Transaction != null)
                connection.CommitTransaction();
        }

        public void Rollback()
        {
            if (connection?.Transaction != null)
                connection.RollbackTransaction();
        }

        public void Dispose()
        {
            Rollback();
            connection?.Dispose();
            connection = null;
        }
    }
}
