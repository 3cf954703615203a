using System;
using System.ComponentModel;

using RALROVO.Core.Persistence.Serialization;


namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Where a property value comes from; Unknown covers states that cannot be classified.
    /// </summary>
    public enum HmiInheritance
    {
        /// <summary>
        /// Numbering starts at 1, so a zero value matches no member.
        /// </summary>
        DefaultValue = 1,
        InheritedValue = 2,
        DirectValue = 3,
        Unknown = 4,

        // issue 32: the names the text editor (262) gives these states: a value from the link (Linked, and
        // Inheritable for a generated value the link keeps up to date), from the defaults (Unlinked, New for a
        // reset), set on the gadget (NotInherited, NonInheritable for a generated value that stays), and no
        // common state of several gadgets (None)
        Linked = InheritedValue,
        Inheritable = InheritedValue,
        Unlinked = DefaultValue,
        New = DefaultValue,
        NotInherited = DirectValue,
        NonInheritable = DirectValue,
        None = Unknown,

        // issue 32: the states the graphic editor (357) gives a generated value: from the link (InheritedOnly, and
        // LocalVarOnly / LocalVarThenReferencedVar, taken from the linked variable), or set on the gadget
        // (NotInheritedOnly)
        InheritedOnly = InheritedValue,
        LocalVarOnly = InheritedValue,
        LocalVarThenReferencedVar = InheritedValue,
        NotInheritedOnly = DirectValue
    }

    /// <summary>
    /// Keeps track of a property value's inheritance information (see also IInheritanceReference)
    /// </summary>
    public interface IHmiInheritanceEntry : INotifyPropertyChanged, INotifyPropertyChanging, IRalrovoSerializable, ICloneable
    {
        /// <summary>
        /// Identifies which property this entry tracks.
        /// </summary>
        string PropertyKey
        {
            get;
        }

        /// <summary>
        /// Settable, and it raises change events through the inherited interfaces.
        /// </summary>
        HmiInheritance State
        {
            get;
            set;
        }
    }
}
