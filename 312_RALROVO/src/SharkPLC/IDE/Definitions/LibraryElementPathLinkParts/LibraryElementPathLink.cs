using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryElementPathLinkParts
{
    /// <summary>
    /// LibraryElementPathPart koji predstavlja indeksiranje u array
    /// </summary>
    [SerializationGuid("10CBD6C4-9984-4753-8DB8-6EFC94ABE496")]
    public class ArrayIndexPart : LibraryElementPathPart
    {
        private LibraryElementReference m_ArrayReference;

        private LibraryElementReference m_TypeReference;

        private int[] m_Indexes;

        private IDisposable m_ArrayReferenceSubscription;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayIndexPart"/> class.
        /// </summary>
        /// <param name="arrayReference">The target.</param>
        /// <param name="indexes">The indexes.</param>
        public ArrayIndexPart(LibraryElementReference arrayReference, IEnumerable<int> indexes)
        {
            // The indexes are copied into an array, so later changes to the caller's sequence do
            // not alter this part. A null sequence throws here.
            m_Indexes = indexes.ToArray();
            m_ArrayReference = arrayReference;
            UpdateSubscription();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayIndexPart"/> class.
        /// </summary>
        /// <param name="arrayReference">The target.</param>
        /// <param name="typeReference">The type.</param>
        /// <param name="indexes">The indexes.</param>
        public ArrayIndexPart(LibraryElementReference arrayReference, LibraryElementReference typeReference, IEnumerable<int> indexes)
        {
            m_Indexes = indexes.ToArray();
            m_ArrayReference = arrayReference;
            m_TypeReference = typeReference;
            UpdateSubscription();
        }

        /// <summary>
        /// This parameterless constructor is for loading, and ReadFrom fills the fields afterwards.
        /// Until then the reference is null and there is no subscription.
        /// </summary>
        public ArrayIndexPart()
        {
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            // The type is read before the array reference. UpdateSubscription may then replace the
            // stored type with the element type of the resolved array.
            m_TypeReference = reader.ReadObject<LibraryElementReference>("http://dev.vendor.example/shark-ide-2", "TypeReference");
            m_ArrayReference = reader.ReadObject<LibraryElementReference>("http://dev.vendor.example/shark-ide-2", "ArrayReference");
            m_Indexes = reader.ReadListOfValues<int>("http://dev.vendor.example/shark-ide-2", "Indexes", "Index").ToArray();
            UpdateSubscription();
        }

        private void UpdateSubscription()
        {
            // Any earlier subscription is disposed before a new one is made. Calling this again
            // from ReadFrom or UpdateInnerReference therefore never leaves two handlers on the old
            // and new reference.
            if (m_ArrayReferenceSubscription != null)
            {
                m_ArrayReferenceSubscription.Dispose();
                m_ArrayReferenceSubscription = null;
            }

            if (m_ArrayReference != null)
            {
                m_ArrayReferenceSubscription = m_ArrayReference.AddPropertyChangedHandler(OnReferencePropertyChanged, string.Empty);
                // The element type is refreshed right after subscribing, so Type reflects the
                // array's current element type even before any change notification arrives.
                UpdateType();
            }
        }

        private void UpdateType()
        {
            // Only a variable whose type is an array yields an element type. In every other case
            // the stored type reference is kept as it is, so a type that was read from file or
            // passed to the constructor survives.
            if (m_ArrayReference?.Element is Variable v && v.Type is ArrayType at)
            {
                var elementType = at.ElementType;
                // The type is compared through the current Type property, which reads the
                // referenced element. The "Type" notification is only raised when the resolved
                // element type actually differs, so repeated updates with the same array stay
                // silent.
                if (!Equals(elementType, Type))
                {
                    // GetRefSafe is used here and in the helpers wherever the type may be missing.
                    m_TypeReference = elementType.GetRefSafe();
                    RaisePropertyChanged("Type");
                }
            }
        }

        private void OnReferencePropertyChanged(LibraryElementReference reference, string propertyName)
        {
            // Only an "Element" change can swap the array and so its element type. Every
            // notification is still forwarded unchanged, so listeners on this part see the same
            // property names as on the reference.
            if (propertyName.Equals("Element"))
            {
                UpdateType();
            }

            RaisePropertyChanged(propertyName);
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            // Each field is written only when set. ReadFrom reads the same names, so a part saved
            // with nulls loads with the matching fields left as the reader returns them for absent
            // entries.
            if (m_TypeReference != null)
            {
                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "TypeReference", m_TypeReference);
            }
            if (m_ArrayReference != null)
            {
                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "ArrayReference", m_ArrayReference);
            }
            if (m_Indexes != null)
            {
                writer.WriteListOfValues("http://dev.vendor.example/shark-ide-2", "Indexes", "Index", m_Indexes);
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // The stored type reference is passed on so the clone keeps a known type. Its own
            // subscription then recomputes the type if the array resolves.
            return new ArrayIndexPart(m_ArrayReference, m_TypeReference, Indexes);
        }

        /// <summary>
        /// Gets the type of the array.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override LibraryElement Type => m_TypeReference?.Element;

        /// <summary>
        /// Gets the name of the array.
        /// </summary>
        /// <value>
        /// The name of the variable.
        /// </value>
        public IIdentifier ArrayName
        {
            get
            {
                // A compound name is reduced to its last segment, so the part shows only the local
                // array name, not the full qualified path.
                var name = m_ArrayReference?.GetNameIdentifier();
                if (name is ICompoundIdentifier c)
                {
                    return c.LastOrDefault();
                }
                return name;
            }
        }

        /// <summary>
        /// Gets the indexes.
        /// </summary>
        /// <value>
        /// The indexes.
        /// </value>
        public IEnumerable<int> Indexes => m_Indexes ?? Enumerable.Empty<int>();

        /// <summary>
        /// Gets the name identifier.
        /// </summary>
        /// <value>
        /// The name identifier.
        /// </value>
        public override IIdentifier NameIdentifier
        {
            get
            {
                var arrayName = ArrayName;
                if (arrayName != null)
                {
                    // This builds the text as name followed by comma-joined indexes and parses it
                    // again. For example, array "Buf" with indexes 2 and 5 gives "Buf[2,5]".
                    return IdentifierHelpers.Parse(arrayName.Value + $"[{string.Join(",", Indexes)}]");
                }

                // Without a resolvable array name, only the bracketed indexes remain, for example
                // "[2,5]". This is created as a plain identifier instead of being parsed.
                return CasePreservingIdentifier.Create($"[{string.Join(",", Indexes)}]");
            }
        }

        /// <summary>
        /// Gets inner reference.
        /// </summary>
        /// <value>
        /// The target reference.
        /// </value>
        public LibraryElementReference ArrayReference => m_ArrayReference;

        /// <summary>
        /// Updates reference without need to change name
        /// </summary>
        /// <param name="newReference">New reference</param>
        internal void UpdateInnerReference(LibraryElementReference newReference)
        {
            // Only the reference is replaced. The indexes stay the same, so the path position is
            // kept while the target changes.
            m_ArrayReference = newReference;
            UpdateSubscription();
            // A "NameIdentifier" notification is raised because the array name is derived from the
            // new reference.
            RaisePropertyChanged("NameIdentifier");
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.  Object.GetHashCode" />
        ///                     is suitable for use in hashing algorithms and data structures like a hash table.
        ///                     This method should be overridden by <see cref="!:System.Object" />-inherited
        ///                     classes, it does not provide any default hash code generator.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        protected override int GetHashCodeImpl()
        {
            // The index hashes are combined with XOR, so order does not matter. For example,
            // indexes 1,2 and 2,1 give the same hash, and an empty or null index list contributes
            // 0.
            int hash;
            if (m_Indexes != null)
            {
                if (m_Indexes.Length > 0)
                {
                    hash = m_Indexes[0].GetHashCode();
                    foreach (var idx in m_Indexes.Skip(1))
                    {
                        hash ^= idx.GetHashCode();
                    }
                }
                else
                {
                    hash = 0;
                }
            }
            else
            {
                hash = 0;
            }

            // The array reference is part of the hash because EqualsImpl also compares it. Parts
            // that are equal therefore get equal hashes.
            return hash ^ (m_ArrayReference?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <param name="other">The object to compare with the current object. </param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object" /> is equal to the current
        /// <see cref="T:System.Object" />; otherwise, false.
        /// </returns>
        protected override bool EqualsImpl(LibraryElementPathPart other)
        {
            // Only another ArrayIndexPart can be equal. The indexes are compared position by
            // position first, and the array reference is compared afterwards.
            if (other is ArrayIndexPart ap)
            {
                //First compare indexes part
                if (m_Indexes != null && m_Indexes.Length > 0 && ap.m_Indexes != null && ap.m_Indexes.Length > 0)
                {
                    if (m_Indexes.Length != ap.m_Indexes.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < m_Indexes.Length; i++)
                    {
                        if (m_Indexes[i] != ap.m_Indexes[i])
                        {
                            return false;
                        }
                    }
                }
                else if (m_Indexes != null && m_Indexes.Length > 0 || ap.m_Indexes != null && ap.m_Indexes.Length > 0)
                {
                    return false;
                }

                //Then compare compare array reference
                if (ReferenceEquals(m_ArrayReference, ap.m_ArrayReference))
                {
                    return true;
                }
                // When exactly one side has a reference, the parts differ.
                if (m_ArrayReference == null || ap.m_ArrayReference == null)
                {
                    return false;
                }
                return m_ArrayReference.Equals(ap.m_ArrayReference);
            }
            return false;
        }
    }

    /// <summary>
    /// LibraryElementPathPart koji predstavlja indeksiranje u array i koji sadrži mogući rezultujući tip koji nije resolvan
    /// </summary>
    [SerializationGuid("6BE7CEAE-F542-4340-AA65-A2D6C311DE52")]
    public class UnresolvedArrayIndexPart : LibraryElementPathPart
    {
        /// <summary>
        /// This holds the type as it was last known, for when the array itself could not be found.
        /// Type reads through it.
        /// </summary>
        private LibraryElementReference m_LastKnownType;

        private int[] m_Indexes;

        private IIdentifier m_ArrayName;

        public UnresolvedArrayIndexPart(IIdentifier arrayName, LibraryElementReference typeReference, IEnumerable<int> indexes)
        {
            m_Indexes = indexes.ToArray();
            m_LastKnownType = typeReference;
            m_ArrayName = arrayName;
        }

        public UnresolvedArrayIndexPart()
        {
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            // A missing or empty attribute leaves the name null, so NameIdentifier falls back to
            // the bracket-only form.
            var name = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "ArrayName", null);
            if (!string.IsNullOrEmpty(name))
            {
                m_ArrayName = IdentifierHelpers.Parse(name);
            }

            m_LastKnownType = reader.ReadObject<LibraryElementReference>("http://dev.vendor.example/shark-ide-2", "LastKnownType");
            m_Indexes = reader.ReadListOfValues<int>("http://dev.vendor.example/shark-ide-2", "Indexes", "Index").ToArray();
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            if (m_ArrayName != null)
            {
                // The name is written in its optionally escaped form, and ReadFrom parses it back
                // with IdentifierHelpers.Parse.
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "ArrayName", m_ArrayName.OptEscapedValue);
            }
            if (m_LastKnownType != null)
            {
                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "LastKnownType", m_LastKnownType);
            }
            if (m_Indexes != null)
            {
                writer.WriteListOfValues("http://dev.vendor.example/shark-ide-2", "Indexes", "Index", m_Indexes);
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // The name identifier instance is shared with the clone, and only the indexes are
            // copied into a new array.
            return new UnresolvedArrayIndexPart(m_ArrayName, m_LastKnownType, Indexes);
        }

        /// <summary>
        /// Gets the type of the array.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override LibraryElement Type => m_LastKnownType?.Element;

        /// <summary>
        /// Gets the indexes.
        /// </summary>
        /// <value>
        /// The indexes.
        /// </value>
        public IEnumerable<int> Indexes => m_Indexes ?? Enumerable.Empty<int>();

        /// <summary>
        /// Gets the name of the array.
        /// </summary>
        /// <value>
        /// The name of the array.
        /// </value>
        public IIdentifier ArrayName => m_ArrayName;

        /// <summary>
        /// Gets the name identifier.
        /// </summary>
        /// <value>
        /// The name identifier.
        /// </value>
        public override IIdentifier NameIdentifier
        {
            get
            {
                if (m_ArrayName != null)
                {
                    // This uses the same text form as ArrayIndexPart, so the resolved part and the
                    // unresolved part show the same name for the same array and indexes.
                    return IdentifierHelpers.Parse(m_ArrayName.Value + $"[{string.Join(",", Indexes)}]");
                }

                return CasePreservingIdentifier.Create($"[{string.Join(",", Indexes)}]");
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.  Object.GetHashCode" />
        ///                     is suitable for use in hashing algorithms and data structures like a hash table.
        ///                     This method should be overridden by <see cref="!:System.Object" />-inherited
        ///                     classes, it does not provide any default hash code generator.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        protected override int GetHashCodeImpl()
        {
            int hash;
            if (m_Indexes != null)
            {
                if (m_Indexes.Length > 0)
                {
                    hash = m_Indexes[0].GetHashCode();
                    foreach (var idx in m_Indexes.Skip(1))
                    {
                        hash ^= idx.GetHashCode();
                    }
                }
                else
                {
                    hash = 0;
                }
            }
            else
            {
                hash = 0;
            }

            // The hash mixes the indexes with the array name, not with the type. EqualsImpl
            // likewise ignores the last known type.
            return hash ^ (m_ArrayName?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <param name="other">The object to compare with the current object. </param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object" /> is equal to the current
        /// <see cref="T:System.Object" />; otherwise, false.
        /// </returns>
        protected override bool EqualsImpl(LibraryElementPathPart other)
        {
            if (other is UnresolvedArrayIndexPart ap)
            {
                //First compare indexes part
                if (m_Indexes != null && m_Indexes.Length > 0 && ap.m_Indexes != null && ap.m_Indexes.Length > 0)
                {
                    if (m_Indexes.Length != ap.m_Indexes.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < m_Indexes.Length; i++)
                    {
                        if (m_Indexes[i] != ap.m_Indexes[i])
                        {
                            return false;
                        }
                    }
                }
                else if (m_Indexes != null && m_Indexes.Length > 0 || ap.m_Indexes != null && ap.m_Indexes.Length > 0)
                {
                    return false;
                }

                //Then compare compare array reference
                if (ReferenceEquals(m_ArrayName, ap.m_ArrayName))
                {
                    return true;
                }
                if (m_ArrayName == null || ap.m_ArrayName == null)
                {
                    return false;
                }
                return m_ArrayName.Equals(ap.m_ArrayName);
            }
            return false;
        }
    }

    /// <summary>
    /// LibraryElementPathPart which contains reference to standard target in RALROVO library.
    /// If SuperBlock is selected instead of standard Target, it is flag and its value is in base class
    /// </summary>
    [SerializationGuid("7EC0AA4E-59CD-4432-811D-4C1D7CA49818")]
    public class LibraryElementPart : LibraryElementPathPart
    {
        /// <summary>
        /// When this is set, the part stands for the parent block. Its name is then always "base",
        /// whatever the reference names.
        /// </summary>
        private bool m_IsSuperBlock;

        /// <summary>
        /// Gets a value indicating whether this instance is super block.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is super block; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuperBlock => m_IsSuperBlock;

        private LibraryElementReference m_Reference;

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryElementPart"/> class.
        /// </summary>
        /// <param name="reference">The target.</param>
        /// <param name="isSuperBlock">if set to <c>true</c> [is super block].</param>
        public LibraryElementPart(LibraryElementReference reference, bool isSuperBlock = false)
        {
            m_IsSuperBlock = isSuperBlock;
            m_Reference = reference;
            UpdateSubscription();
        }

        public LibraryElementPart()
        {
        }

        /// <summary>
        /// Only an "Element" change is forwarded, and it is forwarded as changes of the name, Type
        /// and Target. A superblock part does not raise a name change because its name is fixed.
        /// </summary>
        private void OnReferencePropertyChanged(LibraryElementReference reference, string propertyName)
        {
            if (propertyName.Equals("Element"))
            {
                if (!IsSuperBlock)
                {
                    RaisePropertyChanged("NameIdentifier");
                }

                RaisePropertyChanged("Type");
                RaisePropertyChanged("Target");
            }
        }

        private IDisposable m_ReferenceSubscription;

        private void UpdateSubscription()
        {
            if (m_ReferenceSubscription != null)
            {
                m_ReferenceSubscription.Dispose();
                m_ReferenceSubscription = null;
            }

            if (m_Reference != null)
            {
                // The reference is watched so that a target which resolves or changes later
                // updates this part's derived properties.
                m_ReferenceSubscription = m_Reference.AddPropertyChangedHandler(OnReferencePropertyChanged, string.Empty);
            }
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            m_Reference = reader.ReadObject<LibraryElementReference>("http://dev.vendor.example/shark-ide-2", "Reference");
            // A missing attribute reads as false. This matches WriteTo, which writes the flag only
            // when it is true.
            m_IsSuperBlock = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsSuperBlock", false);
            UpdateSubscription();
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            if (m_Reference != null)
            {
                writer.WriteObject("http://dev.vendor.example/shark-ide-2", "Reference", m_Reference);
            }
            if (IsSuperBlock)
            {
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsSuperBlock", IsSuperBlock);
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            return new LibraryElementPart(m_Reference, IsSuperBlock);
        }

        /// <summary>
        /// Gets the target of this link part.
        /// </summary>
        /// <value>
        /// The target.
        /// </value>
        public LibraryElement Target => m_Reference?.Element;

        /// <summary>
        /// Gets the target reference.
        /// </summary>
        /// <value>
        /// The target reference.
        /// </value>
        /// <remarks>
        /// This method does not respect SupperBlockFlag of the path part.
        /// </remarks>
        public LibraryElementReference TargetReference => m_Reference;

        /// <summary>
        /// Gets the type of target of this part.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override LibraryElement Type
        {
            get
            {
                // Only a variable target has a type. Any other element, and a null target, gives
                // null.
                if (Target is Variable v)
                {
                    return v.Type;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the name identifier.
        /// </summary>
        /// <value>
        /// The name identifier.
        /// </value>
        public override IIdentifier NameIdentifier
        {
            get
            {
                if (IsSuperBlock)
                {
                    // A superblock part always shows "base", regardless of the referenced block's
                    // own name.
                    return CasePreservingIdentifier.Create("base");
                }

                var name = m_Reference?.GetNameIdentifier();
                if (name is ICompoundIdentifier c)
                {
                    // A compound name is reduced to its last segment, as ArrayIndexPart does for
                    // array names.
                    return c.LastOrDefault();
                }
                return name;
            }
        }

        /// <summary>
        /// Updates reference without need to change name
        /// </summary>
        /// <param name="newReference">New reference</param>
        internal void UpdateInnerReference(LibraryElementReference newReference)
        {
            m_Reference = newReference;
            UpdateSubscription();
            // This raises the same notifications as a change of the referenced element, so
            // listeners see one consistent set.
            if (!IsSuperBlock)
            {
                RaisePropertyChanged("NameIdentifier");
            }
            RaisePropertyChanged("Type");
            RaisePropertyChanged("Target");
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.  Object.GetHashCode" />
        ///                     is suitable for use in hashing algorithms and data structures like a hash table.
        ///                     This method should be overridden by <see cref="!:System.Object" />-inherited
        ///                     classes, it does not provide any default hash code generator.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        protected override int GetHashCodeImpl()
        {
            // The flag is mixed into the hash. The same reference with and without the superblock
            // flag therefore usually hashes differently, in line with EqualsImpl.
            return (m_Reference?.GetHashCode() ?? 0) ^ IsSuperBlock.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <param name="other">The object to compare with the current object. </param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object" /> is equal to the current
        /// <see cref="T:System.Object" />; otherwise, false.
        /// </returns>
        protected override bool EqualsImpl(LibraryElementPathPart other)
        {
            if (other is LibraryElementPart lop)
            {
                // A superblock part and a plain part with the same reference are never equal.
                if (lop.IsSuperBlock != IsSuperBlock)
                {
                    return false;
                }

                // When either reference is null, the parts are equal only when both are null.
                if (m_Reference == null || lop.m_Reference == null)
                {
                    return ReferenceEquals(m_Reference, lop.m_Reference);
                }
                return m_Reference.Equals(lop.m_Reference);
            }
            return false;
        }
    }

    /// <summary>
    /// LibraryElementPathPart which contains name of element, last known type and indicator if element is superblock.
    /// </summary>
    [SerializationGuid("8175F292-4A11-424A-B1F4-D563C72F4B87")]
    public class UnresolvedLibraryElementPart : LibraryElementPathPart
    {
        private LibraryElementReference m_LastKnownType;

        private bool m_IsSuperBlock;

        private IIdentifier m_Name;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnresolvedLibraryElementPart"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="typeRef">The type reference.</param>
        /// <param name="isSuperBlock">if set to <c>true</c> [is super block].</param>
        public UnresolvedLibraryElementPart(IIdentifier name, LibraryElementReference typeRef, bool isSuperBlock)
        {
            // A superblock part keeps its name as well, although NameIdentifier then shows "base".
            m_Name = name;
            m_LastKnownType = typeRef;
            m_IsSuperBlock = isSuperBlock;
        }

        public UnresolvedLibraryElementPart()
        {
        }

        /// <summary>
        /// Gets the type of this part target.
        /// </summary>
        /// <value>The type.</value>
        public override LibraryElement Type => m_LastKnownType?.Element;

        /// <summary>
        /// Gets the name identifier.
        /// </summary>
        /// <value>
        /// The name identifier.
        /// </value>
        public override IIdentifier NameIdentifier => m_IsSuperBlock ? CasePreservingIdentifier.Create("base") : m_Name;

        /// <summary>
        /// Gets a value indicating whether this instance is super block.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is super block; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuperBlock => m_IsSuperBlock;

        /// <inheritdoc />
        public override object Clone()
        {
            return new UnresolvedLibraryElementPart(m_Name, m_LastKnownType, m_IsSuperBlock);
        }

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            var name = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "Name", null);
            if (!string.IsNullOrEmpty(name))
            {
                // The name is parsed with the extra flag set to true, which differs from the
                // unresolved array part. Save and load should keep this pairing.
                m_Name = IdentifierHelpers.Parse(name, true);
            }
            m_IsSuperBlock = reader.ReadValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsSuperBlock", false);
            m_LastKnownType = reader.ReadObject<LibraryElementReference>("http://dev.vendor.example/shark-ide-2", "LastKnownType", null);
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            if (m_Name != null)
            {
                // The plain Value is written here, not the escaped value. This pairs with the
                // parse call in ReadFrom.
                writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "Name", m_Name.Value);
            }
            // The flag and the type are always written, even when false or null, unlike in the
            // other parts.
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "IsSuperBlock", m_IsSuperBlock);
            writer.WriteObject("http://dev.vendor.example/shark-ide-2", "LastKnownType", m_LastKnownType);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.  Object.GetHashCode" />
        ///                     is suitable for use in hashing algorithms and data structures like a hash table.
        ///                     This method should be overridden by <see cref="!:System.Object" />-inherited
        ///                     classes, it does not provide any default hash code generator.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        protected override int GetHashCodeImpl()
        {
            // The name and the flag make up the hash. The last known type is left out, as it is in
            // EqualsImpl.
            return (m_Name?.GetHashCode() ?? 0) ^ m_IsSuperBlock.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to the current <see cref="T:System.Object" />.
        /// </summary>
        /// <param name="other">The object to compare with the current object. </param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object" /> is equal to the current
        /// <see cref="T:System.Object" />; otherwise, false.
        /// </returns>
        protected override bool EqualsImpl(LibraryElementPathPart other)
        {
            if (other is UnresolvedLibraryElementPart ulop)
            {
                if (ulop.m_IsSuperBlock != m_IsSuperBlock)
                {
                    return false;
                }
                if (m_Name == null || ulop.m_Name == null)
                {
                    return ReferenceEquals(m_Name, ulop.m_Name);
                }
                return m_Name.Equals(ulop.m_Name);
            }
            return false;
        }
    }

    /// <summary>
    /// Helper class containing parse and translation parts
    /// </summary>
    public static class LibraryElementPathLinkPartHelpers
    {
        /// <summary>
        /// Translates the array index wrapper.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="arrayName">Name of the array.</param>
        /// <param name="indexes">The indexes.</param>
        /// <param name="fallbackType">Type of the fallback.</param>
        /// <param name="newElement">The new element.</param>
        /// <returns>
        /// Translated part
        /// </returns>
        public static LibraryElementPathPart TranslateArrayIndexWrapper(
            LibraryElement current, IIdentifier arrayName,
            IEnumerable<int> indexes, LibraryElement fallbackType, out LibraryElement newElement)
        {
            newElement = null;

            Variable variable = null;
            // A variable is replaced by its type, so the array is looked up among the members of
            // that type.
            if (current is Variable)
            {
                current = (current as Variable).Type;
            }

            if (current != null && arrayName != null)
            {
                // The first child that is a variable with an equal name is taken. A non-variable
                // member with the same name is skipped.
                var member = current.Children.FirstOrDefault(ch => ch is Variable && arrayName.Equals(ch.NameIdentifier));
                if (member is Variable)
                {
                    variable = member as Variable;
                }
            }

            if (variable == null)
            {
                // When nothing is found, an unresolved part keeps the name, the fallback type and
                // the indexes, so the path can still be saved and resolved later.
                return new UnresolvedArrayIndexPart(arrayName, fallbackType.GetRefSafe(), indexes);
            }

            var ai = new ArrayIndexPart(variable.GetRef(), indexes);
            // The element type comes from the new part's own update of its array's element type.
            // It is null when the variable's type is not an array.
            newElement = ai.Type;
            return ai;
        }

        /// <summary>
        /// Translates the super block wrapper.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="fallbackType">Type of the fallback.</param>
        /// <param name="newElement">The new element.</param>
        /// <returns>
        /// Translated part
        /// </returns>
        public static LibraryElementPathPart TranslateSuperBlockWrapper(LibraryElement current, IIdentifier elementName, LibraryElement fallbackType, out LibraryElement newElement)
        {
            newElement = null;
            // A variable is replaced by its type. Both paths accept only function block types, and
            // anything else counts as having no superblock.
            var fb = current is Variable ? (current as Variable).Type as FunctionBlockType : current as FunctionBlockType;
            if (fb == null || fb.SuperBlock == null)
            {
                // The unresolved part is created with the superblock flag set, so it still shows
                // "base".
                return new UnresolvedLibraryElementPart(elementName, fallbackType.GetRefSafe(), true);
            }

            newElement = fb.SuperBlock;
            // The next element in the path is the superblock itself.
            return new LibraryElementPart(newElement.GetRef(), true);
        }

        /// <summary>
        /// Translates part which is wrapper for element in library.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="fallbackType">Type of the fallback.</param>
        /// <param name="newElement">The new element.</param>
        /// <returns>Translated part</returns>
        public static LibraryElementPathPart TranslateLibraryElementWrapper(
            LibraryElement current, IIdentifier elementName, LibraryElement fallbackType, out LibraryElement newElement)
        {
            newElement = null;
            if (current is Variable)
            {
                current = (current as Variable).Type;
            }

            LibraryElement libraryElement = null;
            if (current != null && elementName != null)
            {
                // Here any child with an equal name matches, not only variables. The first match
                // wins.
                libraryElement = current.Children.FirstOrDefault(ch => elementName.Equals(ch.NameIdentifier));
            }

            if (libraryElement != null)
            {
                var lp = new LibraryElementPart(libraryElement.GetRef());
                // The next element is the variable's type. When the match is not a variable, it is
                // null.
                newElement = lp.Type;
                return lp;
            }

            // When nothing matches, a plain unresolved part keeps the name and the fallback type.
            return new UnresolvedLibraryElementPart(elementName, fallbackType.GetRefSafe(), false);
        }
    }
}
