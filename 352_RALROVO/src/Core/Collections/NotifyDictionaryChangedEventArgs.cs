using System;
using RALROVO.Core.Utility;

namespace RALROVO.Core.Collections
{
    public class NotifyDictionaryChangedEventArgs<Tkey, Tvalue> : NotifyDictionaryChangedEventArgs
    {
        public readonly Tkey Key;
        public readonly Option<Tvalue> PreviousValue;
        public readonly Option<Tvalue> NewValue;

        /// <summary>
        /// Each present flag decides whether its value is stored, so a missing value and a default
        /// value stay distinct.
        /// </summary>
        public NotifyDictionaryChangedEventArgs(Tkey path, bool oldpresent, Tvalue oldval, bool newpresent, Tvalue newval)
        {
            this.Key = path;
            this.PreviousValue = oldpresent ? Option.Create(oldval) : Option.Create<Tvalue>();
            this.NewValue = newpresent ? Option.Create(newval) : Option.Create<Tvalue>();
        }

        // The untyped view the abstract class (.NonGeneric.cs) declares; 312's HMI inheritance info raises its changes
        // as such and its configuration clear reads the removed value through it
        public override object _Key => Key;
        public override bool PreviousValuePresent => PreviousValue.HasValue;
        public override object _PreviousValue => PreviousValue.GetValueOrDefault();
        public override bool NewValuePresent => NewValue.HasValue;
        public override object _NewValue => NewValue.GetValueOrDefault();
    }
}
