using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Persistence.KeyValue
{
    /// <summary>
    /// Úložiště klíč-hodnota
    /// </summary>
    /// <typeparam name="T">Typ hodnoty</typeparam>
    public interface IKeyValueStorage<T> where T : IRalrovoSerializable
    {
        /// <summary>
        /// Získá položku
        /// </summary>
        bool GetItem(byte[] domain, byte[] key, out T value);
        /// <summary>
        /// Uloží položku
        /// </summary>
        void SetItem(byte[] domain, byte[] key, T value);
    }
}
