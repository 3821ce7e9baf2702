using DocumentStorage.Documents;
using DocumentStorage.Page;

namespace DocumentStorage.Repository
{
    /// <summary>
    /// Reads and writes one kind of document by its key. Insert gives a document without a key a
    /// new one and stamps its creation time; Update leaves the creation time as stored.
    /// </summary>
    public class GenericDocumentRepository<T> where T : Document
    {
        protected readonly IFreeSql _fsql;

        public GenericDocumentRepository(DocumentContext context)
        {
            _fsql = context.Fsql;
        }

        public T GetById(Guid id) => _fsql.Select<T>().Where(x => x.Id == id).First();

        public List<T> GetAll() => _fsql.Select<T>().ToList();

        public void Insert(T document)
        {
            if (document.Id == Guid.Empty)
                document.Id = Guid.NewGuid();
            document.CreateTime = DateTime.Now;
            _fsql.Insert(document).ExecuteAffrows();
        }

        public bool Update(T document) =>
            _fsql.Update<T>().SetSource(document).IgnoreColumns(x => x.CreateTime).ExecuteAffrows() > 0;

        public bool Delete(Guid id) => _fsql.Delete<T>().Where(x => x.Id == id).ExecuteAffrows() > 0;

        public bool ExistsByName(string name) => _fsql.Select<T>().Where(x => x.Name == name).Any();

        /// <summary>
        /// Gets a page of documents, newest first.
        /// </summary>
        public PageResult<T> GetPaged(PageQueryParams query)
        {
            var select = _fsql.Select<T>();
            return new PageResult<T>
            {
                Total = select.Count(),
                PageIndex = query.PageIndex,
                PageSize = query.PageSize,
                Items = select.OrderByDescending(x => x.CreateTime).Page(query.PageIndex, query.PageSize).ToList()
            };
        }
    }
}
