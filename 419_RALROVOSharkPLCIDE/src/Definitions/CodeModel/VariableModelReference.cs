/*
 * Identifies a variable, or a field path inside it, by three keys: the canonical enclosing name,
 * the field path and the module name. It resolves the reference lazily to a VariableModel through
 * VariableManager. Each Create overload fills a throwaway key object from a one-slot cache and
 * asks ReferencesManager for an equal registered instance, so equal keys normally yield one shared
 * object. Deserialized references register themselves later on the UI context. An updater
 * registered in the static constructor re-resolves elements for batches of equal references inside
 * a VariableManager read transaction.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    [SerializationGuid("A7E77F81-CB8E-4565-B891-ED20A4A568F7" /* should never change */)]
    [DebuggerDisplay("VariableModelReference : fn = {EnclosingGlobalOrSelfIdentifier.EscapedValue}, Element = {Element}, IsResolved = {IsResolved}")]
    public sealed class VariableModelReference : DeferredReference<VariableModel>, IEquatable<VariableModelReference>, IModuleScopedReference
    {
        /// <summary>
        /// Cached hash. 0 means it has not been computed yet, which is why CreateHashCode never
        /// returns 0.
        /// </summary>
        private int m_Hashcode;
        /// <summary>
        /// The key fields start non-null because CreateHashCode dereferences all three. An instance
        /// from the parameterless constructor can therefore be hashed without throwing.
        /// </summary>
        private ICompoundIdentifier m_EnclosingGlobalOrSelfIdentifier = CanonicalCompoundIdentifier.Empty;
        private string m_FieldPath = string.Empty;
        private string m_ModuleName = string.Empty;

        public VariableModelReference()
        {
        }


        /// <summary>
        /// The same string keys the updater that the static constructor registers with
        /// ReferencesManager.
        /// </summary>
        public override string Id
        {
            get { return typeof (VariableModelReference).FullName; /* returned many times, should never change */ }
        }

        /// <summary>
        /// Gets the module-level unique variable name.
        /// </summary>
        public ICompoundIdentifier EnclosingGlobalOrSelfIdentifier
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_EnclosingGlobalOrSelfIdentifier; }
            private set { DoPropertyChange(ref m_EnclosingGlobalOrSelfIdentifier, "EnclosingGlobalOrSelfIdentifier", value); }
        }

        public string FieldPath
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_FieldPath; }
            private set { DoPropertyChange(ref m_FieldPath, "FieldPath", value); }
        }

        public string ModuleName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return m_ModuleName; }
            private set { DoPropertyChange(ref m_ModuleName, "ModuleName", value); }
        }

        /// <summary>
        /// The key name is the canonical full name of the variable's parent-or-self. The sub path
        /// is appended directly to x's own field path with no separator added: field path P plus
        /// sub path S keys as PS. A null module name is keyed as empty.
        /// </summary>
        public static VariableModelReference Create(VariableModel x, string escapedSubPath = "")
        {
            var fileName = x.FieldPath;
            if (string.IsNullOrEmpty(fileName))
                fileName = escapedSubPath;
            else
                fileName = fileName + escapedSubPath;

            var temp = GetCreateDummy(x.VariableParentOrSelf.FullNameIdentifier.CanonicalForm, fileName, x.ModuleName ?? string.Empty, null);
            // If an equal reference is already registered, that one is returned and the dummy goes
            // back to the cache. Otherwise the dummy itself has become the registered instance and
            // must not be recycled, or the next GetCreateDummy would overwrite a live reference's
            // keys.
            var result = ReferencesManager.GetExistingOrRegisterNew<VariableModelReference, VariableModel>(temp, out var createdNew);
            if (!createdNew)
                RecycleDummy(temp);

            // The element is looked up only when the shared instance has none yet.
            // VariableManager's result is stored as it is.
            if (result.Element == null)
                result.SetElement(VariableManager.Current.Get(result));

            return result;
        }

        /// <summary>
        /// Works like the overload above, but starts from an existing reference's keys. It keeps
        /// the enclosing identifier and module and extends the field path.
        /// </summary>
        public static VariableModelReference Create(VariableModelReference x, string escapedSubPath = "")
        {
            var fileName = x.FieldPath;
            if (string.IsNullOrEmpty(fileName))
                fileName = escapedSubPath;
            else
                fileName = fileName + escapedSubPath;

            var temp = GetCreateDummy(x.m_EnclosingGlobalOrSelfIdentifier, fileName, x.ModuleName ?? string.Empty, null);
            var result = ReferencesManager.GetExistingOrRegisterNew<VariableModelReference, VariableModel>(temp, out var createdNew);
            if (!createdNew)
                RecycleDummy(temp);

            if (result.Element == null)
                result.SetElement(VariableManager.Current.Get(result));

            return result;
        }

        /// <summary>
        /// Creates a new VariableModelReference.
        /// </summary>
        /// <param name="variableFullName">module-level unique variable name.</param>
        /// <param name="fieldPathCanonicalEscaped">canonical escaped path to subfield. empty if reference is to root itself.</param>
        /// <param name="moduleName">fullname of parent module.</param>
        public static VariableModelReference Create(ICompoundIdentifier variableFullName, string fieldPathCanonicalEscaped, string moduleName)
        {
            // The arguments are checked before a dummy is taken, because CreateHashCode would fail
            // on a null key.
            if (variableFullName == null || fieldPathCanonicalEscaped == null || moduleName == null) ThrowArgumentNull();

            var temp = GetCreateDummy(variableFullName, fieldPathCanonicalEscaped, moduleName, null);
            var result = ReferencesManager.GetExistingOrRegisterNew<VariableModelReference, VariableModel>(temp, out var createdNew);
            if (!createdNew)
                RecycleDummy(temp);

            if (result.Element == null)
                result.SetElement(VariableManager.Current.Get(result));

            return result;
        }

        [Obsolete]
        public static VariableModelReference Create(string variableFullNameEscaped, string fieldPath, string moduleName)
        {
            if (variableFullNameEscaped == null || fieldPath == null || moduleName == null) ThrowArgumentNull();

            // The escaped name is parsed into a canonical identifier, so it keys the same way as
            // references built from identifiers.
            return Create(ParseNameFast(variableFullNameEscaped), fieldPath, moduleName);
        }

        [Obsolete]
        public static VariableModelReference Create(string variableFullNameEscaped, string moduleName)
        {
            // Shorthand for a reference to the variable itself, with an empty field path.
            return Create(variableFullNameEscaped, string.Empty, moduleName);
        }

        /// <summary>
        /// Looks up without registering. The dummy serves only as a search key and goes back to the
        /// cache whatever the outcome.
        /// </summary>
        public static bool TryGetExisting(VariableModel x, out VariableModelReference existing)
        {
            var dummy = GetCreateDummy(x.VariableParentOrSelf.FullNameIdentifier.CanonicalForm, x.FieldPath, x.ModuleName ?? string.Empty, null);
            var success = ReferencesManager.TryGetExisting<VariableModelReference, VariableModel>(dummy, out existing);
            RecycleDummy(dummy);
            return success;
        }


        private static void ThrowArgumentNull()
        {
            throw new ArgumentNullException();
        }

        /// <summary>
        /// One-slot cache holding a spare key object, so a lookup need not allocate each time.
        /// </summary>
        private static VariableModelReference m_DummyReference;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static VariableModelReference GetCreateDummy(ICompoundIdentifier sharkVariable, string fieldPath, string moduleName, VariableModel element)
        {
            // Interlocked.Exchange takes the cached instance and empties the slot in one step, so
            // two threads cannot receive the same dummy; a thread that finds the slot empty
            // allocates a new one. The backing fields are written directly rather than through the
            // private setters, and the hash is computed up front for the lookup.
            var dummy = Interlocked.Exchange(ref m_DummyReference, null) ?? new VariableModelReference();
            dummy.m_EnclosingGlobalOrSelfIdentifier = sharkVariable;
            dummy.m_FieldPath = fieldPath;
            dummy.m_ModuleName = moduleName;
            dummy.m_Element = element;

            dummy.m_Hashcode = CreateHashCode(sharkVariable, fieldPath, moduleName);
            return dummy;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RecycleDummy(VariableModelReference dummy)
        {
            // Clearing the element stops the cached dummy from keeping a model reachable.
            // Recycling replaces whatever instance sits in the slot.
            dummy.m_Element = null;
            m_DummyReference = dummy;
        }

        internal void SetElement(VariableModel element)
        {
            Element = element;
        }

        /// <summary>
        /// Appends each segment in turn and interns every intermediate reference. For path {p, q}
        /// the result is keyed by FieldPath + p + q, and an empty array returns this.
        /// </summary>
        public VariableModelReference CreateSubPath(params string[] path)
        {
            var result = this;
            for (int i = 0; i < path.Length; ++i) result = Create(result, path[i]);
            return result;
        }

        public override int GetHashCode()
        {
            // A stored 0 means unset. The value is then computed from the three keys and cached.
            var hc = m_Hashcode;
            if (hc == 0)
                m_Hashcode = hc = CreateHashCode(EnclosingGlobalOrSelfIdentifier, FieldPath, ModuleName);

            return hc;
        }

        private static int CreateHashCode(ICompoundIdentifier enclosingGlobalOrSelfIdentifier, string fieldPath, string moduleName)
        {
            unchecked
            {
                // Field path and module are lower-cased before hashing, in line with the
                // case-insensitive comparisons in Equals. A XOR result of 0 is bumped to 1 so it
                // cannot be mistaken for the unset marker.
                var hc = enclosingGlobalOrSelfIdentifier.GetHashCode() ^ fieldPath.ToLowerInvariant().GetHashCode() ^ moduleName.ToLowerInvariant().GetHashCode();
                if (hc == 0) ++hc;
                return hc;
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VariableModelReference);
        }

        public bool Equals(VariableModelReference other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (other == null) return false;
            var e1 = this.Element;
            var e2 = other.Element;
            // When exactly one side has a resolved element, the keys are compared: hash first as a
            // quick reject, then identifier, then field path and module ignoring case. When both
            // have elements they must be the same object. When neither has one, the keys are
            // compared the same way.
            if (e2 != null != (e1 != null))
                return GetHashCode() == other.GetHashCode() && EnclosingGlobalOrSelfIdentifier.Equals(other.EnclosingGlobalOrSelfIdentifier) && string.Equals(FieldPath, other.FieldPath, StringComparison.InvariantCultureIgnoreCase) && string.Equals(ModuleName, other.ModuleName, StringComparison.InvariantCultureIgnoreCase);
            return ReferenceEquals(e1, e2) && (e1 != null || GetHashCode() == other.GetHashCode() && EnclosingGlobalOrSelfIdentifier.Equals(other.EnclosingGlobalOrSelfIdentifier) && string.Equals(FieldPath, other.FieldPath, StringComparison.InvariantCultureIgnoreCase) && string.Equals(ModuleName, other.ModuleName, StringComparison.InvariantCultureIgnoreCase));
        }

        public override object Clone()
        {
            // Cloning returns the registered equal instance, registering this one if there is
            // none, rather than building a new copy.
            return ReferencesManager.GetExistingOrRegisterNew<VariableModelReference, VariableModel>(this, out var createdNew);
        }

        private static CanonicalCompoundIdentifier ParseNameFast(string fullnameEscaped)
        {
            // Blank input maps to the empty identifier. A case-preserving parse is reduced to its
            // canonical form, and any other non-canonical result is wrapped as a one-part
            // canonical identifier.
            if (string.IsNullOrWhiteSpace(fullnameEscaped)) return CanonicalCompoundIdentifier.Empty;

            var parsed = IdentifierHelpers.Parse(fullnameEscaped);
            var cpId = parsed as CasePreservingCompoundIdentifier;
            if (cpId != null) parsed = cpId.CanonicalForm;

            return parsed as CanonicalCompoundIdentifier ?? CanonicalCompoundIdentifier.Create(new[] { parsed }, false);
        }


        protected override void WriteTo(IWriter writer)
        {
            // Only the three keys are persisted. The element is resolved again after reading.
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "var", EnclosingGlobalOrSelfIdentifier.EscapedValue, string.Empty);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "field", FieldPath, string.Empty);
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "module", ModuleName, string.Empty);
        }

        protected override void ReadFrom(IReader reader)
        {
            var varName = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "var", string.Empty);
            this.EnclosingGlobalOrSelfIdentifier = ParseNameFast(varName);

            var fieldName = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "field", string.Empty);
            // A field path of "." is read as empty, which means the variable itself.
            if (fieldName == ".") fieldName = string.Empty;
            this.FieldPath = fieldName;
            this.ModuleName = StringHelper.InternSafe(reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "module", string.Empty));

            // Registration and element lookup are posted to the UI context, so this call itself
            // leaves Element unresolved.
            GlobalContext.UIContext.PostInContext(RegisterNewReferenceCallback, this);
        }

        private static void RegisterNewReferenceCallback(object state)
        {
            // Registers the deserialized instance. If an equal one is already registered, that
            // instance's element is used, resolved first if missing, and copied onto self. Self
            // thus shares the element even when it is not the registered instance.
            var self = (VariableModelReference)state;
            ReferencesManager.RegisterNew<VariableModelReference, VariableModel>(self, out var existing);
            var newElement = existing ?? self;
            if (newElement.Element == null) newElement.Element = VariableManager.Current.Get(newElement);
            self.Element = newElement.Element;
        }

        public override string ToString()
        {
            // Gives the identifier's value followed by the field path when the path is not blank,
            // or null when there is no identifier.
            if (m_EnclosingGlobalOrSelfIdentifier == null) return null;
            var result = ((IIdentifier)m_EnclosingGlobalOrSelfIdentifier).Value;
            if (!string.IsNullOrWhiteSpace(FieldPath)) return result + FieldPath;
            return result;
        }


        #region Updater

        /// <summary>
        /// Holds a VariableManager read transaction for one update pass and records the manager's
        /// build id at its start.
        /// </summary>
        private class VariableModelReferenceUpdateState : IDisposable
        {
            private IDisposable m_VariableManagerTransaction;
            public int BuildId { get; private set; }

            public VariableModelReferenceUpdateState()
            {
                VariableManager vm;
                m_VariableManagerTransaction = (vm = VariableManager.Current).CreateReadTransaction();
                BuildId = vm.BuildId;
            }

            void IDisposable.Dispose()
            {
                m_VariableManagerTransaction?.Dispose();
                m_VariableManagerTransaction = null;
            }
        }

        static VariableModelReference()
        {
            // Gives ReferencesManager a factory for the per-pass state and the batch callback,
            // keyed by the same string that Id returns.
            ReferencesManager.RegisterUpdater(typeof (VariableModelReference).FullName, () => new VariableModelReferenceUpdateState(), VariableModelReferenceUpdater);
        }

        private static void VariableModelReferenceUpdater(object state, object first, object[] references, int referenceCount)
        {
            // Resolves once from the first reference and applies the result to the whole batch.
            var buildId = ((VariableModelReferenceUpdateState)state).BuildId;
            var st = (VariableModelReference)first;
            var newElement = st.Element;
            // The current element is reused only if it exists, carries the build id recorded in
            // the state and still has this field path. For example, an element from build 7 is
            // re-resolved when the state recorded build 8.
            if (newElement == null || newElement.BuildId != buildId || st.FieldPath != newElement.FieldPath)
            {
                // An unknown module name leaves module at its default, and the lookup proceeds
                // with it. Get_NeedsLock runs under the read transaction that the state opened.
                TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(st.ModuleName, out ItemReference module);
                newElement = VariableManager.Current.Get_NeedsLock(module, st);
            }

            // Only the first referenceCount entries are touched, and entries that are not
            // VariableModelReference are skipped.
            for (int i = 0; i < referenceCount; ++i)
            {
                var vmr = references[i] as VariableModelReference;
                vmr?.SetElement(newElement);
            }
        }

        #endregion
    }
}
