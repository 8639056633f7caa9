/*
 * Holds an entity's schema and table name, as GetTableInfo fills them.
 */
namespace Extensions.EntityFramework
{
    public class TableInfo
    {
        public string TableName { get; set; } = null!;

        public string Schema { get; set; } = null!;
    }
}
