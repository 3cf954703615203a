/*
 * A row block that also keeps the table definition its columns came from.
 */
namespace RALROVO.StructuredStorage.Shared
{
    public class SSTableRows : SSRows
    {
        public readonly SSTableDef TableDef;

        public SSTableRows(SSTableDef tableDef, SSColumns columns) : base(columns)
        {
            this.TableDef = tableDef;
        }
    }
}
