/*
 * Abstract base for cached table rows; Copy returns a shallow MemberwiseClone.
 */
namespace RALROVO.Domain2.Store.MariaDB.DbTableCache
{
    internal abstract class DbTableRowBase
    {

        public virtual DbTableRowBase Copy()
        {
            return (DbTableRowBase)MemberwiseClone();
        }
    }
}
