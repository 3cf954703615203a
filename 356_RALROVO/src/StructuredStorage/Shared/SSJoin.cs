/*
 * Plain data holders for a join: a table joined under an alias, with pairs that each hold a Column
 * string and a Join string.
 */
namespace RALROVO.StructuredStorage.Shared
{
    public class SSJoinPair
    {
        public string Column;
        public string Join;

        public SSJoinPair() { }
    }

    public class SSJoin
    {
        public string Alias;

        public string Table;

        public SSJoinPair[] Joins;

        public SSJoin(string alias, string table, params SSJoinPair[] joins)
        {
            Alias = alias;
            Table = table;
            Joins = joins;
        }
    }
}
