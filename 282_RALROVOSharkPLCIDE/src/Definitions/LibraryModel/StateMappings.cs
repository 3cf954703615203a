using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;


namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Represents collection of mapping between integer values and string for <see cref="IStateMapping"/> type <typeparamref name="TStateMapping"/>.
    /// </summary>
    /// <typeparam name="TStateMapping">Type of <see cref="IStateMapping"/> which can be inside collection</typeparam>
    [SerializationGuid("5E00CBCE-CF7A-4086-B9B9-B275E61D16CD")]
    public class StateMappings<TStateMapping> : IRalrovoSerializable, ICollection<TStateMapping>, IEnumerable<TStateMapping>, ICloneable, IEquatable<StateMappings<TStateMapping>> where TStateMapping : class, IStateMapping
    {
        /// <summary>
        /// Xml namespace used for serialization.
        /// </summary>
        private const string Namespace = "http://dev.example/shark-ide-2";

        /// <summary>
        /// Type of the mapping in collection.
        /// </summary>
        private StateMappingType m_MappingType;

        /// <summary>
        /// Array containing mappings.
        /// </summary>
        protected TStateMapping[] m_Mappings;


        #region ------------ PROPERTIES ------------

        /// <summary>
        /// Type of the mapping in collection
        /// </summary>
        public StateMappingType MappingType
        {
            // Changing this does not update the MappingType of the mappings already held; only
            // ReadFrom copies it onto each element.
            get { return m_MappingType; }
            set { m_MappingType = value; }
        }

        /// <summary>
        /// Array containing mappings
        /// </summary>
        public TStateMapping[] Mappings
        {
            get { return m_Mappings; }
        }

        #endregion


        #region ------------ CONSTRUCTORS ------------

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappings{TStateMapping}"/> class.
        /// </summary>
        public StateMappings()
        {
            // Starts as an empty Value collection, so Mappings is never null after construction.
            InitializeStateMappings(StateMappingType.Value, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappings{TStateMapping}"/> class that contains for each type of mapping (Value, or Mask) in <paramref name="stateMappings"/>.
        /// </summary>
        /// <param name="mappingType">Type of <see cref="TStateMapping"/> mapping</param>
        /// <param name="stateMappings">Enumeration of <see cref="TStateMapping"/>, which can map text to values.</param>
        public StateMappings(StateMappingType mappingType, params TStateMapping[] stateMappings) : this(mappingType, (IEnumerable<TStateMapping>)stateMappings)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappings{TStateMapping}"/> class that contains for each type of mapping (Value, or Mask) in <paramref name="mappings"/>.
        /// </summary>
        /// <param name="mappingType">Type of <see cref="TStateMapping"/> mapping</param>
        /// <param name="mappings">Enumeration of <see cref="TStateMapping"/>, which can map text to values.</param>
        protected StateMappings(StateMappingType mappingType, IEnumerable<TStateMapping> mappings)
        {
            InitializeStateMappings(mappingType, mappings);
        }

        #endregion


        #region ------------ METHODS ------------

        /// <summary>
        /// Initialize the instance to contain for each type of mapping (Value, or Mask) in <paramref name="mappings"/>.
        /// </summary>
        /// <param name="mappingType">Type of <see cref="TStateMapping"/> mapping</param>
        /// <param name="mappings">Enumeration of <see cref="TStateMapping"/>, which can map text to values.</param>
        public virtual void InitializeStateMappings(StateMappingType mappingType, IEnumerable<TStateMapping> mappings)
        {
            MappingType = mappingType;

            if (mappings != null)
            {
                // Copies the sequence into a new array, so later changes to the source sequence
                // are not seen here. A lazy sequence is enumerated once, at this point.
                m_Mappings = mappings.ToArray();
            }
            else
            {
                // Keeps the invariant that m_Mappings is non-null after initialization. A null
                // argument gives an empty collection, not an error.
                m_Mappings = new TStateMapping[]{};
            }
        }

        /// <summary>
        /// Finds index of the <paramref name="mapping"/> inside the collection.
        /// </summary>
        /// <param name="mapping">Value to be found.</param>
        /// <returns>Index of the found item or -1</returns>
        public virtual int IndexOf(TStateMapping mapping)
        {
            // The null check guards against subclasses or ReadFrom leaving the array unset.
            if (m_Mappings == null) return -1;
            return Array.IndexOf(m_Mappings, mapping);
        }

        /// <summary>
        /// Finds the longest text inside <see cref="Mappings"/>.
        /// </summary>
        /// <returns>The longest text, or <code>null</code> if no mapping is defined.</returns>
        public virtual string GetLongestText()
        {
            string maxText = null;
            if ( m_Mappings != null )
            {
                // Ties keep the earlier mapping, because only a strictly longer text replaces the
                // current one. With texts "ON", "OFF" and "AUX", the result is "OFF".
                for ( int i = 0; i < m_Mappings.Length; ++i )
                {
                    if ( maxText == null || m_Mappings[i].Text.Length > maxText.Length )
                    {
                        maxText = m_Mappings[i].Text;
                    }
                }
            }
            return maxText;
        }

        /// <summary>
        /// Returns the first mapping flagged IsDefaultState, or null when the collection is empty
        /// or no mapping is flagged.
        /// </summary>
        public virtual TStateMapping GetDefaultStateMapping()
        {
            if (m_Mappings == null || m_Mappings.Length == 0)
                return default(TStateMapping);

            return m_Mappings.Where(m => m.IsDefaultState).FirstOrDefault();
        }
        #endregion


        #region ------------ ICollection IMPLEMENTATION ------------

        /// <summary>
        /// Gets a value indicating the number of elements in this collection.
        /// </summary>
        public int Count
        {
            get { return m_Mappings == null ? 0 : m_Mappings.Length; }
        }

        /// <summary>
        /// Gets a value indicating the collection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            // The collection is always read-only. Add, Clear and Remove throw, and the contents
            // change only through InitializeStateMappings or ReadFrom.
            get { return true; }
        }

        /// <summary>
        /// Determines whether the collection contains text mapping to given value represented by <paramref name="item"/>.
        /// </summary>
        /// <param name="item">The item to locate in collection.</param>
        /// <returns><code>true</code> when item is found in the collection, otherwise <code>false</code>.</returns>
        public bool Contains(TStateMapping item)
        {
            return IndexOf(item) != -1;
        }

        /// <summary>
        /// Copies the entire collection to a compatible one-dimensional <see cref="System.Array"/>, starting at the specified index of the target.
        /// </summary>
        /// <param name="array">Target array.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(TStateMapping[] array, int arrayIndex)
        {
            if (m_Mappings != null)
                m_Mappings.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Returns an enumerator that iterates through this collection.
        /// </summary>
        /// <returns><see cref="IEnumerator{TStateMapping}"/></returns>
        public IEnumerator<TStateMapping> GetEnumerator()
        {
            if (m_Mappings != null)
            {
                foreach (var mapping in m_Mappings)
                    yield return mapping;
            }
        }


        /// <summary>
        /// Returns an enumerator that iterates through this collection.
        /// </summary>
        /// <returns><see cref="IEnumerator"/>/></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// [NOT SUPPORTED] Attempts to add new text/enum mapping into the collection.
        /// </summary>
        /// <param name="item">The object to add to the collection.</param>
        public void Add(TStateMapping item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// [NOT SUPPORTED] Attempts to removes all items from the collection.
        /// </summary>
        /// <exception cref="NotSupportedException">Clear operations is not support by this collection</exception>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// [NOT SUPPORTED] Attempts to removes the mapping between textvalue from the collection
        /// </summary>
        /// <param name="item">The object to remove from the collection.</param>
        public bool Remove(TStateMapping item)
        {
            throw new NotSupportedException();
        }

        #endregion


        #region ------------ OBJECT OVERRIDES ------------

        /// <summary>
        /// Gets hashcode that based on content of this collection.
        /// </summary>
        /// <returns>Computed hashcode</returns>
        public override int GetHashCode()
        {
            // Combines the values with XOR, so the result does not depend on order. Equals does
            // depend on order, which still keeps equal objects at equal hashes. Two identical
            // mappings cancel each other out; for example, [A, A] hashes the same as an empty list
            // of the same MappingType with Length 2 mixed in.
            int result = 0;

            result ^= MappingType.GetHashCode();

            if (m_Mappings != null)
                result ^= m_Mappings.Length.GetHashCode();

            foreach (TStateMapping stateMapping in this)
                result ^= stateMapping.GetHashCode();

            return result;
        }

        /// <summary>
        /// Determines whether the contents of two collections is equals or not.
        /// </summary>
        /// <param name="obj">Collection to compare with</param>
        /// <returns><code>true</code> when collections instances are equal, otherwise <code>false</code>.</returns>
        public override bool Equals(object obj)
        {
            return (obj is StateMappings<TStateMapping>) && this.Equals((StateMappings<TStateMapping>)obj);
        }

        /// <summary>
        /// Determines whether the contents of two collections is equals or not.
        /// </summary>
        /// <param name="other">Collection to compare with</param>
        /// <returns><code>true</code> when collections instances are equal, otherwise <code>false</code>.</returns>
        public virtual bool Equals(StateMappings<TStateMapping> other)
        {
            if ( other == null ) return false;
            if ( ReferenceEquals(other, this) ) return true;
            // Requires the exact same runtime type, so a StateMappings never equals a
            // StateMappings<StateMapping> with the same contents.
            if ( other.GetType() != GetType() ) return false;
            if ( other.MappingType != MappingType ) return false;
            // Comparing counts first lets a size difference fail fast. Elements are then compared
            // pairwise, in order, with Object.Equals.
            if ( other.Count != Count ) return false;

            using ( var thisIterator = this.GetEnumerator() )
            {
                using ( var otherIterator = other.GetEnumerator() )
                {
                    bool thisIteratorMove = true;
                    while ( thisIteratorMove )
                    {
                        thisIteratorMove = thisIterator.MoveNext();
                        bool otherIteratorMove = otherIterator.MoveNext();

                        // After the count check this mismatch can only occur if a collection
                        // changes during the comparison.
                        if ( thisIteratorMove != otherIteratorMove )
                            return false;

                        if ( thisIteratorMove && !Object.Equals(thisIterator.Current, otherIterator.Current) )
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public virtual object Clone()
        {
            // Clones every element, so the copy shares no mapping instances. The result is always
            // the base generic type, so subclasses override this method to keep their own type.
            return new StateMappings<TStateMapping>(MappingType, this.Select(m => (TStateMapping)m.Clone()));
        }

        #endregion

        #region IRalrovoSerializable

        /// <summary>
        /// Gets the default name to use when serializing unnamed instances of this
        /// property.
        /// </summary>
        string IRalrovoSerializable.DefaultName
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Gets the type id of this property.
        /// </summary>
        Guid IRalrovoSerializable.TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Reads this property definition from the specified xml reader.
        /// </summary>
        /// <param name="reader">Xml reader to read property definition from.</param>
        public virtual void ReadFrom(IReader reader)
        {
            // A missing attribute falls back to Value, which matches the default constructor.
            this.MappingType = reader.ReadValueAsAttribute(Namespace, "mappingType", StateMappingType.Value);

            IList<TStateMapping> mappings = reader.ReadListOfObjects<TStateMapping>(Namespace, "m", "s");
            if (mappings != null)
            {
                // If no list is present, the current mappings stay as they were.
                this.m_Mappings = mappings.OfType<TStateMapping>().ToArray();

                foreach (var mapping in this.m_Mappings)
                {
                    // The collection's MappingType overrides whatever each element was read with,
                    // so the element and collection types always agree after loading.
                    mapping.MappingType = MappingType;
                }
            }

            // With no mappings there is nothing to mark, so the DefaultState attribute is not
            // read.
            if (m_Mappings == null || !m_Mappings.Any())
                return;

            string defaultState = reader.ReadValueAsAttribute(Namespace, "DefaultState", string.Empty);
            // Text mappings pick the default by exact, case-sensitive text equality. If several
            // mappings share that text, all of them are flagged.
            if(this.MappingType == StateMappingType.TextMapping)
            {
                foreach (var mapping in this.m_Mappings)
                {
                    mapping.IsDefaultState = false;
                    if (mapping.Text == defaultState)
                    {
                        mapping.IsDefaultState = true;
                    }
                }
            }
            else
            {
                // decimal.TryParse uses the current culture. If parsing fails, including the case
                // of a missing attribute, the IsDefaultState flags keep the values loaded with
                // each mapping.
                if (decimal.TryParse(defaultState, out var defaultValue))
                {
                    foreach (var mapping in this.m_Mappings)
                    {
                        mapping.IsDefaultState = false;
                        // Mask collections compare the default against AndMask only; NopMask is
                        // ignored here.
                        if ((this.MappingType == StateMappingType.Value && mapping.Value == defaultValue) ||
                            (this.MappingType == StateMappingType.Mask && (decimal)mapping.AndMask == defaultValue)) 
                        {
                            mapping.IsDefaultState = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write this property definition into the specified xml writer.
        /// </summary>
        /// <param name="writer">Xml writer to write this property definition into.</param>
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<StateMappingType>(Namespace, "mappingType", MappingType);

            // An empty collection writes only the mapping type, which ReadFrom reads back as "no
            // list".
            if (m_Mappings == null || m_Mappings.Length == 0) 
                return;

            TStateMapping defaultMapping = GetDefaultStateMapping();
            if (this.MappingType == StateMappingType.TextMapping && defaultMapping != null)
                writer.WriteValueAsAttribute<string>(Namespace, "DefaultState", defaultMapping.Text);

            writer.WriteListOfObjects(Namespace, "m", "s", m_Mappings);
        }

        /// <summary>
        /// Returns string representation of this property (i.e. collection).
        /// </summary>
        /// <returns>string representation of this</returns>
        public override string ToString()
        {
            if (m_Mappings == null || m_Mappings.Length == 0) 
                return string.Empty;

            // Shows at most three items. With five mappings the text is "Collection (5 items, a,
            // b, c, ...)"; with three there is no ellipsis.
            int take = 3;
            IEnumerable<string> localMappings = m_Mappings.Take(take).Select(i => i.ToString());

            if (localMappings.Count() < m_Mappings.Length)
                localMappings = localMappings.Concat(new[] { "..." });

            return SH.Format(GT._("Collection ({0} items, {1})"), m_Mappings.Length, string.Join(", ", localMappings));
        }


        #endregion
    }

    /// <summary>
    /// Represents collection of mapping between integer enum values and text for <see cref="StateMapping"/>.
    /// </summary>
    [SerializationGuid("620CB34B-C724-439E-A415-7967A9CE95B0")]
    public class StateMappings : StateMappings<StateMapping>
    {
        /// <summary>
        /// This is one shared, mutable instance; the mappings inside it can be changed by anyone
        /// holding it. Callers that need to modify it should Clone it first.
        /// </summary>
        public static readonly StateMappings Default = new StateMappings(StateMappingType.Value, new StateMapping { MappingType = StateMappingType.Value, Value = 0, Text = "OFF" },
                                                                            new StateMapping { MappingType = StateMappingType.Value, Value = 1, Text = "ON" });

        #region ------------ CONSTRUCTORS ------------

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappings"/> class.
        /// </summary>
        public StateMappings()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappings"/> class that contains for each type of mapping (Value, or Mask)in <paramref name="stateMappings"/>.
        /// </summary>
        /// <param name="mappingType">Type of <see cref="StateMapping"/> mapping without sign specification, only "width" must be specified</param>
        /// <param name="stateMappings"><see cref="StateMapping"/> array, which can map text to values.</param>
        public StateMappings(StateMappingType mappingType, params StateMapping[] stateMappings)
            : this(mappingType, (IEnumerable<StateMapping>)stateMappings)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateMappings"/> class that contains for each type of mapping (Value, or Mask) in <paramref name="stateMappings"/>.
        /// </summary>
        /// <param name="mappingType">Type of <see cref="StateMapping"/> mapping without sign specification, only "width" must be specified</param>
        /// <param name="stateMappings"><see cref="StateMapping"/> enumeration, which can map text to values.</param>
        public StateMappings(StateMappingType mappingType, IEnumerable<StateMapping> stateMappings)
            : base(mappingType, stateMappings)
        { }
        #endregion


        #region ------------ CLONE ------------

        /// <summary>
        /// Clone this state mappings.
        /// </summary>
        /// <returns>Clone of this.</returns>
        public override object Clone()
        {
            // Overrides the base Clone so the copy stays a StateMappings rather than
            // StateMappings<StateMapping>.
            return new StateMappings(MappingType, this.Select(m => m.Clone() as StateMapping));
        }

        #endregion


        #region ------------ STATIC FACTORY METHODS ------------

        /// <summary>
        /// Creates string mapping for the given <paramref name="enumeratedType"/>.
        /// </summary>
        /// <param name="enumeratedType"><see cref="EnumeratedType"/> for which to create the mapping.</param>
        /// <returns><see cref="StateMappings"/> with text mapping to enumerated type values, or <code>null</code> if <paramref name="enumeratedType"/> is null.</returns>
        public static StateMappings CreateFromEnumeratedType(EnumeratedType enumeratedType)
        {
            if (enumeratedType == null)
                return null;

            // Values are the zero-based positions in enumeratedType.Values, not any value declared
            // on the items. For values X, Y, Z the mappings are 0→X, 1→Y, 2→Z.
            var stateMappings = enumeratedType.Values.Select((value, index) => new StateMapping
            {
                MappingType = StateMappingType.Value,
                Value = index,
                Text = value.Value
            }).ToArray();

            return new StateMappings(StateMappingType.Value, stateMappings);
        }

        /// <summary>
        /// Creates string mapping for the given <paramref name="enumSection"/> section.
        /// </summary>
        /// <param name="enumSection"><see cref="EnumSection"/> for which to create the mapping.</param>
        /// <returns><see cref="StateMappings"/> with text mapping to enumerated type values, or <code>null</code> if <paramref name="enumSection"/> is null.</returns>
        public static StateMappings CreateFromEnumSection(RALROVO.SharkPLC.ImageParser.EnumSection enumSection)
        {
            if (enumSection == null)
                return null;

            // Unlike CreateFromEnumeratedType, this keeps each entry's own Val, so gaps and
            // non-sequential values are preserved.
            var stateMappings = enumSection.ValueNames.Select((valueName) => new StateMapping
            {
                MappingType = StateMappingType.Value,
                Value = (decimal)valueName.Val,
                Text = valueName.Name
            }).ToArray();

            return new StateMappings(StateMappingType.Value, stateMappings);
        }


        #endregion

    }

}
