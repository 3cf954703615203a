/*
 * Defines references to library elements that are resolved in batches. The static constructor
 * registers an updater with ReferencesManager. That updater resolves one reference against the
 * module table and a shared cache of computed values, then copies the result to the rest of the
 * batch. Equality and the comparer both depend on which element instance a reference holds.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using ApplicationModel.Infrastructure.Document;
    using Compiler.Backend;
    using Compiler.STLib;
    using Service;

    [System.Diagnostics.DebuggerDisplay(
        "DeferredReference : Element = {Element}, IsResolved = {IsResolved}")]
    public abstract class DeferredReference : ApplicationModel.Infrastructure.Document.DeferredReference<LibraryElement>,
        System.IEquatable<DeferredReference>
    {
        /// <summary>
        /// Returns the same full type name the static constructor registers the updater under, so
        /// every subclass reports this one Id.
        /// </summary>
        public override string Id
        {
            get { return typeof(DeferredReference).FullName; }
        }

        internal abstract void UpdateReference(CompoundTable table, ConcurrentDictionary<string, object> computedValues);

        static DeferredReference()
        {
            // The state factory pairs the current all-modules table with a new, empty value cache,
            // and the updater receives that pair as its state.
            ReferencesManager.RegisterUpdater(
                typeof(DeferredReference).FullName,
                () => System.Tuple.Create(TypeManager.Current.AllModulesTable, new ConcurrentDictionary<string, object>()),
                DeferredReferenceUpdater);
        }

        /// <summary>
        /// Only firstReference performs the lookup; its Element is then copied to the first
        /// referenceCount entries of references, skipping entries that are not DeferredReference
        /// and leaving those past the count untouched.
        /// </summary>
        private static void DeferredReferenceUpdater(object state, object firstReference, object[] references, int referenceCount)
        {
            var
                st = (System.Tuple<CompoundTable, ConcurrentDictionary<string, object>>) state;
            var
                dr = (DeferredReference) firstReference;

            dr.UpdateReference(st.Item1, st.Item2);

            LibraryElement
                el = dr.Element;

            for (int i = 0; i < referenceCount; ++i)
            {
                DeferredReference 
                    drr = references[i] as DeferredReference;

                if (drr != null) drr.Element = el;
            }
        }

        /// <summary>
        /// Hands back the reference already registered for this one, or registers this one, rather
        /// than making a copy; the isNew flag is discarded.
        /// </summary>
        public override object Clone()
        {
            bool 
                isNew;
            return ReferencesManager.GetExistingOrRegisterNew<DeferredReference, LibraryElement>(this, out isNew);
        }

        bool System.IEquatable<DeferredReference>.Equals(DeferredReference other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (ReferenceEquals(other, null)) return false;

            // Two unresolved references, both with a null Element, compare equal here.
            return ReferenceEquals(Element, other.Element);
        }
    }

    public class DeferredReferenceComparer: IEqualityComparer<DeferredReference>
    {
        private DeferredReferenceComparer()
        {
        }

        public bool Equals(DeferredReference x, DeferredReference y)
        {
            return ReferenceEquals(x,y) || !ReferenceEquals(x, null) && ((System.IEquatable<DeferredReference>)x).Equals(y);
        }

        public int GetHashCode(DeferredReference obj)
        {
            // Every instance hashes to 0, which stays consistent with Equals even after the
            // updater reassigns Element; hashed collections then fall back to Equals against every
            // entry.
            return 0;
        }

        public static readonly DeferredReferenceComparer Instance = new DeferredReferenceComparer();
    }
}
