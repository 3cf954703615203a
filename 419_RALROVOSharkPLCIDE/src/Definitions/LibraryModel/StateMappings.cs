using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Drivers.SscpClient;
using RALROVO.SharkPLC.Compiler.STLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Base class for <see cref="StateMappings"/> type that holds "enumerated value" to "string" mapping
    /// </summary>
    /// <typeparam name="TMapping"></typeparam>
    public abstract class StateMappingsBase<TMapping> : IRalrovoSerializable, ICollection<TMapping>, IEnumerable, ICloneable, IEquatable<StateMappingsBase<TMapping>> where TMapping : StateMapping
    {
        /// <summary>
        /// Collection of Mappings
        /// </summary>
        protected TMapping[] m_Mappings;

        /// <summary>
        /// Simple constructor
        /// </summary>
        /// <param name="mappings"></param>
        protected StateMappingsBase(IEnumerable<TMapping> mappings)
        {
            m_Mappings = mappings.ToArray();
        }
        /// <summary>
        /// Simple constructor
        /// </summary>
        protected StateMappingsBase()
        {

        }

        /// <summary>
        /// Sets <see cref="IRalrovoSerializable.DefaultName"/> value.
        /// </summary>
        string IRalrovoSerializable.DefaultName => GetType().Name;

        /// <summary>
        /// Sets <see cref="IRalrovoSerializable.TypeId"/> value.
        /// </summary>
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// Reader
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadFrom(IReader reader)
        {
            // A missing list leaves the current mappings untouched instead of clearing them.
            IList<TMapping> mappings = reader.ReadListOfObjects<TMapping>("http://dev.vendor.example/shark-ide-2", "m", "s");
            if (mappings != null)
            {
                // OfType drops null entries read from the list.
                m_Mappings = mappings.OfType<TMapping>().ToArray();
            }
        }
        /// <summary>
        /// Writer - publisher
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteTo(IWriter writer)
        {
            // An empty or null collection writes nothing, so it reads back with m_Mappings left as
            // it was, not as an empty array.
            if (m_Mappings != null && m_Mappings.Length > 0)
            {
                writer.WriteListOfObjects<TMapping>("http://dev.vendor.example/shark-ide-2", "m", "s", m_Mappings);
            }
        }

        #region IList Implementation
        /// <summary>
        /// Returns index of mapping, -1 if mapping not found
        /// </summary>
        /// <param name="mapping">Mapping for searhing</param>
        /// <returns></returns>
        public virtual int IndexOf(TMapping mapping)
        {
            // A collection built with the parameterless constructor and never read has a null
            // array; every member treats that as empty.
            if (m_Mappings == null) return -1;

            // Array.IndexOf uses Equals, so a mapping with the same text and value is found even
            // if it is a different instance.
            return Array.IndexOf(m_Mappings, mapping);
        }
        /// <summary>
        /// Returns the longest string from mapping list
        /// </summary>
        /// <returns></returns>
        public virtual string GetLongestText()
        {
            // Stays null when there are no mappings; the first mapping is taken even if its text
            // is empty, so a null Text there would throw.
            string longest = null;
            if (m_Mappings != null)
            {
                for (int i = 0; i < m_Mappings.Length; i++)
                {
                    // Strict greater-than keeps the earliest of several texts of equal length.
                    if (longest == null || m_Mappings[i].Text.Length > longest.Length)
                    {
                        longest = m_Mappings[i].Text;
                    }
                }
            }
            return longest;
        }

        /// <summary>
        /// Returns string representation of this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (m_Mappings == null || m_Mappings.Length == 0) return string.Empty;

            // At most three items are listed; for five mappings the result lists three and then
            // "...".
            const int maxShown = 3;
            var values = m_Mappings.Take(maxShown).Select(i => i.ToString());
            // values is lazy, so Count re-runs the Take/Select; it is below Length only when some
            // items were cut off.
            if (values.Count() < m_Mappings.Length)
            {
                values = values.Concat(new[] { "..." });
            }
            return SH.Format(GT._("Collection ({0} items, {1})"), m_Mappings.Length, string.Join(", ", values));
        }

        /// <summary>
        /// See <see cref="IndexOf"/>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(TMapping item)
        {
            return IndexOf(item) != -1;
        }
        /// <summary>
        /// Copy method
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(TMapping[] array, int arrayIndex)
        {
            if (m_Mappings != null)
            {
                m_Mappings.CopyTo(array, arrayIndex);
            }
        }
        /// <summary>
        /// Generate enumerator - for this class it is read only
        /// </summary>
        /// <returns></returns>
        public IEnumerator<TMapping> GetEnumerator()
        {
            if (m_Mappings != null)
            {
                for (int i = 0; i < m_Mappings.Length; i++)
                {
                    yield return m_Mappings[i];
                }
            }
        }
        /// <summary>
        /// Non-generic version of GetEnumerator
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        
        /// <summary>
        /// The collection reports IsReadOnly, so changes go through a new instance built from a
        /// sequence.
        /// </summary>
        public void Add(TMapping item) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public bool Remove(TMapping item) { throw new NotSupportedException(); }
        #endregion

        /// <summary>
        /// Property for iteration count
        /// </summary>
        public int Count
        {
            get { return (m_Mappings != null) ? m_Mappings.Length : 0; }
        }
        /// <summary>
        /// ReadOnly
        /// </summary>
        public bool IsReadOnly
        {
            get { return true; }
        }

        #region Clone and Equals
        /// <summary>
        /// Abstract Clone method
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();

        /// <summary>
        /// Custom implementation
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public virtual bool Equals(StateMappingsBase<TMapping> other)
        {
            // Two instances of the same subtype with equal items in the same order are equal;
            // order counts, so {0,1} and {1,0} differ.
            if (other == this) return true;
            if (other == null) return false;
            // Different subtypes never compare equal, even with equal items.
            if (other.GetType() != this.GetType()) return false;
            if (other.Count != this.Count) return false;
            using (IEnumerator<TMapping> it1 = this.GetEnumerator())
            using (IEnumerator<TMapping> it2 = other.GetEnumerator())
            {
                // Both iterators advance together; since Count already matched they end on the
                // same step.
                for (bool current = true; current; )
                {
                    current = it1.MoveNext();
                    bool next = it2.MoveNext();
                    if (current != next) return false;
                    if (current && !object.Equals(it1.Current, it2.Current)) return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Custom implementation
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            StateMappingsBase<TMapping> other = obj as StateMappingsBase<TMapping>;
            return other != null && Equals(other);
        }
        /// <summary>
        /// Custom implementation
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // XOR ignores order, so collections that differ only in order share a hash; that is
            // allowed, as Equals still tells them apart.
            int hash = 0;
            if (m_Mappings != null)
            {
                hash ^= m_Mappings.Length.GetHashCode();
            }
            foreach (TMapping item in this)
            {
                // A null item would throw here; ReadFrom filters nulls, but the constructors do
                // not.
                hash ^= item.GetHashCode();
            }
            return hash;
        }
        #endregion
    }

    /// <summary>
    /// Basic mapping structure
    /// </summary>
    [SerializationGuid("2BB7EAEF-BBC7-4839-AE74-3C3C3FA57E47")]
    public class StateMapping : IRalrovoSerializable, IEquatable<StateMapping>, ICloneable
    {
        /// <summary>
        /// New instance
        /// </summary>
        public StateMapping()
        {

        }
        /// <summary>
        /// New instance
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        /// <param name="isUserEdited"></param>
        public StateMapping(string text, decimal value, bool isUserEdited = true)
        {
            // Mappings made in code count as user edited unless isUserEdited is false.
            m_Text = text;
            m_Value = value;
            m_IsUserUsed = isUserEdited;
        }

        /// <summary>
        /// Sets <see cref="IRalrovoSerializable.DefaultName"/> value.
        /// </summary>
        string IRalrovoSerializable.DefaultName => GetType().Name;

        /// <summary>
        /// Sets <see cref="IRalrovoSerializable.TypeId"/> value.
        /// </summary>
        Guid IRalrovoSerializable.TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// Enumerated value as String property
        /// </summary>
        public string Text
        {
            get
            {
                return m_Text;
            }

            // Any assignment marks the mapping as user edited, even when the text is unchanged.
            set
            {
                m_Text = value;
                if (!m_IsUserUsed)
                {
                    m_IsUserUsed = true;
                }
            }
        }
        /// <summary>
        /// Enumerated value as decimal property
        /// </summary>
        public decimal Value
        {
            get
            {
                return m_Value;
            }

            // Setting the value also marks the mapping as user edited.
            set
            {
                m_Value = value;
                if (!m_IsUserUsed)
                {
                    m_IsUserUsed = true;
                }
            }
        }

        /// <summary>
        /// true - was edited (changed text or value) by the user
        /// false - was added automatically (e.g. created from an enumerated type)
        /// </summary>
        public bool UserEdited
        {
            get
            {
                return m_IsUserUsed;
            }
        }

        /// <summary>
        /// Reader
        /// </summary>
        /// <param name="reader"></param>
        public virtual void ReadFrom(IReader reader)
        {
            m_Value = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "value", decimal.Zero);
            m_Text = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "text", string.Empty);
            // A missing attribute reads as edited, which matches WriteTo writing it only when
            // false.
            m_IsUserUsed = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "edited", true);
        }
        /// <summary>
        /// Writer - publisher
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "value", Value);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "text", Text);
            // Only the non-default false is written, keeping files short for user-edited mappings.
            if (!UserEdited)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "edited", UserEdited);
            }
        }

        #region Equals

        /// <summary>
        /// Custom Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public virtual bool Equals(StateMapping other)
        {
            // UserEdited is left out, so a generated mapping equals an edited one with the same
            // text and value.
            if (object.ReferenceEquals(this, other)) return true;
            if (object.ReferenceEquals(other, null)) return false;
            if (other.GetType() != this.GetType()) return false;
            if (!string.Equals(other.m_Text, this.m_Text)) return false;
            if (!other.m_Value.Equals(this.m_Value)) return false;
            return true;
        }
        /// <summary>
        /// Custom Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return (obj != null && obj is StateMapping) && this.Equals((StateMapping)obj);
        }

        #endregion

        /// <summary>
        /// Custom implementation
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Null text hashes as empty, while Equals keeps null and empty apart; equal mappings
            // still get equal hashes.
            return this.Value.GetHashCode() ^ (this.Text ?? string.Empty).GetHashCode();
        }
        /// <summary>
        /// To string..
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("[{0}]=\"{1}\"", this.Value, this.Text);
        }

        /// <summary>
        /// Clone the object
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // A shallow copy is enough, as all fields are a string and value types.
            return this.MemberwiseClone();
        }

        protected string m_Text;
        protected decimal m_Value;
        protected bool m_IsUserUsed;
    }

    /// <summary>
    /// Concrete mapping 'enumerated value' to 'string'
    /// </summary>
    [SerializationGuid("620CB34B-C724-439E-A415-7967A9CE95B0")]
    public class StateMappings : StateMappingsBase<StateMapping>
    {
        /// <summary>
        /// Simple constructor default
        /// </summary>
        public StateMappings()
            : base() { }
        /// <summary>
        /// Simple constructor with Params StateMappings
        /// </summary>
        /// <param name="mappings">Params</param>
        public StateMappings(params StateMapping[] mappings)
            : base(mappings) { }
        /// <summary>
        /// Simple constructor IEnumerable StateMapping
        /// </summary>
        /// <param name="mappings">IEnumerable StateMapping</param>
        public StateMappings(IEnumerable<StateMapping> mappings)
            : base(mappings) { }

        /// <summary>
        /// Default static mapping 0=="OFF", 1=="ON"
        /// </summary>
        public static readonly StateMappings Default = new StateMappings(new StateMapping("OFF", 0), new StateMapping("ON", 1));

        /// <summary>
        /// Clones the object
        /// </summary>
        /// <returns>New cloned object</returns>
        public override object Clone()
        {
            // Each mapping is cloned, so editing the clone never changes this instance.
            return new StateMappings(this.Select(m => (StateMapping)m.Clone()).ToArray());
        }

        /// <summary>
        /// Creates a state mapping based on enumerated type
        /// </summary>
        /// <param name="enumerated">Input type</param>
        /// <returns>Newly created mappings</returns>
        public static StateMappings CreateFromEnumeratedType(EnumeratedType enumerated)
        {
            if (enumerated == null) return null;
            StateMapping[] ret = new StateMapping[enumerated.Values.Length];

            // Values are numbered by position: the first enumerator gets 0, the third gets 2, and
            // all are marked as not user edited.
            for (int i = 0; i < ret.Length; i++) ret[i] = new StateMapping(enumerated.Values[i].Value, i,false);

            return new StateMappings(ret);
        }
        
    }

    /// <summary>
    /// Kind describing the problem in StateMappings.
    /// </summary>
    public enum StateMappingsErrorKind
    {
        /// <summary>
        /// Two items have the same value.
        /// </summary>
        DuplicateValue,

        /// <summary>
        /// Value is out of range of the input variable type.
        /// </summary>
        OutOfRangeValue,

        /// <summary>
        /// Input variable type is not decimal (for bit strings and bit string arrays).
        /// </summary>
        DecimalValue,

        /// <summary>
        /// Some other problem.
        /// </summary>
        Other,
    }

    /// <summary>
    /// Describes a problem in StateMappings collection.
    /// Is returned by <see cref="StateMappingsValidatorBase{TMapping, TMappings}.Validate"/>.
    /// </summary>
    public class StateMappingsErrorInfo
    {
        /// <summary>
        /// <paramref name="texts"/> may be null.
        /// </summary>
        /// <param name="kind"></param>
        /// <param name="value"></param>
        /// <param name="count"></param>
        /// <param name="texts"></param>
        /// <param name="type"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        protected StateMappingsErrorInfo(StateMappingsErrorKind kind, decimal value, int? count, IEnumerable<string> texts, Compiler.STLib.Type type, double? minValue, double? maxValue)
        {
            // Only the fields that fit the kind are set; the rest stay null, and Value stays 0
            // except for duplicate and out-of-range errors.
            Kind = kind;
            Value = value;
            DuplicityCount = count;
            DuplicitiesTexts = texts;
            Type = type;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// Creates instance of <see cref="StateMappingsErrorInfo"/> describing a duplicate value error.
        /// </summary>
        /// <param name="value">Duplicate value.</param>
        /// <param name="count">Total number of items of the kind <paramref name="value"/>.</param>
        /// <param name="texts">Texts of all items of the kind <paramref name="value"/>.</param>
        /// <returns></returns>
        public static StateMappingsErrorInfo CreateDuplicateValueError(decimal value, int count, IEnumerable<string> texts)
        {
            return new StateMappingsErrorInfo(StateMappingsErrorKind.DuplicateValue, value, count, texts, null, null, null);
        }

        /// <summary>
        /// Creates instance of <see cref="StateMappingsErrorInfo"/> describing an out of range value error.
        /// </summary>
        /// <param name="value">Out of range value.</param>
        /// <param name="text">Text of the item containing <paramref name="value"/>.</param>
        /// <param name="type">Variable type.</param>
        /// <param name="minValue">Min of the range.</param>
        /// <param name="maxValue">Max of the range.</param>
        /// <returns></returns>
        public static StateMappingsErrorInfo CreateOutOfRangeValueError(decimal value, string text, Compiler.STLib.Type type, double minValue, double maxValue)
        {
            return new StateMappingsErrorInfo(StateMappingsErrorKind.OutOfRangeValue, value, null, new[] { text }, type, minValue, maxValue);
        }

        /// <summary>
        /// Creates instance of <see cref="StateMappingsErrorInfo"/> describing a some other error.
        /// </summary>
        /// <param name="text">Text of the item with the problem.</param>
        /// <returns></returns>
        public static StateMappingsErrorInfo CreateOtherError(string text)
        {
            return new StateMappingsErrorInfo(StateMappingsErrorKind.Other, 0, null, new[] { text }, null, null, null);
        }

        /// <summary>
        /// Creates instance of <see cref="StateMappingsErrorInfo"/> describing a value that is not decimal error (for bit strings and bit string arrays).
        /// </summary>
        /// <param name="texts">Texts of all items with non decimal values.</param>
        /// <returns></returns>
        public static StateMappingsErrorInfo CreateNonDecimalValueError(IEnumerable<string> texts)
        {
            return new StateMappingsErrorInfo(StateMappingsErrorKind.DecimalValue, 0, null, texts, null, null, null);
        }

        /// <summary>
        /// Kind describing the problem in StateMappings.
        /// </summary>
        public readonly StateMappingsErrorKind Kind;

        // DuplicateValue
        /// <summary>
        /// Duplicate numeric value detected.
        /// Valid for <see cref="StateMappingsErrorKind.DuplicateValue"/>.
        /// </summary>
        public readonly decimal Value;

        /// <summary>
        /// Total number of items using the duplicate value.
        /// Valid for <see cref="StateMappingsErrorKind.DuplicateValue"/>.
        /// </summary>
        public readonly int? DuplicityCount;

        /// <summary>
        /// List of texts that all use the duplicate value.
        /// Valid for <see cref="StateMappingsErrorKind.DuplicateValue"/>.
        /// </summary>
        public readonly IEnumerable<string> DuplicitiesTexts;

        // OutOfRangeValue
        /// <summary>
        /// Input variable type. Not known when
        /// <see cref="Kind"/> is <see cref="StateMappingsErrorKind.Other"/>.
        /// Valid for <see cref="StateMappingsErrorKind.OutOfRangeValue"/>.
        /// </summary>
        public readonly Compiler.STLib.Type Type;

        /// <summary>
        /// Min value allowed by the variable.
        /// Valid for <see cref="StateMappingsErrorKind.OutOfRangeValue"/>.
        /// </summary>
        public readonly double? MinValue;

        /// <summary>
        /// Max value allowed by the variable.
        /// Valid for <see cref="StateMappingsErrorKind.OutOfRangeValue"/>.
        /// </summary>
        public readonly double? MaxValue;
    }

    /// <summary>
    /// Base class for <see cref="StateMappingsValidator"/>, sharing common validation tasks.
    /// </summary>
    /// <typeparam name="TMapping"></typeparam>
    /// <typeparam name="TMappings"></typeparam>
    public class StateMappingsValidatorBase<TMapping, TMappings>
        where TMapping : StateMapping
        where TMappings : StateMappingsBase<TMapping>
    {
        /// <summary>
        /// Protected constructor, instantiation through derived classes only.
        /// </summary>
        protected StateMappingsValidatorBase() { }

        /// <summary>
        /// Validates whether <paramref name="stateMappings"/> is a valid list of state mappings,
        /// depending on <paramref name="valueTypes"/>.
        /// </summary>
        /// <param name="stateMappings"></param>
        /// <param name="valueTypes"></param>
        /// <returns>null if input is OK; <see cref="StateMappingsErrorInfo"/> containing a description of the problem.</returns>
        public virtual StateMappingsErrorInfo Validate(TMappings stateMappings, IEnumerable<Compiler.STLib.Type> valueTypes)
        {
            StateMappingsErrorInfo err;

            // Duplicates are checked first, so a collection with both a duplicate and an
            // out-of-range value reports only the duplicate.
            err = FindDuplicateValue(stateMappings);
            if (err != null) return err;

            // Every value type is checked in turn and the first problem found is returned; a null
            // valueTypes would throw here.
            err = (from vt in valueTypes
                   let e = FindOutOfRangeValue(stateMappings, vt)
                   where e != null
                   select e)
                   .FirstOrDefault();
            if (err != null) return err;

            return null;
        }

        /// <summary>
        /// Returns null if no duplicate value was found.
        /// </summary>
        /// <param name="stateMappings"></param>
        /// <returns></returns>
        public virtual StateMappingsErrorInfo FindDuplicateValue(TMappings stateMappings)
        {
            // With fewer than two mappings no value can repeat.
            if (stateMappings == null || stateMappings.Count <= 1) return null;

            // Only the first duplicated value is reported; for values 1, 1, 2, 2 the error names 1
            // with a count of 2 and both texts.
            return (from g in stateMappings.GroupBy(sm => sm.Value)
                    where g.Count() > 1
                    select StateMappingsErrorInfo.CreateDuplicateValueError(g.Key, g.Count(), g.Select(sm => sm.Text))
                    ).FirstOrDefault();
        }

        /// <summary>
        /// Returns null if no out of range value was found
        /// or when <paramref name="stateMappings"/> or <paramref name="valueType"/> is null.
        /// </summary>
        /// <param name="stateMappings"></param>
        /// <param name="valueType"></param>
        /// <returns></returns>
        public virtual StateMappingsErrorInfo FindOutOfRangeValue(TMappings stateMappings, Compiler.STLib.Type valueType)
        {
            Tuple<double, double> range;

            if (stateMappings == null || !stateMappings.Any()) return null;
            if (valueType == null) return null;

            // The range below comes from the elementary type behind valueType.
            Compiler.STLib.Type elementaryType = valueType.TryToGetElementaryType(true) ?? valueType;
            try
            {
                // Types with no number range throw ArgumentException and are treated as having no
                // range error.
                range = elementaryType.GetTypeNumberRange();
            }
            catch (ArgumentException)
            {
                return null;
            }

            // Compared as double, so very large decimals may lose precision near the range limits.
            return (from m in stateMappings
                    where (double)m.Value < range.Item1 || (double)m.Value > range.Item2
                    select StateMappingsErrorInfo.CreateOutOfRangeValueError(m.Value, m.Text, valueType, range.Item1, range.Item2))
                    .FirstOrDefault();
        }

        /// <summary>
        /// Whether decimal value <paramref name="value"/> fits into the range of the underlaying integer
        /// of <paramref name="type"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual bool IsWithinIntegerTypeRange(decimal value, Compiler.STLib.Type type)
        {
            // The range here comes from the elementary type, and no exception is caught; a type
            // without a range makes this throw.
            Tuple<double, double> range = type.TryToGetElementaryType(true).GetTypeNumberRange();
            return (double)value >= range.Item1 && (double)value <= range.Item2;
        }
    }

    /// <summary>
    /// Validates whether <see cref="StateMappings"/> are valid state mappings for a given input variable type.
    /// </summary>
    public class StateMappingsValidator : StateMappingsValidatorBase<StateMapping, StateMappings>
    {
        /// <summary>
        /// Lazy creates the one instance on first use in a thread-safe way.
        /// </summary>
        private static readonly Lazy<StateMappingsValidator> m_Current = new Lazy<StateMappingsValidator>(() => 
            new StateMappingsValidator());

        /// <summary>
        /// Returns the singleton instance.
        /// </summary>
        public static StateMappingsValidator Current
        {
            get
            {
                return m_Current.Value;
            }
        }
    }
}
