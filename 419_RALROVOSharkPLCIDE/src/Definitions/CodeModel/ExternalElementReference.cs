using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
    /// <summary>
    /// A reference from a code unit (the using item) to a library element of a module, written from its
    /// callers (the FBD editor's calls and ports, the refactorings, the metadata lookups): it wraps
    /// the <see cref="LibraryElementReference"/> by full name and module, which it resolves through,
    /// and remembers the item that uses the element.
    /// </summary>
    [SerializationGuid("0C5E2B7D-8A14-4F36-9E2B-3D7A61C4F58E" /* should never change */)]
    [DebuggerDisplay("ExternalElementReference : fn = {FullNameEscaped}, module = {ModuleName}, Element = {Element}")]
    public sealed class ExternalElementReference : DeferredReference, IEquatable<ExternalElementReference>
    {
        private const string SerializationNamespace = "http://dev.jalmedor.eu/shark-ide-2";

        private LibraryElementReference m_Reference;
        private ItemReference m_Using;

        public ExternalElementReference()
        {
        }

        /// <summary>The referenced element by full name and module.</summary>
        public LibraryElementReference Reference
        {
            get { return m_Reference; }
            private set { DoPropertyChange(ref m_Reference, nameof(Reference), value); }
        }

        /// <summary>The item (code unit or module) that uses the element.</summary>
        public ItemReference Using => m_Using;

        public ICompoundIdentifier FullNameIdentifier => m_Reference?.FullNameIdentifier ?? CanonicalCompoundIdentifier.Empty;

        public string FullNameEscaped => m_Reference?.FullNameEscaped;

        public string Name => m_Reference?.Name ?? string.Empty;

        public string ModuleName => m_Reference?.ModuleName ?? string.Empty;

        public static ExternalElementReference Create(Item usingItem, LibraryElementReference reference)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            return new ExternalElementReference
            {
                m_Using = usingItem?.GetRef(),
                m_Reference = reference,
                Element = reference.Element,
            };
        }

        /// <summary>The same element, used by another item (and, when named, in another module).</summary>
        public static ExternalElementReference Create(Item usingItem, ExternalElementReference reference, string moduleName = null)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            return Create(usingItem, string.IsNullOrEmpty(moduleName)
                ? reference.Reference
                : LibraryElementReference.Create(reference.FullNameIdentifier, moduleName));
        }

        public static ExternalElementReference Create(Item usingItem, ICompoundIdentifier fullName, string moduleName)
        {
            return Create(usingItem, LibraryElementReference.Create(fullName, moduleName ?? string.Empty));
        }

        internal override void UpdateReference(CompoundTable table, ConcurrentDictionary<string, object> computedValues)
        {
            if (m_Reference == null)
                return;
            m_Reference.UpdateReference(table, computedValues);
            Element = m_Reference.Element;
        }

        public override int GetHashCode()
        {
            return m_Reference?.GetHashCode() ?? 0;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ExternalElementReference);
        }

        /// <summary>Equal when naming the same element in the same module.</summary>
        public bool Equals(ExternalElementReference other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (other is null) return false;
            return Equals(m_Reference, other.m_Reference);
        }

        public override object Clone()
        {
            return new ExternalElementReference { m_Using = m_Using, m_Reference = m_Reference, Element = Element };
        }

        protected override void WriteTo(IWriter writer)
        {
            writer.WriteObject(SerializationNamespace, "reference", m_Reference);
            writer.WriteObject(SerializationNamespace, "using", m_Using);
        }

        protected override void ReadFrom(IReader reader)
        {
            Reference = reader.ReadObject<LibraryElementReference>(SerializationNamespace, "reference");
            Element = m_Reference?.Element;
            m_Using = reader.ReadObject<ItemReference>(SerializationNamespace, "using");
        }

        public override string ToString()
        {
            return m_Reference?.ToString();
        }
    }
}
