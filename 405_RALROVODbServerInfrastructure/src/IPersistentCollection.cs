using System.Collections.Generic;

namespace RALROVO.Db.Server.Infrastructure
{
    /// <summary>
    /// A collection that has persistent data.
    /// </summary>
    public interface IPersistentCollection<K, V> : IEnumerable<KeyValuePair<K, V>> {
        /// <summary>
        /// Gets number of items in the collection.
        /// </summary>
        int Count { get; }
        
        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        /// <param name="item"></param>
        void Add(V item);
    }
}
