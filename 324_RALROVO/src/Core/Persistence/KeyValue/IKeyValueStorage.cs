/*
 * Stores and fetches serializable values by byte-array domain and key; GetItem returns a success
 * flag along with its out value.
 */
#region

using RALROVO.Core.Persistence.Serialization;

#endregion

namespace RALROVO.Core.Persistence.KeyValue
{
    public interface IKeyValueStorage<T> where T : IRalrovoSerializable
    {
        bool GetItem (byte[] domain, byte[] key, out T value);

        void SetItem (byte[] domain, byte[] key, T value);
    }
}
