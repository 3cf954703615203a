/*
 * Collects definition metadata per type id and global metadata while modules register, then
 * freezes it all once a ModulesChanged event arrives with a false payload. That event initializes
 * every registered part, merges the global chunks into GlobalMetadata and exposes their property
 * definitions as Properties. After that point lookups are allowed: GetDefinition resolves an
 * object to a cached Definition, building one on first use from the object's ordered list of type
 * keys. Every lookup before initialization throws InvalidOperationException, so registration has
 * to finish before the event fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;

namespace RALROVO.ApplicationModel.Infrastructure.Document
{
    /// <summary>
    /// Parastone, že sa budú v modroch registrovať inštancie modelov s tým istým definičným typom a skôr sa inicializuje a pridá
    /// ten nastaršie registrovaný. Neskoršie registrované sa nebudú už používať.
    /// </summary>
    [InheritedExport]
    public class DefinitionManager
    {
        /// <summary>
        /// Parts keyed by type id, filled through AddMetadataForItem; the empty key holds the root
        /// part added in the constructor.
        /// </summary>
        private readonly IDictionary<string, Definition> m_DefinitionParts = new Dictionary<string, Definition>();
        /// <summary>
        /// Cache of compound definitions keyed by the first type key of an object; inserts happen
        /// under a lock on this table.
        /// </summary>
        private readonly IDictionary m_Definitions = new Hashtable(1000);
        /// <summary>
        /// Global chunks from AddGlobalMetadata, merged only once, when initialization runs.
        /// </summary>
        private readonly IList<DefinitionChunk> m_GlobalMetadata = new List<DefinitionChunk>();

        /// <summary>
        /// baseline item za stav - default implement. Všetko deriv.: ItemState
        /// </summary>
        protected DefinitionManager()
        {
            // The empty key matches the last key GetTypes yields for every object.
            m_DefinitionParts.Add(string.Empty, new Definition());
            // The filter lets the handler run only for a false payload while still uninitialized,
            // and it is marshalled to the UI thread.
            m_ModulesChanged =
                ApplicationEvents.ModulesChangedEvent.Subscribe(
                    x =>
                        {
                            if (m_Initialized)
                            {
                                throw new NotSupportedException();
                            }

                            // Parts are initialized before the flag is set, so no lookup can see a
                            // half-initialized part.
                            foreach (var dp in m_DefinitionParts.Values)
                            {
                                dp.Initialize();
                            }

                            GlobalMetadata = DefinitionChunk.Merge(m_GlobalMetadata).LocalMetadata;
                            // When the merged metadata has no PropertyDefinitionBase category,
                            // Properties is empty.
                            object[] globalProperties;
                            Properties = GlobalMetadata.TryGetValue(typeof(PropertyDefinitionBase).ToString(), out globalProperties)
                                ? globalProperties.OfType<PropertyDefinitionBase>()
                                : Enumerable.Empty<PropertyDefinitionBase>();
                            // From here on GetDefinition, GetDefinitionPart and
                            // GetCreateCompoundDefinition stop throwing InvalidOperationException.
                            m_Initialized = true;

                            TraceManager.Get(typeof(DefinitionManager), new[] { "onmodulechange", "event", "handler", "debug" }).TraceInformation(this.ToString());
                        },
                    Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread,
                    x => x == false && m_Initialized == false);
        }

        /// <summary>
        /// Resolved lazily on first access from the first DefinitionManager export in the global
        /// container.
        /// </summary>
        public static DefinitionManager Current
        {
            get
            {
                return m_Current.Value;
            }
        }

        public IDictionary<string, object[]> GlobalMetadata { get; private set; }

        public IEnumerable<PropertyDefinitionBase> Properties { get; private set; }

        private bool m_Initialized = false;

        public bool Initialized
        {
            get
            {
                return m_Initialized;
            }
        }

        private readonly IDisposable m_ModulesChanged;

        /// <summary>
        /// The part is created on first use, so even a null metadata chunk leaves an empty part
        /// registered under that id.
        /// </summary>
        internal void AddMetadataForItem(string typeid, DefinitionChunk metadata)
        {
            var def = m_DefinitionParts.GetCreate(
                typeid,
                () =>
                {
                    var d = new Definition();
                    return d;
                });

            if (metadata != null)
            {
                def.MetadataDefinitions.Add(metadata);
            }
        }

        internal void AddMetadataForItem(string typeid, IDefinitionChunk metadata)
        {
            this.AddMetadataForItem(typeid, DefinitionChunk.Create(metadata));
        }

        internal void AddGlobalMetadata(IDefinitionChunk metadata)
        {
            m_GlobalMetadata.Add(DefinitionChunk.Create(metadata));
        }

        /// <summary>
        /// Returns null for an id that has no registered part.
        /// </summary>
        internal Definition GetDefinitionPart(string TypeId)
        {
            if (!m_Initialized)
            {
                throw new InvalidOperationException();
            }

            if (TypeId == null)
            {
                throw new InvalidOperationException();
            }

            Definition ret;
            m_DefinitionParts.TryGetValue(TypeId, out ret);
            return ret;
        }

        /// <summary>
        /// Looks up the cache by TypeId for typed objects and by runtime full name for others, and
        /// builds a compound definition on a miss.
        /// </summary>
        public Definition GetDefinition(object o)
        {
            return o is ITypedById
                       ? (this.GetDefinition(((ITypedById)o).TypeId) ?? this.GetCreateCompoundDefinition(this.GetTypes(o)))
                       : GetDefinition(o.GetType().FullName) ?? this.GetCreateCompoundDefinition(this.GetTypes(o));
        }

        /// <summary>
        /// The checks run in order, so an object that is both a command prototype and a property
        /// definition falls into the command prototype category. Any other object falls back to its
        /// runtime type name.
        /// </summary>
        protected internal virtual string GetCategory(IDefinitionChunk o)
        {
            if (o is ICommandPrototype)
            {
                return typeof(ICommandPrototype).ToString();
            }

            if (o is PropertyDefinitionBase)
            {
                return typeof(PropertyDefinitionBase).ToString();
            }

            if (o is SimplePropertyGridPart)
            {
                return typeof(SimplePropertyGridPart).ToString();
            }

            return o.GetType().ToString();
        }

        /// <summary>
        /// Asks GetCreate for each of four category keys, supplying a factory that yields an empty
        /// array typed to that category.
        /// </summary>
        protected internal virtual void SetEmptyCategories(IDictionary<string, object[]> metadata)
        {
            metadata.GetCreate(typeof(PropertyDefinitionBase).ToString(), () => { PropertyDefinitionBase[] o = { }; return o; });
            metadata.GetCreate(typeof(ICommandPrototype).ToString(), () => { ICommandPrototype[] o = { }; return o; });
            metadata.GetCreate(typeof(SimplePropertyGridPart).ToString(), () => { SimplePropertyGridPart[] o = { }; return o; });
            metadata.GetCreate(typeof(MetadataDefinition).ToString(), () => { MetadataDefinition[] o = { }; return o; });
        }

        /// <summary>
        /// Yields keys from most to least specific. For a class Foo deriving from Bar and
        /// implementing IBaz, it yields the TypeId if any, then Foo, IBaz, Bar, System.Object, and
        /// finally the empty key.
        /// </summary>
        private IEnumerable<string> GetTypes(object target)
        {
            if (target is ITypedById)
            {
                yield return ((ITypedById)target).TypeId;
            }

            var type = target.GetType();
            yield return type.FullName;
            if (type.IsClass)
            {
                foreach (var t in type.GetInterfaces())
                {
                    yield return t.FullName;
                }
            }

            type = type.BaseType;
            while (type != null)
            {
                yield return type.FullName;
                type = type.BaseType;
            }

            yield return string.Empty;
        }

        /// <summary>
        /// A Hashtable indexer returns null for a missing key, so a miss here yields null. A typed
        /// object with a null TypeId throws ArgumentNullException.
        /// </summary>
        private Definition GetDefinition(string TypeId)
        {
            if (!m_Initialized)
            {
                throw new InvalidOperationException();
            }

            if (TypeId == null)
            {
                throw new ArgumentNullException();
            }

            return (Definition)m_Definitions[TypeId];
        }

        private Definition GetCreateCompoundDefinition(IEnumerable<string> types)
        {
            if (!m_Initialized)
            {
                throw new InvalidOperationException();
            }

            if (types == null)
            {
                throw new ArgumentNullException();
            }

            lock (m_Definitions)
            {
                // The list always has at least the full name and the empty key, so t[0] exists.
                var t = types.ToArray();
                // The check is repeated under the lock so that two threads missing at once store
                // only one definition.
                if (m_Definitions.Contains(t[0]))
                {
                    return GetDefinition(t[0]);
                }

                var def = new Definition(t);
                m_Definitions.Add(t[0], def);
                return def;
            }
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode runs the factory only once, and First throws if no
        /// export is registered.
        /// </summary>
        private static Lazy<DefinitionManager> m_Current = new Lazy<DefinitionManager>(() => GlobalContext.Container.GetExports<DefinitionManager>().First().Value);

        /// <summary>
        /// Prints each part as its key and value in brackets, one part after another.
        /// </summary>
        public override string ToString()
        {
            return string.Join(
                Environment.NewLine,
                m_DefinitionParts.Select(x => string.Format("[{0}{1}{2}]", x.Key, Environment.NewLine, x.Value)));
        }
    }
}
