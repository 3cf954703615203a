/*
 * A legacy record pairing one HMI property key with its inheritance state. Both values are stored
 * as attributes named after the properties; a missing key reads back as empty and a missing state
 * as DirectValue. It is kept so that older files still load, and HmiPropertyInheritanceInfo
 * converts it to the V2 form when reading.
 */
using System;
using System.ComponentModel;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    [UndoAttribute]
    [SerializationGuid("3BCA1C39-D273-4E17-A693-12A5C0F8375B")]
    [Obsolete("Use HmiPropertyInheritanceEntryV2 instead")]
    public class HmiPropertyInheritanceEntry : PropertyChangedNotifierBase, IHmiInheritanceEntry, INotifyPropertyChanged, INotifyPropertyChanging, IRalrovoSerializable, ICloneable
    {
        private string m_Key;
        private HmiInheritance m_Value;

        public HmiPropertyInheritanceEntry()
        {
        }

        public HmiPropertyInheritanceEntry(string key, HmiInheritance value)
        {
            m_Key = key;
            m_Value = value;
        }

        public string PropertyKey
        {
            get => m_Key;
            set => DoPropertyChange(ref m_Key, nameof(PropertyKey), value);
        }

        [UndoAttribute]
        public HmiInheritance State
        {
            get => m_Value;
            set => DoPropertyChange(ref m_Value, nameof(State), value);
        }

        public string DefaultName => GetType().Name;

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// The attribute names come from nameof, so renaming PropertyKey or State would change the
        /// file format and stop older files from loading.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(HmiLanguageDefinitionBase.Namespace, nameof(PropertyKey), PropertyKey);
            writer.WriteValueAsAttribute(HmiLanguageDefinitionBase.Namespace, nameof(State), State);
        }

        /// <summary>
        /// Assigns the fields directly rather than through the setters, so loading raises no
        /// property-change notifications.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Key = reader.ReadValueAsAttribute(HmiLanguageDefinitionBase.Namespace, nameof(PropertyKey), "");
            m_Value = reader.ReadValueAsAttribute(HmiLanguageDefinitionBase.Namespace, nameof(State), HmiInheritance.DirectValue);
        }

        /// <summary>
        /// Builds a new separate instance from the current key and state, so a later change to one
        /// object does not affect the other.
        /// </summary>
        public object Clone() => new HmiPropertyInheritanceEntry(PropertyKey, State);
    }
}
