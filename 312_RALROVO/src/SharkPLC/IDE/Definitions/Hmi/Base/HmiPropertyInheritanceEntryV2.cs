/*
 * A compact, shared form of a property-key/inheritance-state pair. Instances are pooled in one
 * static set under a lock, where equality is by key and state. Keys are interned, and the state is
 * written as a fixed integer code under the one-letter attributes "p" and "s". The two
 * ConvertValue overloads map between the enum and those codes when writing and reading. GetCreate
 * and Clone both go through the pool, so equal entries are registered once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    [DebuggerDisplay("HPIE {PropertyKey} - {State}")]
    public class HmiPropertyInheritanceEntryV2 : PropertyChangedNotifierBase, IHmiInheritanceEntry, INotifyPropertyChanged, INotifyPropertyChanging, IRalrovoSerializable, ICloneable, IEquatable<HmiPropertyInheritanceEntryV2>
    {
        /// <summary>
        /// These numbers are written to files, so they must not change; Unknown is written as -1
        /// and read back from -1 or 4.
        /// </summary>
        public const int DefaultValue = 1;
        public const int InheritedValue = 2;
        public const int DirectValue = 3;

        string IRalrovoSerializable.DefaultName => throw new NotImplementedException();

        Guid IRalrovoSerializable.TypeId => throw new NotImplementedException();

        private string m_Key;
        private HmiInheritance m_Value;
        /// <summary>
        /// A process-wide pool shared by every instance and keyed by Equals and GetHashCode,
        /// meaning key plus state. Every access takes a lock on the set itself.
        /// </summary>
        private static readonly HashSet<HmiPropertyInheritanceEntryV2> m_Cache = new HashSet<HmiPropertyInheritanceEntryV2>();

        public HmiPropertyInheritanceEntryV2()
        {
        }

        /// <summary>
        /// Private so that outside code creates entries through GetCreate; the key is interned so
        /// that equal keys can share one string.
        /// </summary>
        private HmiPropertyInheritanceEntryV2(string key, HmiInheritance value)
        {
            m_Key = StringHelper.InternSafe(key);
            m_Value = value;
        }

        public string PropertyKey
        {
            get => m_Key;
            set => DoPropertyChange(ref m_Key, nameof(PropertyKey), value);
        }

        public HmiInheritance State
        {
            get => m_Value;
            set => DoPropertyChange(ref m_Value, nameof(State), value);
        }

        /// <summary>
        /// The state goes out as its numeric code, for example InheritedValue as 2, rather than as
        /// an enum name.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(HmiLanguageDefinitionBase.Namespace, "p", PropertyKey);
            writer.WriteValueAsAttribute(HmiLanguageDefinitionBase.Namespace, "s", ConvertValue(State));
        }

        /// <summary>
        /// A missing "s" attribute reads as code 3, which maps back to DirectValue. The fields are
        /// set directly, so no change notifications fire.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            m_Key = StringHelper.InternSafe(reader.ReadValueAsAttribute(HmiLanguageDefinitionBase.Namespace, "p", ""));

            m_Value = ConvertValue(reader.ReadValueAsAttribute(HmiLanguageDefinitionBase.Namespace, "s", DirectValue));
        }

        /// <summary>
        /// Unknown maps to -1, which the int overload below reads back as Unknown.
        /// </summary>
        public int ConvertValue(HmiInheritance inheritance)
        {
            // Any enum value other than the four listed throws instead of writing an undefined
            // code.
            switch (inheritance)
            {
                case HmiInheritance.DefaultValue:
                    return DefaultValue;
                case HmiInheritance.InheritedValue:
                    return InheritedValue;
                case HmiInheritance.DirectValue:
                    return DirectValue;
                case HmiInheritance.Unknown:
                    return -1;
                default:
                    throw new NotImplementedException(inheritance.ToString());
            }
        }

        /// <summary>
        /// For example, 2 maps to InheritedValue, 4 to Unknown, and 7 throws, so a file holding an
        /// unlisted code fails to load.
        /// </summary>
        public HmiInheritance ConvertValue(int inheritance)
        {
            switch (inheritance)
            {
                case DefaultValue:
                    return HmiInheritance.DefaultValue;
                case InheritedValue:
                    return HmiInheritance.InheritedValue;
                case DirectValue:
                    return HmiInheritance.DirectValue;
                // -1 and 4 are the numbers accepted for Unknown; any other unlisted number throws.
                case -1:
                case 4:
                    return HmiInheritance.Unknown;
                default:
                    throw new NotImplementedException(inheritance.ToString());
            }
        }

        public override bool Equals(object obj) => obj is HmiPropertyInheritanceEntryV2 other && Equals(other);

        /// <summary>
        /// Keys are compared with ordinal string equality. Two entries with the same key but
        /// different states are not equal, so both can sit in the pool.
        /// </summary>
        public bool Equals(HmiPropertyInheritanceEntryV2 other)
        {
            if (other == this) return true;
            if (other == null) return false;

            return other.PropertyKey == PropertyKey
                   && other.State == State;
        }

        /// <summary>
        /// Combines the hash codes of key and state, which keeps it consistent with Equals. A null
        /// key hashes like an empty one, but the two still compare unequal.
        /// </summary>
        public override int GetHashCode() => State.GetHashCode() ^ (PropertyKey ?? string.Empty).GetHashCode();

        /// <summary>
        /// Returns the pooled instance equal to this one. When none is pooled, this object itself
        /// is registered and returned, so the result can be the very same object.
        /// </summary>
        public object Clone()
        {
            lock (m_Cache)
            {
                if (!m_Cache.TryGetValue(this, out var key))
                {
                    key = this;
                    m_Cache.Add(key);
                }

                return key;
            }
        }

        /// <summary>
        /// Builds an interned entry and adds it to the pool when no equal entry is present, then
        /// returns the newly built instance.
        /// </summary>
        internal static HmiPropertyInheritanceEntryV2 GetCreate(string propertyKey, HmiInheritance state)
        {
            var tmppie = new HmiPropertyInheritanceEntryV2(propertyKey, state);

            lock (m_Cache)
            {
                if (!m_Cache.TryGetValue(tmppie, out var key))
                {
                    key = tmppie;
                    m_Cache.Add(key);
                }

                return tmppie;
            }
        }
    }
}
