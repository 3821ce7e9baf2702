/*
 * Opens the SQLite document database at the given file, by default Storage/DocumentStorage.db
 * under the app's base folder, and creates that folder first; FreeSql syncs table structure, and
 * repositories take the instance from Fsql.
 */
using FreeSql;

namespace DocumentStorage
{
    /// <summary>
    /// The document database, a SQLite file; tables are made when first used.
    /// </summary>
    public class DocumentContext
    {
        public DocumentContext() : this(Path.Combine(AppContext.BaseDirectory, "Storage", "DocumentStorage.db"))
        {
        }

        public DocumentContext(string fileName)
        {
            FileName = fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            Fsql = new FreeSqlBuilder()
                .UseConnectionString(DataType.Sqlite, $"Data Source={fileName}")
                .UseAutoSyncStructure(true)
                .Build();
        }

        public string FileName { get; }
        public IFreeSql Fsql { get; }
    }
}
