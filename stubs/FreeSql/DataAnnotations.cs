// Stand-in for the FreeSql ORM: the attributes that name an entity's table and describe its columns.
namespace FreeSql.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        /// <summary>
        /// Table name; a split table names its date part in braces, for example "log_{yyyyMM}".
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Date split rule, for example "Ts=2025-1-1(1 month)": one table per period of the column.
        /// </summary>
        public string AsTable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public bool IsPrimary { get; set; }
        public bool IsIgnore { get; set; }
    }
}
