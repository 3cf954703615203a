/*
 * Base cache node that carries an identifier of type TID, given when it is constructed.
 */
namespace RALROVO.Service.Shared.Cache
{
    public abstract class CacheNodeWithId<TID> : CacheNode
    {
        public TID Id;

        public CacheNodeWithId(TID id)
        {
            this.Id = id;
        }
    }
}
