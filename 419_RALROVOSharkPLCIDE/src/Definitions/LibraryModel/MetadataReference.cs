#region Using directives

using System;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;
using ExternalElementReference = RALROVO.SharkPLC.IDE.Definitions.CodeModel.ExternalElementReference;
using IModuleScopedReference = RALROVO.SharkPLC.IDE.Definitions.CodeModel.IModuleScopedReference;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{

    /// <summary>
    /// Weak reference to a metadata.
    /// <para>
    /// These references can be safely held by persistent objects, to
    /// be stored at some later time.
    /// </para>
    /// <para>
    /// After the referenced item is resolved, the reference holds
    /// a strong reference to the document, ensuring the Infrastructure Object
    /// lifetime management works as expected.
    /// </para>
    /// </summary>
    public sealed class MetadataReference : DeferredReference<Metadata>, IEquatable<MetadataReference>
    {
        #region Properties

        // Reference to the element
        private IModuleScopedReference m_ElementReference;

        #endregion


        #region Reference creation and deletion

        /// <summary>
        /// Clone the reference. This  method is called by the <see cref="ReferencesManager"/>
        /// when a new copy of the reference is needed.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Cloning returns the registered instance for the same element, not a new object, so
            // every copy shares one resolved Element.
            bool isNew;
            return ReferencesManager.GetExistingOrRegisterNew<MetadataReference, Metadata>(this, out isNew);
        }


        /// <summary>
        /// Id for the reference. This method is called by the <see cref="ReferencesManager"/>
        /// </summary>
        public override string Id { get { return typeof(MetadataReference).FullName; } }


        /// <summary>
        /// Private constructor to use only in factory method
        /// </summary>
        MetadataReference()
        {
        }


        /// <summary>
        /// Create a weak reference to the element pointed to by the specified reference.
        /// The element will be cached from a valid CAE system and kept alive by the weak reference.
        /// <para>
        /// A weak reference doesn't prevent a document from being destroyed, so care must
        /// be taken to use a  strong reference if to hold the element if it is expected to remain in memory.
        /// </para>
        /// </summary>
        /// <param name="reference">A CAE subsystem reference, represented as a CAE-independent IItemReference</param>
        /// <returns>A MetadataReference pointing to the element, or null
        /// if no valid CAE system exists (i.e. if the CAE source for the reference cannot be determined)</returns>
        public static MetadataReference Create(ExternalElementReference reference)
        {
            // Unwraps the external reference; the cast throws if its inner reference is not
            // module-scoped.
            return Create((IModuleScopedReference)reference.Reference);
        }


        /// <summary>
        /// Create a weak reference to the element pointed to by the specified reference.
        /// The element will be cached from a valid CAE system and kept alive by the weak reference.
        /// <para>
        /// A weak reference doesn't prevent a document from being destroyed, so care must
        /// be taken to use a  strong reference if to hold the element if it is expected to remain in memory.
        /// </para>
        /// </summary>
        /// <param name="reference">Module-scoped CAE subsystem reference</param>
        /// <returns>A MetadataReference pointing to the element, or null
        /// if no valid CAE system exists (i.e. if the CAE source for the reference cannot be determined)</returns>
        public static MetadataReference Create(IModuleScopedReference reference)
        {
            // A pooled dummy is used as the lookup key so a hit in the manager allocates nothing.
            var dummy = GetCreateDummy(reference);
            bool isNew;
            MetadataReference rval = ReferencesManager.GetExistingOrRegisterNew<MetadataReference, Metadata>(dummy, out isNew);
            // When new, the dummy itself was registered and becomes the live reference, so it must
            // not go back to the pool.
            if (!isNew)
            {
                RecycleDummy(dummy);
            }
            // Resolve only once; an existing reference already carries its metadata, kept current
            // by the updater.
            if (rval.Element == null)
            {
                rval.Element = LibraryManager.Current.TryGetMetadataFor(reference);
            }
            return rval;
        }


        /// <summary>
        /// Try to get a reference to an existing MetadataReference holding a strong
        /// reference to the specified <see cref="Metadata"/> object -
        /// NOT initializing the CAE Metadata Service
        /// </summary>
        /// <param name="reference">Module-scoped CAE subsystem reference</param>
        /// <param name="existing">Found reference or null if no reference found</param>
        /// <returns>True if existing reference is found, false otherwise</returns>
        public static bool TryGetExisting(IModuleScopedReference reference, out MetadataReference existing)
        {
            var dummy = GetCreateDummy(reference);
            // Only a resolved existing reference counts as found; an unresolved one falls through
            // to a library lookup.
            if (ReferencesManager.TryGetExisting<MetadataReference, Metadata>(dummy, out existing) && existing.IsResolved)
            {
                RecycleDummy(dummy);
                return true;
            }

            // When the lookup finds nothing, the dummy is not recycled and is simply dropped, and
            // the pool later allocates a fresh one.
            var metadata = LibraryManager.Current.TryGetMetadataFor(reference);
            if (metadata != null)
            {
                bool isNew;
                existing = ReferencesManager.GetExistingOrRegisterNew<MetadataReference, Metadata>(dummy, out isNew);
                if (!isNew)
                {
                    RecycleDummy(dummy);
                }
                if (existing.Element == null)
                {
                    existing.Element = metadata;
                }
            }

            // False only when no resolved reference existed and the library had no metadata for
            // the element.
            return existing != null;
        }


        /// <summary>
        /// Get or create a temporary reference. After use,
        /// this reference should be returned to the pool with
        /// <see cref="RecycleDummy"/>
        /// </summary>
        /// <param name="reference">Module-scoped CAE subsystem reference</param>
        /// <returns>Dummy reference to use for temporary ReferenceManager operations</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static MetadataReference GetCreateDummy(IModuleScopedReference reference)
        {
            // Taking the pooled instance with Interlocked.Exchange means two threads never receive
            // the same dummy; an empty pool yields a new instance.
            var rval = Interlocked.Exchange(ref m_Dummy, null) ?? new MetadataReference();
            rval.m_ElementReference = reference;
            return rval;
        }


        /// <summary>
        /// Recycle a temporary reference obtained with <see cref="GetCreateDummy"/> to the pool.
        /// </summary>
        /// <param name="dummy">Dummy reference to return for later use</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void RecycleDummy(MetadataReference dummy)
        {
            // Clearing the element reference first keeps the pooled object from holding the
            // element alive.
            dummy.m_ElementReference = null;
            m_Dummy = dummy;
        }


        static MetadataReference m_Dummy;

        #endregion


        #region Reference updating

        /// <summary>
        /// Mixing in the type hash keeps these hashes apart from those of other reference kinds
        /// that wrap the same element.
        /// </summary>
        static readonly int m_HashMask = typeof(MetadataReference).GetHashCode();


        /// <summary>
        /// Register the CAE Metadata reference updater on class static ctor time
        /// </summary>
        static MetadataReference()
        {
            // The updater is registered under the same key that Id returns, which is how the
            // manager finds it for these references.
            ReferencesManager.RegisterUpdater(typeof(MetadataReference).FullName, () => null, MetadataReferenceUpdater);
        }


        /// <summary>
        /// Reference updater function. All existing references for a particular FB are bulk-updated in a single
        /// transaction.
        /// </summary>
        /// <param name="state">Updater state, <c>null</c> in this case</param>
        /// <param name="firstReference">First MetadataReference in the bulk update</param>
        /// <param name="references">All MetadataReference s for the updater</param>
        /// <param name="referenceCount">The number of active references in <paramref name="references"/></param>
        static void MetadataReferenceUpdater(object state, object firstReference, object[] references, int referenceCount)
        {
            // The first reference supplies the element key; all references in the batch point at
            // the same element and share one lookup.
            var updateReference = (MetadataReference)firstReference;
            // Relies on LibraryManager cache to update Metadata for the reference
            var newElement = LibraryManager.Current.TryGetMetadataFor(updateReference.m_ElementReference);

            // Only the first referenceCount slots are live; the array may be longer.
            for (int i = 0; i < referenceCount; i++)
            {
                var updatedRef = references[i] as MetadataReference;
                if (updatedRef != null)
                {
                    updatedRef.Element = newElement;
                }
            }
        }


        /// <summary>
        /// Get the element hash code
        /// </summary>
        /// <returns>Hash code for reference pointing to same element</returns>
        public override int GetHashCode()
        {
            // Throws if m_ElementReference is null, as it is for a recycled dummy, so such a dummy
            // must not be hashed.
            return m_ElementReference.GetHashCode() ^ m_HashMask;
        }


        /// <summary>
        /// Check for equality against another object
        /// </summary>
        /// <param name="obj">Object to compare to self</param>
        /// <returns>True of <parmref name="obj"/> is a reference to the same element</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MetadataReference);
        }


        /// <summary>
        /// Check for equality against another MetadataReference object
        /// </summary>
        /// <param name="other">Reference to compare to self</param>
        /// <returns>True of <parmref name="other"/> is a reference to the same element</returns>
        public bool Equals(MetadataReference other)
        {
            // Equal when the element keys are the same object, when both resolve to the same
            // non-null metadata, or when the keys compare equal.
            return other != null
                   && (m_ElementReference == other.m_ElementReference
                       || (Element == other.Element && Element != null)
                       || other.m_ElementReference.Equals(m_ElementReference));
        }
        #endregion
    }
}
