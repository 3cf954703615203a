/*
 * Loads the *.slb library files from the libraries folder, orders them through a dependency graph
 * and finishes loading each one with the module parts of the libraries it depends on. The list and
 * a name-to-library map are built lazily and published without locks. A file watcher drops both on
 * any change, so the next read reloads from disk. Metadata for a module-scoped reference is found
 * through its source (a project module item, else a library), held in a static concurrent cache
 * and created on demand. Invalidate adds default entries to the project metadata documents and
 * then resets that cache on the UI context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Utility;
using System.IO;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.ApplicationModel.Infrastructure;
using System.Threading;
using RALROVO.Core.Logging;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
	/// <summary>
	/// Exported through the container; Current asks the container once, on first access, and Lazy's
	/// default mode makes concurrent first calls share that one result.
	/// </summary>
	[InheritedExport]
    public class LibraryManager
    {
        #region Singleton Helpers

        private static Lazy<LibraryManager> m_Current = new Lazy<LibraryManager>(() => {
            return GlobalContext.Container.GetExportedValue<LibraryManager>();
        });

        public static LibraryManager Current
        { get { return m_Current.Value; } }

        #endregion

        private FileSystemWatcher m_LibraryChangeWatcher;

        /// <summary>
        /// The watcher exists only if the folder exists at construction, so a folder created later
        /// is not watched. This constructor also replaces the static metadata cache shared by all
        /// instances.
        /// </summary>
        protected LibraryManager()
        {
            if (Directory.Exists(PathNames.LibrariesPath.FullName))
            {
                m_LibraryChangeWatcher = new FileSystemWatcher(PathNames.LibrariesPath.FullName, "*.slb");
                m_LibraryChangeWatcher.Changed += m_LibraryChangeWatcher_Event;
                m_LibraryChangeWatcher.Created += m_LibraryChangeWatcher_Event;
                m_LibraryChangeWatcher.Deleted += m_LibraryChangeWatcher_Event;
                // A rename also clears the cached libraries, just as a change, create or delete
                // does.
                m_LibraryChangeWatcher.Renamed += m_LibraryChangeWatcher_Event2;
                m_LibraryChangeWatcher.EnableRaisingEvents = true;
            }

            m_MetadataCache = new ConcurrentDictionary<IModuleScopedReference, Metadata>();
        }

        /// <summary>
        /// Files that fail to load (null) are dropped, and only the first library per ModuleName is
        /// kept. An edge runs from dependency to dependent, and only for dependencies found among
        /// the loaded libraries. A library that gains no edge seeds GetOrdering, whose sequence
        /// sets the order in which FinishLoading runs. Example: A depends on B and on an absent C,
        /// and B has none. The only edge is B to A, the seed list is [B], and A finishes with B's
        /// module parts only.
        /// </summary>
        private static IEnumerable<Library> LoadLibraries()
        {
            if (Directory.Exists(PathNames.LibrariesPath.FullName))
            {
                var libList = PathNames.LibrariesPath.EnumerateFiles("*.slb").Select(file => Library.LoadFrom(file)).Where(lib => lib != null).ToList();

                var dependencyGraph = new DependencyGraph<Library>();
                var unresolved = new List<Library>();

                // If two library files report the same ModuleName, the first one found is kept
                // and later duplicates are ignored.
                var libDict = libList.GroupBy(lib => lib.ModuleName).ToDictionary(g => g.Key, g => g.First());
                foreach (var lib in libDict.Values)
                {
                    // Set only when AddEdge reports success, so a library whose edges were all
                    // rejected is still treated as a seed.
                    bool hasDependency = false;
                    foreach (var depRef in lib.Dependencies)
                    {
                        if (libDict.ContainsKey(depRef.ModuleRef))
                        {
                            if (dependencyGraph.AddEdge(libDict[depRef.ModuleRef], lib))
                                hasDependency = true;
                        }
                    }

                    if (!hasDependency)
                        unresolved.Add(lib);
                }
                    
                // Libraries whose FinishLoading returns null are left out of the returned
                // read-only list.
                return dependencyGraph.GetOrdering(unresolved.ToArray())
                    .Select(lib => lib.FinishLoading(lib.Dependencies.Where(dep => libDict.ContainsKey(dep.ModuleRef)).SelectMany(dep => libDict[dep.ModuleRef].ModuleParts).ToArray())).Where(lib => lib != null).ToList().AsReadOnly();
            }
            else
                return Array.Empty<Library>();
        }

        /// <summary>
        /// Null means not loaded yet, or cleared by the watcher.
        /// </summary>
        private IEnumerable<Library> m_LibrariesInt;

        private Dictionary<string, Library> m_LibraryMap;

        /// <summary>
        /// Keys libraries by ModuleName; if a name repeats, the earlier library stays. Reading
        /// Libraries here can itself trigger a disk load.
        /// </summary>
        private Dictionary<string, Library> CreateLibraryMap()
        {
            var result = new Dictionary<string, Library>();
            foreach (var lib in Libraries)
            {
                var libNamespaceName = lib.ModuleName;
                if (!result.ContainsKey(libNamespaceName))
                    result[libNamespaceName] = lib;
            }

            return result;
        }

        /// <summary>
        /// Lock-free lazy load: two threads may both call LoadLibraries, but CompareExchange
        /// publishes only the first result and the other thread returns that one. The load runs
        /// again after each ClearCache.
        /// </summary>
        public IEnumerable<Library> Libraries
        {
            get
            {
                var libs = m_LibrariesInt;
                if (libs == null)
                {
                    libs = LoadLibraries();
                    libs = Interlocked.CompareExchange(ref m_LibrariesInt, libs, null) ?? libs;
                }

                return libs;
            }
        }

        /// <summary>
        /// Same lock-free publication as Libraries. The map is built from whatever Libraries
        /// returns at that moment.
        /// </summary>
        private IReadOnlyDictionary<string, Library> LibraryMap
        {
            get
            {
                var result = m_LibraryMap;
                if (result == null)
                {
                    result = CreateLibraryMap();
                    result = Interlocked.CompareExchange(ref m_LibraryMap, result, null) ?? result;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns null when no project item or library serves the reference's module name.
        /// </summary>
        public MetadataDocument TryGetMetadataDocumentFor(IModuleScopedReference reference)
        {
            var metaSource = TryGetMetadataSource(reference.ModuleName);

            if (metaSource != null)
                return MetadataProperties.Metadata.Get(metaSource);

            return null;
        }

        /// <summary>
        /// Static and shared by every instance. Invalidate replaces it, and RemoveMetadata removes
        /// entries from it.
        /// </summary>
        private static ConcurrentDictionary<IModuleScopedReference, Metadata> m_MetadataCache;

        public static void RemoveMetadataFromCache(IModuleScopedReference reference)
        {
            m_MetadataCache.TryRemove(reference, out _);
        }

        internal static void AddMetadataToCache(IModuleScopedReference reference, Metadata meta)
        {
            m_MetadataCache[reference] = meta;
        }

        /// <summary>
        /// On a cache hit, doc is null even though a document may exist, so callers cannot create
        /// metadata from a hit. On a miss, a value found in the source document is copied into the
        /// cache. A miss that is absent from the document too returns null along with that
        /// document.
        /// </summary>
        private Metadata TryGetMetadataForImpl(IModuleScopedReference reference, out MetadataDocument doc)
        {
            if (!m_MetadataCache.TryGetValue(reference, out var meta))
            {
                doc = TryGetMetadataDocumentFor(reference);

                if (doc != null)
                {
                    if (doc.TryGetValue(reference, out meta))
                        AddMetadataToCache(reference, meta);
                }
            }
            else
                doc = null;
            return meta;
        }

        public Metadata TryGetMetadataFor(IModuleScopedReference reference)
        {
            return TryGetMetadataForImpl(reference, out _);
        }

        /// <summary>
        /// Creates metadata only when neither the cache nor the document had it and a document
        /// exists. metadataKey matters only for unresolved library references.
        /// </summary>
        public Metadata TryGetCreateMetadataFor(IModuleScopedReference reference, string metadataKey = null)
        {
            var result = TryGetMetadataForImpl(reference, out var doc);
            if (result == null && doc != null)
            {
                result = CreateMetadataFor(doc, reference, metadataKey);
            }

            return result;
        }

        public object TryGetMetadataSource(Metadata metadata)
        {
            return TryGetMetadataSource(metadata.Target.ModuleName);
        }

        /// <summary>
        /// A project module item with this name wins over a library of the same name. An origin
        /// whose Element is null falls through to the library map.
        /// </summary>
        public object TryGetMetadataSource(string moduleName)
        {
            if (TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(moduleName, out var modRef))
            {
                var item = modRef.Element;
                if (item != null)
                    return item;
            }

            LibraryMap.TryGetValue(moduleName, out var library);

            return library;
        }

        /// <summary>
        /// For every module of every project item origin, walks the default-namespace declarations
        /// and makes sure each has an entry of the expected TypeId. An existing entry with a
        /// matching TypeId is kept, and one with another TypeId is replaced by a fresh one.
        /// </summary>
        public virtual void Invalidate()
        {
            foreach (var (mod, modOrigin) in TypeManager.Current.ModuleItemOrigins.WhereIsItem("project").SelectMany(modOrigin => CompilationProperties.ModuleProperty.Get(modOrigin.Element), (modOrigin, mod) => (mod, modOrigin.Element)))
            {
                var doc = modOrigin.Get(MetadataProperties.Metadata);
                
                foreach (var defElement in LibraryHelpers.GetDeclarations(mod.DefaultNamespace))
                {
                    var element = defElement;
                    // A type is checked through its base type, so a type based on a callable gets
                    // call and parameter entries. The entry key still comes from the declared
                    // type, not its base.
                    if (element is RALROVO.SharkPLC.Compiler.STLib.Type)
                        element = ((RALROVO.SharkPLC.Compiler.STLib.Type)defElement).GetTypeBaseType();
                    
                    if (element is ICallable)
                    {
                        var elementRef = defElement.GetRef();
                        var metadata = default(Metadata);

                        if (!doc.TryGetValue(elementRef, out metadata) || metadata.TypeId != "library.metadata.call")
                            doc[elementRef] = new Metadata("library.metadata.call", elementRef);

                        var prototype = (element as ICallable).Prototype;
                        
                        if (prototype != null)
                        {
                            // Each prototype variable gets its own parameter entry, keyed by that
                            // variable's reference.
                            foreach (var param in prototype.Variables)
                            {
                                var paramRef = param.GetRef();
                                var paramMetadata = default(Metadata);

                                if (!doc.TryGetValue(paramRef, out paramMetadata) || paramMetadata.TypeId != "library.metadata.parameter")
                                    doc[paramRef] = new Metadata("library.metadata.parameter", paramRef);
                            }
                        }
                    }
                    else if ((defElement is Variable && ((Variable)defElement).VarKind == Variable.Kind.Variable) || (defElement is RALROVO.SharkPLC.Compiler.STLib.Type) && !((RALROVO.SharkPLC.Compiler.STLib.Type)defElement).Unnamed)
                    {
                        // Reached for plain variables (Kind.Variable) and for named types that are
                        // not callable. Unnamed types get no entry.
                        var elementRef = defElement.GetRef();
                        var metadata = default(Metadata);

                        if (!doc.TryGetValue(elementRef, out metadata) || metadata.TypeId != "library.metadata.common")
                            doc[elementRef] = new Metadata("library.metadata.common", elementRef);
                    }
                }
            }
            
            // Send blocks until the UI context has swapped in an empty cache and published the
            // invalidation event. Listeners then see only freshly looked-up metadata.
            GlobalContext.UIContext.Send(state =>
            {
                m_MetadataCache = new ConcurrentDictionary<IModuleScopedReference, Metadata>();

                CodeModelEvents.LibraryManagerInvalidatedEvent.Publish(false);
            }, null);
        }

        public void RemoveMetadata(IModuleScopedReference reference)
        {
            this.RemoveMetadata(reference, out _);
        }

        /// <summary>
        /// Returns true only if the source document held and removed the entry. The cache entry is
        /// removed either way, and metadataSource is set even when nothing was removed.
        /// </summary>
        public bool RemoveMetadata(IModuleScopedReference reference, out object metadataSource)
        {
            bool result = false;
            metadataSource = this.TryGetMetadataSource(reference.ModuleName);

            if (metadataSource != null)
            {
                var metaDoc = MetadataProperties.Metadata.Get(metadataSource);

                if (metaDoc != null && metaDoc.Remove(reference))
                    result = true;
            }

            RemoveMetadataFromCache(reference);

            return result;
        }

        /// <summary>
        /// Only the library list and map are reset; the metadata cache is left as it is.
        /// </summary>
        private void ClearCache()
        {
            m_LibrariesInt = null;
            m_LibraryMap = null;
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread; the next read of Libraries or
        /// LibraryMap reloads.
        /// </summary>
        private void m_LibraryChangeWatcher_Event(object sender, FileSystemEventArgs e)
        {
            ClearCache();
        }

        private void m_LibraryChangeWatcher_Event2(object sender, RenamedEventArgs e)
        {
            ClearCache();
        }
        
        /// <summary>
        /// A variable-model reference gets vmodel metadata. A resolved library element gets call
        /// (callables, with types checked through their base type), parameter (a variable whose
        /// parent is callable) or common (a plain variable or a named type). An unresolved library
        /// reference gets metadataKey as its TypeId when a key is given. Any other case returns
        /// null, and nothing is stored.
        /// </summary>
        public Metadata CreateMetadataFor(MetadataDocument doc, IModuleScopedReference reference, string metadataKey = null)
        {
            Metadata result = null;

            if (reference is VariableModelReference)
            {
                result = new Metadata(reference as VariableModelReference);
            }
            else if (reference.IsResolved && reference.Element is LibraryElement)
            {
                var libElement = reference.Element as LibraryElement;
                var libType = libElement as RALROVO.SharkPLC.Compiler.STLib.Type;

                var libCallable = (libType != null ? libType.GetTypeBaseType() : libElement) as ICallable;

                if (libCallable != null)
                    result = new Metadata("library.metadata.call", libElement.GetRef());
                else if ((libElement is Variable) && (libElement.ParentElement is ICallable))
                    result = new Metadata("library.metadata.parameter", libElement.GetRef());
                else if ((libElement is Variable && ((Variable)libElement).VarKind == Variable.Kind.Variable)
                         || (libElement is RALROVO.SharkPLC.Compiler.STLib.Type) && !((RALROVO.SharkPLC.Compiler.STLib.Type)libElement).Unnamed)
                    result = new Metadata("library.metadata.common", libElement.GetRef());
            }
            else if (metadataKey != null && reference is LibraryElementReference)
            {
                result = new Metadata(metadataKey, reference as LibraryElementReference);
            }

            if (result == null)
                return null;

            // If the document already has an entry for this reference, that entry is kept and
            // cached, and the new one is discarded.
            result = doc.GetOrAdd(reference, result);
            AddMetadataToCache(reference, result);

            return result;
        }
    }
}
