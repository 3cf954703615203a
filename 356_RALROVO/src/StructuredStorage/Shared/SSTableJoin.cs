/*
 * Immutable record of four strings, set once in the constructor: an alias and name for a joined
 * table, a column of that table, and a second column. Nothing here checks them.
 */
namespace RALROVO.StructuredStorage.Shared
{
    public class SSTableJoin
    {
        public readonly string JoinedTableAlias;
        public readonly string JoinedTableName;
        public readonly string JoinedColumn;
        public readonly string Column;

        public SSTableJoin(string joinedTableAlias, string joinedTableName, string joinedColumn, string column)
        {
            this.JoinedTableAlias = joinedTableAlias;
            this.JoinedTableName = joinedTableName;
            this.JoinedColumn = joinedColumn;
            this.Column = column;
        }
    }
}
