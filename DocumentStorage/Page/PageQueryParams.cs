namespace DocumentStorage.Page
{
    /// <summary>
    /// A page to read; PageIndex counts from 1.
    /// </summary>
    public class PageQueryParams
    {
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 20;
    }

    /// <summary>
    /// One page of items and the count of all of them.
    /// </summary>
    public class PageResult<T>
    {
        public long Total { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public List<T> Items { get; set; } = [];
    }
}
