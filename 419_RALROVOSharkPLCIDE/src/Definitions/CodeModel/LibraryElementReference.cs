using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// A deferred reference to a library element (a type, variable, program, function…) by its full
    /// name within a module; written from its callers, after <see cref="VariableModelReference"/>:
    /// equal references are shared through the references manager, and the element is looked up again
    /// in the table of all modules whenever the compiled libraries change.
    /// </summary>
    [SerializationGuid("5F0B3E8C-9D61-4B7A-A2C4-71E5D0F3B6A9" /* should never change */)]
    [DebuggerDisplay("LibraryElementReference : fn = {FullNameEscaped}, module = {ModuleName}, Element = {Element}, IsResolved = {IsResolved}")]
    public sealed class LibraryElementReference : DeferredReference, IEquatable<LibraryElementReference>, IModuleScopedReference
    {
        private const string SerializationNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        private int m_Hashcode;
        private ICompoundIdentifier m_FullNameIdentifier = CanonicalCompoundIdentifier.Empty;
        private string m_ModuleName = string.Empty;

        public LibraryElementReference()
        {
        }

        #region Properties

        /// <summary>The element's full name (namespaces and name).</summary>
        public ICompoundIdentifier FullNameIdentifier
        {
            get { return m_FullNameIdentifier; }
            private set { DoPropertyChange(ref m_FullNameIdentifier, nameof(FullNameIdentifier), value); }
        }

        public string FullNameEscaped => m_FullNameIdentifier?.EscapedValue;

        /// <summary>The parts of the full name, plain.</summary>
        public string[] FullNameArray => m_FullNameIdentifier == null ? new string[0] : m_FullNameIdentifier.Select(x => x.Value).ToArray();

        /// <summary>The element's own name (the last part of the full name), plain.</summary>
        public string Name => m_FullNameIdentifier == null || m_FullNameIdentifier.Count == 0 ? string.Empty : m_FullNameIdentifier[m_FullNameIdentifier.Count - 1].Value;

        /// <summary>The name of the module (library) the element is declared in.</summary>
        public string ModuleName
        {
            get { return m_ModuleName; }
            private set { DoPropertyChange(ref m_ModuleName, nameof(ModuleName), value); }
        }

        #endregion

        #region Create

        public static LibraryElementReference Create(LibraryElement element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            var result = Create(element.FullNameIdentifier, element.Library?.Name ?? string.Empty, element);
            return result;
        }

        public static LibraryElementReference Create(ICompoundIdentifier fullName, string moduleName)
        {
            return Create(fullName, moduleName, null);
        }

        public static LibraryElementReference Create(string fullNameEscaped, string moduleName)
        {
            if (fullNameEscaped == null)
                throw new ArgumentNullException(nameof(fullNameEscaped));

            return Create(ParseName(fullNameEscaped), moduleName, null);
        }

        /// <summary>A reference by full name alone: the element is looked up in every module.</summary>
        public static LibraryElementReference Create(string fullNameEscaped)
        {
            return Create(fullNameEscaped, string.Empty);
        }

        private static LibraryElementReference Create(ICompoundIdentifier fullName, string moduleName, LibraryElement element)
        {
            if (fullName == null)
                throw new ArgumentNullException(nameof(fullName));

            var temp = new LibraryElementReference
            {
                m_FullNameIdentifier = fullName,
                m_ModuleName = StringHelper.InternSafe(moduleName ?? string.Empty)
            };
            var result = ReferencesManager.GetExistingOrRegisterNew<LibraryElementReference, LibraryElement>(temp, out var createdNew);

            if (result.Element == null)
            {
                if (element != null)
                    result.Element = element;
                else
                    result.UpdateReference(TypeManager.Current.AllModulesTable, new ConcurrentDictionary<string, object>());
            }

            return result;
        }

        /// <summary>Only looks the reference up; it is never registered.</summary>
        public static bool TryGetExisting(LibraryElement element, out LibraryElementReference existing)
        {
            var dummy = new LibraryElementReference
            {
                m_FullNameIdentifier = element.FullNameIdentifier,
                m_ModuleName = element.Library?.Name ?? string.Empty
            };
            return ReferencesManager.TryGetExisting<LibraryElementReference, LibraryElement>(dummy, out existing);
        }

        private static ICompoundIdentifier ParseName(string fullNameEscaped)
        {
            if (string.IsNullOrWhiteSpace(fullNameEscaped))
                return CanonicalCompoundIdentifier.Empty;

            var parsed = IdentifierHelpers.Parse(fullNameEscaped);
            return parsed as ICompoundIdentifier ?? CasePreservingCompoundIdentifier.Create(new[] { parsed }, false);
        }

        #endregion

        #region DeferredReference

        /// <summary>
        /// Looks the element up by its full name in its module's namespace, or, with no module named
        /// or found, anywhere in the table; the result is kept in computedValues for the references
        /// updated in the same pass.
        /// </summary>
        internal override void UpdateReference(CompoundTable table, ConcurrentDictionary<string, object> computedValues)
        {
            if (table == null || m_FullNameIdentifier == null)
            {
                Element = null;
                return;
            }

            var key = m_ModuleName + "|" + m_FullNameIdentifier.CanonicalForm.EscapedValue;
            Element = (LibraryElement)computedValues.GetOrAdd(key, _ =>
            {
                var module = string.IsNullOrEmpty(m_ModuleName)
                    ? null
                    : TypeManager.Current.Modules.FirstOrDefault(m => string.Equals(m.Name, m_ModuleName, StringComparison.InvariantCultureIgnoreCase));
                return module != null
                    ? table.FindAny(module.DefaultNamespace, m_FullNameIdentifier)
                    : table.FindAny(SymbolTable.DefaultScopes, m_FullNameIdentifier);
            });
        }

        #endregion

        #region Equality

        public override int GetHashCode()
        {
            var hc = m_Hashcode;
            if (hc == 0)
            {
                unchecked
                {
                    hc = m_FullNameIdentifier.CanonicalForm.GetHashCode() ^ (m_ModuleName ?? string.Empty).ToLowerInvariant().GetHashCode();
                }
                if (hc == 0) ++hc;
                m_Hashcode = hc;
            }
            return hc;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LibraryElementReference);
        }

        /// <summary>Equal when naming the same element (case-insensitively) in the same module.</summary>
        public bool Equals(LibraryElementReference other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (other is null) return false;
            return GetHashCode() == other.GetHashCode()
                   && m_FullNameIdentifier.CanonicalForm.Equals(other.m_FullNameIdentifier.CanonicalForm)
                   && string.Equals(m_ModuleName, other.m_ModuleName, StringComparison.InvariantCultureIgnoreCase);
        }

        public override object Clone()
        {
            return ReferencesManager.GetExistingOrRegisterNew<LibraryElementReference, LibraryElement>(this, out var createdNew);
        }

        #endregion

        #region Serialization

        protected override void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(SerializationNamespace, "name", FullNameEscaped, string.Empty);
            writer.WriteValueAsAttribute(SerializationNamespace, "module", ModuleName, string.Empty);
        }

        protected override void ReadFrom(IReader reader)
        {
            FullNameIdentifier = ParseName(reader.ReadValueAsAttribute(SerializationNamespace, "name", string.Empty));
            ModuleName = StringHelper.InternSafe(reader.ReadValueAsAttribute(SerializationNamespace, "module", string.Empty));
            m_Hashcode = 0;
        }

        #endregion

        public override string ToString()
        {
            return m_FullNameIdentifier?.OptEscapedValue;
        }
    }
}
