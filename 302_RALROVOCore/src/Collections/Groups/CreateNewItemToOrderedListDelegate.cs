using System;

namespace RALROVO.Core.Collections.Groups
{
    /// <summary>
    /// Delegate called when new item it going to be created.
    /// </summary>
    public delegate Tuple<K, bool> CreateNewItemToOrderedListDelegate<T, K>(T item, string pathSegment, int depth, int order);    
}
