/*
 * Metadata is a typed parameter set tied to one module-scoped target reference. It serializes its
 * base parameters, then the target, then its properties, and its TypeId picks which reference
 * class is rebuilt on read. MetadataDocument is a concurrent dictionary from references to
 * metadata that loads from and stores to XML. On load it keys entries by their targets; on store
 * it drops entries with nothing to write and sorts the rest by target name.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Persistence.Xml;
using SerializationHelpers = RALROVO.Core.Persistence.SerializationHelpers;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    /// <summary>
    /// Debugger view shows TypeId and Target; the GUID attribute ties this class to its serialized
    /// form.
    /// </summary>
    [SerializationGuidAttribute("{3ABE230C-FAC8-4822-A859-B9D58B684260}")]
    [System.Diagnostics.DebuggerDisplay("META, type = {TypeId}, trgt = {Target},")]
    public sealed class Metadata : ItemParameters, ITypedById, IWeakReferenceHolder
    {
        /// <summary>
        /// Set only by the constructors or by ReadFrom.
        /// </summary>
        public IModuleScopedReference Target { get; private set; }

        internal Metadata(string typeid, LibraryElementReference reference) : base(typeid)
        {
            Target = reference;
        }

        /// <summary>
        /// ReadFrom depends on this fixed TypeId to rebuild a VariableModelReference rather than a
        /// LibraryElementReference.
        /// </summary>
        internal Metadata(VariableModelReference reference) : base("library.metadata.vmodel")
        {
            Target = reference;
        }

        /// <summary>
        /// Leaves Target null until ReadFrom fills it.
        /// </summary>
        public Metadata()
        {
        }

        /// <summary>
        /// Must mirror WriteTo's order: base parameters, then target, then properties. The base
        /// read supplies the TypeId that picks the reference class.
        /// </summary>
        protected override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            if (TypeId == "library.metadata.vmodel")
                Target = new VariableModelReference();
            else
                Target = new LibraryElementReference();

            ((IRalrovoSerializable)Target).ReadFrom(reader);

            PropertySerializer.ReadProperties(reader, this);
        }

        /// <summary>
        /// Target must be set and must implement IRalrovoSerializable, or the cast throws.
        /// </summary>
        protected override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            ((IRalrovoSerializable)Target).WriteTo(writer);

            PropertySerializer.WriteProperties(writer, this);
        }

        #region IWeakReferenceHolder
        private System.WeakReference m_SelfReference;

        /// <summary>
        /// Created at most once per instance: a thread that loses the CompareExchange race returns
        /// the winner's reference, so all callers share one WeakReference.
        /// </summary>
        System.WeakReference IWeakReferenceHolder.SelfRef
        {
            get
            {
                var result = m_SelfReference;
                if (result == null)
                    result = System.Threading.Interlocked.CompareExchange(ref m_SelfReference, new System.WeakReference(this), null) ?? m_SelfReference;

                return result;
            }
        }
        #endregion
    }

	/// <summary>
	/// Thread-safe map from target reference to metadata for one parent item. The IDictionary
	/// members forward to a ConcurrentDictionary.
	/// </summary>
	public class MetadataDocument : IDictionary<IModuleScopedReference, Metadata>, IPersistentDocument, IWeakReferenceHolder
    {
        /// <summary>
        /// Resolves the stored reference on each call, and returns null if no parent was given.
        /// </summary>
        public Item ParentItem
        {
            get
            {
                if (m_Parent == null)
                    return null;

                return m_Parent.Element;
            }
        }

        /// <summary>
        /// Holds a reference from GetRefSafe rather than the item itself.
        /// </summary>
        public MetadataDocument(Item parent) : this()
        {
            m_Parent = parent.GetRefSafe();
        }

        private ItemReference m_Parent;

        public ICollection<IModuleScopedReference> Keys => m_Dictionary.Keys;

        public ICollection<Metadata> Values => m_Dictionary.Values;

        public int Count => m_Dictionary.Count;

        public bool IsReadOnly => ((IDictionary<IModuleScopedReference, Metadata>)m_Dictionary).IsReadOnly;

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key; the setter adds the entry or
        /// overwrites it.
        /// </summary>
        public Metadata this[IModuleScopedReference key]
        {
            get
            {
                return m_Dictionary[key];
            }
            set
            {
                m_Dictionary[key] = value;
            }
        }

        private ConcurrentDictionary<IModuleScopedReference, Metadata> m_Dictionary = new ConcurrentDictionary<IModuleScopedReference, Metadata>();

        public MetadataDocument()
        {
        }

        /// <summary>
        /// Entries are re-keyed by their Target, so a later entry whose Target equals an earlier
        /// one overwrites it. Any exception is caught and only traced. A failure during reading
        /// leaves the old contents, and one after Clear leaves a partial set.
        /// </summary>
        public void LoadFrom(Stream documentData)
        {
            try
            {
                var loadedMetadata = (new RalrovoXmlSerializer(documentData)).ReadRoot<SerializationHelpers.PersistentList<Metadata>>(MetadataProperties.MetadataElementsNamespaceUri,
                    MetadataProperties.MetadataSectionElementName,
                    MetadataProperties.MetadataSectionNamespaceUri,
                    MetadataProperties.MetadataSectionNamespacePrefix);

                this.Clear();

                foreach (var metadata in (List<Metadata>)loadedMetadata)
                {
                    this[metadata.Target] = metadata;
                }
            }
            catch (System.Exception)
            {
                CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT.@_("Load"), GT.@_("Cannot load the metadata document for the project '{0}'"), m_Parent.GetName());
            }
        }

        public void StoreTo(Stream documentData)
        {
            var serializer = new RalrovoXmlSerializer(documentData);

            var metadataList = new List<Metadata>();
            metadataList.Capacity = this.Count;

            // Null entries and entries with no properties to write are skipped. Null or unresolved
            // targets are traced, then added like any other. The lock is needed because List is
            // not thread-safe.
            Parallel.ForEach(Values, metadata =>
            {
                if (metadata != null && PropertySerializer.HasPropertiesToWrite(metadata))
                {
                    var target = metadata.Target;
                    if (target == null || !target.IsResolved)
                    {
                        CommonTaskHelpers.EmitTrace(SharkIdeInfTraceTags.RuntimeEngine, GT.@_("Save"), "MetadataDocument.StoreTo: should skip: {0}", target.ToStringSafe());
                    }
                    lock (metadataList)
                        metadataList.Add(metadata);
                }
            });

            var sortedMetadata = new SerializationHelpers.PersistentList<Metadata>(MetadataProperties.MetadataSectionNamespaceUri, MetadataProperties.MetadataSectionNamespacePrefix);
            // Sorting restores a fixed order after the parallel collection. Library targets sort
            // by escaped full name, resolved variable models by variable name plus field path,
            // unresolved ones by the enclosing identifier, and other targets first with an empty
            // key. Ties keep the collection order.
            sortedMetadata.AddRange(metadataList.OrderBy(x =>
            {
                if (x.Target is LibraryElementReference)
                    return (x.Target as LibraryElementReference).FullNameEscaped;
                else if (x.Target is VariableModelReference)
                {
                    var variable = x.Target as VariableModelReference;
                    if (variable.IsResolved)
                        return variable.Element.VariableFullNameEscaped + variable.Element.FieldPath;
                    else
                        return variable.EnclosingGlobalOrSelfIdentifier.EscapedValue;
                }
                return "";
            }));

            serializer.WriteRoot(MetadataProperties.MetadataElementsNamespaceUri,
                MetadataProperties.MetadataSectionElementName,
                sortedMetadata);
        }

        /// <summary>
        /// If the key exists, the stored value is returned and the given value is ignored.
        /// </summary>
        public Metadata GetOrAdd(IModuleScopedReference reference, Metadata value)
        {
            return m_Dictionary.GetOrAdd(reference, value);
        }

        public bool ContainsKey(IModuleScopedReference key)
        {
            return m_Dictionary.ContainsKey(key);
        }

        /// <summary>
        /// A duplicate key throws InvalidOperationException rather than replacing the entry.
        /// </summary>
        public void Add(IModuleScopedReference key, Metadata value)
        {
            if (!m_Dictionary.TryAdd(key, value))
                throw new System.InvalidOperationException();
        }

        public bool Remove(IModuleScopedReference key)
        {
            return m_Dictionary.TryRemove(key, out _);
        }

        public bool TryGetValue(IModuleScopedReference key, out Metadata value)
        {
            return m_Dictionary.TryGetValue(key, out value);
        }

        /// <summary>
        /// Goes through the ConcurrentDictionary collection interface, which throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        public void Add(KeyValuePair<IModuleScopedReference, Metadata> item)
        {
            ((IDictionary<IModuleScopedReference, Metadata>)m_Dictionary).Add(item);
        }

        public void Clear()
        {
            m_Dictionary.Clear();
        }

        public bool Contains(KeyValuePair<IModuleScopedReference, Metadata> item)
        {
            return ((IDictionary<IModuleScopedReference, Metadata>)m_Dictionary).Contains(item);
        }

        public void CopyTo(KeyValuePair<IModuleScopedReference, Metadata>[] array, int arrayIndex)
        {
            ((IDictionary<IModuleScopedReference, Metadata>)m_Dictionary).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the entry only when both the key and the value match.
        /// </summary>
        public bool Remove(KeyValuePair<IModuleScopedReference, Metadata> item)
        {
            return ((IDictionary<IModuleScopedReference, Metadata>)m_Dictionary).Remove(item);
        }

        /// <summary>
        /// The ConcurrentDictionary enumerator tolerates concurrent changes but is not a snapshot.
        /// </summary>
        public IEnumerator<KeyValuePair<IModuleScopedReference, Metadata>> GetEnumerator()
        {
            return m_Dictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)m_Dictionary).GetEnumerator();
        }

        #region IWeakReferenceHolder
        private System.WeakReference m_SelfReference;

        /// <summary>
        /// Same lazy single-instance WeakReference pattern as in Metadata.
        /// </summary>
        System.WeakReference IWeakReferenceHolder.SelfRef
        {
            get
            {
                var result = m_SelfReference;
                if (result == null)
                    result = System.Threading.Interlocked.CompareExchange(ref m_SelfReference, new System.WeakReference(this), null) ?? m_SelfReference;

                return result;
            }
        }

        #endregion
    }
}
