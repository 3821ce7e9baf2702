using DocumentStorage.Page;
using FreeSql;

namespace DataBaseStorage
{
    /// <summary>
    /// Reads and writes one kind of the project's static data through a repository.
    /// </summary>
    public class BaseStaticDataService<T> where T : class
    {
        protected readonly Repository<T> repo;

        public BaseStaticDataService(StaticDataContext context)
        {
            repo = context.Orm.GetRepository<T>();
        }

        /// <summary>
        /// Gets page pageIndex, counted from 1, of pageSize items among those the predicate lets
        /// through (all when it is null), in stored order.
        /// </summary>
        public async Task<PageResult<T>> LoadPageAsync(int pageIndex, int pageSize, Predicate<T> predicate = null)
        {
            var items = await repo.Select.ToListAsync();
            if (predicate != null)
                items = items.FindAll(predicate);
            return new PageResult<T>
            {
                Total = items.Count,
                PageIndex = pageIndex,
                PageSize = pageSize,
                Items = items.Skip(Math.Max(0, pageIndex - 1) * pageSize).Take(pageSize).ToList()
            };
        }
    }
}
