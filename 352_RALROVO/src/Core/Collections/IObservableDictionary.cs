using System.Collections.Generic;

namespace RALROVO.Core.Collections
{
    /// <summary>A dictionary that tells of each change of an entry.</summary>
    public interface IObservableDictionary<Tkey, Tvalue> : IDictionary<Tkey, Tvalue>, INotifyDictionaryChanged<Tkey, Tvalue>
    {
    }
}
