using FreeSql.DataAnnotations;

namespace DocumentStorage.Documents
{
    /// <summary>
    /// What every stored document has: its key, name and creation time.
    /// </summary>
    public abstract class Document
    {
        [Column(IsPrimary = true)]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime CreateTime { get; set; }
    }
}
