/*
 * Raises ItemChanged with typed key and value data when a dictionary entry changes.
 */
using System;

namespace RALROVO.Core.Collections
{
    public interface INotifyDictionaryChanged<Tkey, Tvalue>
    {
        event EventHandler<NotifyDictionaryChangedEventArgs<Tkey, Tvalue>> ItemChanged;
    }
}
