/*
 * Describes one version of a versioned object: whether it is still pending, whether it holds data,
 * and the data itself.
 */
namespace RALROVO.Service.Shared.Cache
{
    public struct VersionedObjectVersionInfo<T>
    {
        public bool IsPending;
        public bool HasData;
        public T Data;

        public VersionedObjectVersionInfo(bool isPending, bool hasData, in T data)
        {
            this.IsPending = isPending;
            this.HasData = hasData;
            this.Data = data;
        }
    }
}
