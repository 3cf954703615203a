/*
 * Callback given the current data and the collection change that occurred.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace RALROVO.ApplicationModel.Lookup
{
    public delegate void LookupAction<T>(IEnumerable<T> data, NotifyCollectionChangedEventArgs args);
}
