/*
 * Plain holders describing a join: a table taken under an alias and the column pairs that link it,
 * stored as given.
 */
namespace RALROVO.StructuredStorage.Shared
{
    public class SSJoinPair
    {
        public string Column;
        public string Join;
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
