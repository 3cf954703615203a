/*
 * Untyped base for dictionary change arguments: the key, plus previous and new values, each with a
 * flag saying whether it is present.
 */
using System;

namespace RALROVO.Core.Collections
{
    public abstract class NotifyDictionaryChangedEventArgs : EventArgs
    {
        public abstract object _Key { get; }
        public abstract bool PreviousValuePresent { get; }
        public abstract object _PreviousValue { get; }
        public abstract bool NewValuePresent { get; }
        public abstract object _NewValue { get; }
    }
}
