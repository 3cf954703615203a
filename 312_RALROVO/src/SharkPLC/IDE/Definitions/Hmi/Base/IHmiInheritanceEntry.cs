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
        Unknown = 4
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
