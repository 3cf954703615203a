/*
 * Gathers the types, variables and callable definitions of the known modules and caches them
 * behind lazy values. Invalidate builds a chain of lazies: module infos feed the module list, the
 * origins, the item origins and a name dictionary. The definition lazies run Update_NeedsLock
 * under m_Lock. It takes each compilation result lock without waiting and walks each library's
 * default namespace with DefinitionsExtractor. If any lock is busy, fresh lazies are installed so
 * the next read tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using Library = RALROVO.SharkPLC.Compiler.STLib.Library;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
	/// <summary>
	/// Temporary design for type manager
	/// </summary>
	[InheritedExport]
	public class TypeManager
	{
		/// <summary>
		/// Visitor that sorts each visited element into the target manager's three lists. Types and
		/// functions return false from OnVisiting, unlike programs, methods, variables and unlisted
		/// elements, which return true.
		/// </summary>
		protected class DefinitionsExtractor
			: VisitorBase
		{
			public DefinitionsExtractor(TypeManager target)
				: base(true)
			{
				m_Target = target;
			}
			private TypeManager m_Target;

			public override bool OnVisiting(object o)
			{
				// Dispatches on the runtime type. Any element of no listed kind returns true
				// without being recorded.
				if (o is Type) return OnVisiting((Type)o);
				if (o is Variable) return OnVisiting((Variable)o);
				if (o is Function) return OnVisiting((Function)o);
				if (o is Program) return OnVisiting((Program)o);
				if (o is Method) return OnVisiting((Method)o);
				else return true;
			}

			public override void OnVisited(object o)
			{ }

			public bool OnVisiting(Type type)
			{
				// Every type is recorded. A type whose base type is a function block is also
				// listed as callable.
				m_Target.m_CachedTypes.Add(type);
				if (type.GetTypeBaseType() is FunctionBlockType)
					m_Target.m_CachedCallableDefinitions.Add(type);
				return false;
			}

			public bool OnVisiting(Variable v)
			{
				// Keeps ExtWithDirect variables wherever they appear, and Global, Output or InOut
				// variables owned directly by a Program. An Input variable of a program, for
				// example, is not recorded.
				if (v.VarKind == Variable.Kind.ExtWithDirect
					|| (v.ParentElement is Program
						&& (v.VarKind == Variable.Kind.Global
						|| v.VarKind == Variable.Kind.Output
						|| v.VarKind == Variable.Kind.InOut))
					)
					m_Target.m_CachedVariableDefinitions.Add(v);
				return true;
			}

			public bool OnVisiting(Function v)
			{
				// A built-in function is callable only when its name identifier equals the
				// identifier built from its BifClassName. Otherwise it must have a class name
				// containing "time", "dt", "date" or "tod", and Contains here is case-sensitive.
				// Functions that are not built-in are always added.
				if (v.IsBif && v.NameIdentifier.Equals(CasePreservingIdentifier.Create(v.BifClassName)))
					m_Target.m_CachedCallableDefinitions.Add(v);
				else if (v.IsBif)
				{
					if (v.BifClassName.Contains("time") ||
						v.BifClassName.Contains("dt") ||
						v.BifClassName.Contains("date") ||
						v.BifClassName.Contains("tod"))
					{
						m_Target.m_CachedCallableDefinitions.Add(v);
					}
				}
				else
					m_Target.m_CachedCallableDefinitions.Add(v);
				return false;
			}

			public bool OnVisiting(Program v)
			{
				// Programs are callable and return true, unlike types and functions.
				m_Target.m_CachedCallableDefinitions.Add(v);
				return true;
			}

			public bool OnVisiting(Method v)
			{
				// Only methods owned directly by a Program count as callables.
				if (v.ParentElement is Program)
					m_Target.m_CachedCallableDefinitions.Add(v);
				return true;
			}

		}

		/// <summary>
		/// Pairs each module with the origin it came from. The base library is paired with null.
		/// </summary>
		protected Lazy<IEnumerable<Tuple<Library, object>>> m_CachedModuleInfosLazy;

		protected Lazy<IEnumerable<Library>> m_CachedModulesLazy;
		protected Lazy<IEnumerable<object>> m_CachedModuleOriginsLazy;
		protected Lazy<IEnumerable<ItemReference>> m_CachedModuleItemOriginsLazy;
		protected Lazy<IDictionary<string, ItemReference>> m_CachedModuleItemOriginsDictionaryLazy;

		protected List<Type> m_CachedTypes;
		protected Lazy<IEnumerable<Type>> m_CachedTypesLazy;

		protected List<LibraryElement> m_CachedVariableDefinitions;
		protected Lazy<IEnumerable<LibraryElement>> m_CachedVariableDefinitionsLazy;

		protected List<LibraryElement> m_CachedCallableDefinitions;
		protected Lazy<IEnumerable<LibraryElement>> m_CachedCallableDefinitionsLazy;

		protected Lazy<CompoundTable> m_AllModulesTableLazy;

		private IEnumerable<Tuple<Library, object>> BuildModuleInfos()
		{
			// The flag is visible to other threads through IsRebuildingInfo while the query runs.
			m_IsRebuildingInfo = true;
			// Solution projects and controllers come before libraries in the concatenation.
			// GroupBy keeps the first source for each module name, so a solution item hides a
			// library with the same name. One origin may yield several modules, each paired with
			// that origin. ToArray runs the query once.
			var moduleInfos =
					GlobalContext.LookupManager.GlobalLookup["solution_items"]
						.Where(modOrigin => modOrigin.IsItem("project") || modOrigin.IsItem("controller"))
						.Concat(LibraryManager.Current.Libraries)
						.GroupBy(x => CompilationProperties.ModuleNameProperty.Get(x), (modname, sources) => sources.First())
						.SelectMany(modOrigin => CompilationProperties.ModuleProperty.Get(modOrigin),
							(modOrigin, module) => Tuple.Create(module, modOrigin))
						.Concat(new []{Tuple.Create(Library.BaseLibrary, (object)null)})
						.ToArray();
			m_IsRebuildingInfo = false;
			return moduleInfos;
		}

		#region Provided Library Elements Access

		private CompoundTable BuildAllModulesTable()
		{
			var tbl = new CompoundTable();
			// One SymbolTable per module, combined into a single flattened table.
			tbl.Children.AddRange(Modules.Select(module => new SymbolTable(module)));
			tbl.Flatten();
			return tbl;
		}

		/// <summary>
		/// Set when a compilation result lock was busy, so the next Update_NeedsLock rebuilds even
		/// though the lists are non-null.
		/// </summary>
		private bool m_NeedsRetry;

		/// <summary>
		/// The lazy that called the failed update keeps its cached result. Replacing the fields
		/// makes the next property read run a new update.
		/// </summary>
		private void ResetDefinitionLazies_NeedsLock()
		{
			m_CachedCallableDefinitionsLazy = new Lazy<IEnumerable<LibraryElement>>(() => { lock (m_Lock) { Update_NeedsLock(); return m_CachedCallableDefinitions; } }, true);
			m_CachedVariableDefinitionsLazy = new Lazy<IEnumerable<LibraryElement>>(() => { lock (m_Lock) { Update_NeedsLock(); return m_CachedVariableDefinitions; } }, true);
			m_CachedTypesLazy = new Lazy<IEnumerable<Type>>(() => { lock (m_Lock) { Update_NeedsLock(); return m_CachedTypes; } }, true);
		}

		private void Update_NeedsLock()
		{
			// The lists stay non-null after a complete pass, so there is no rebuild until Invalidate.
			if (m_CachedTypes != null && !m_NeedsRetry)
				return;
			m_NeedsRetry = false;
			// Fresh lists are made before locking, so a pass that stops early leaves them empty,
			// not stale.
			m_CachedTypes = new List<Type>();
			m_CachedVariableDefinitions = new List<LibraryElement>();
			m_CachedCallableDefinitions = new List<LibraryElement>();
			var heldLocks = new List<object>();
			try
			{
				foreach (var orig in ModuleItemOrigins)
				{
					var res = CompilationProperties.CompilationResultProperty.Get(orig);
					if (res != null)
					{
						// TryEnter does not wait for a compilation that holds the lock. The locks
						// stay held during the walk so the results stay unchanged while they are
						// read.
						if (System.Threading.Monitor.TryEnter(res.CompilationResultsLock))
							heldLocks.Add(res.CompilationResultsLock);
						else
						{
							m_NeedsRetry = true;
							ResetDefinitionLazies_NeedsLock();
							return;
						}
					}
				}
				// collect definitions from the default namespace of each library
				foreach (var lib in Modules.OfType<Library>())
					new SimpleTraverser(new DefinitionsExtractor(this), o => ((LibraryElement)o).Children).RunOn(lib.DefaultNamespace);
			}
			finally
			{
				// Releases every lock taken, including after the early return or an exception.
				foreach (var heldLock in heldLocks)
					System.Threading.Monitor.Exit(heldLock);
			}
		}

		#endregion
		#region Public

		/// <summary>
		/// Takes the first exported TypeManager from the container and caches the array statically,
		/// so the lookup happens once.
		/// </summary>
		public static TypeManager Current => (sm_DefinedManagers ?? (sm_DefinedManagers = GlobalContext.Container.GetExportedValues<TypeManager>().ToArray()))[0];

		private static TypeManager[] sm_DefinedManagers;

		/// <summary>
		/// Create TypeManager, initializing its caches.
		/// </summary>
		public TypeManager()
		{
			// Creates the initial lazies. It also posts the invalidated event, as every Invalidate
			// does.
			Invalidate();
		}

		/// <summary>
		/// This object will synchronize all invalidating/updates to the cache.
		/// </summary>
		protected readonly object m_Lock = new object();

		/// <summary>
		/// Invalidate
		/// </summary>
		public virtual void Invalidate()
		{
			lock (m_Lock)
			{
				// Null lists make the next Update_NeedsLock do a full rebuild.
				m_CachedTypes = null;
				m_CachedVariableDefinitions = null;
				m_CachedCallableDefinitions = null;
				m_CachedModuleInfosLazy = new Lazy<IEnumerable<Tuple<Library, object>>>(BuildModuleInfos, true);
				// Every module lazy below derives from m_CachedModuleInfosLazy, so
				// BuildModuleInfos runs at most once per invalidation.
				m_CachedModulesLazy = new Lazy<IEnumerable<Library>>(() => m_CachedModuleInfosLazy.Value.Select(x => x.Item1).ToArray(), true);
				// Drops the base library's null origin. Distinct removes repeats from origins that
				// yield several modules.
				m_CachedModuleOriginsLazy = new Lazy<IEnumerable<object>>(() => m_CachedModuleInfosLazy.Value.Where(x => x.Item2 != null).Select(x => x.Item2).Distinct().ToArray(), true);
				m_CachedModuleItemOriginsLazy = new Lazy<IEnumerable<ItemReference>>(() => m_CachedModuleOriginsLazy.Value.OfType<Item>().Select(x => x.GetRef()).ToArray(), true);
				m_CachedModuleItemOriginsDictionaryLazy =
					new Lazy<IDictionary<string, ItemReference>>(
							() => m_CachedModuleItemOriginsLazy.Value
							.ToDictionary(x => CompilationProperties.ModuleNameProperty.Get(x.Element), StringComparer.InvariantCultureIgnoreCase),
							 true);
				m_AllModulesTableLazy = new Lazy<CompoundTable>(BuildAllModulesTable, true);
				m_CachedCallableDefinitionsLazy = new Lazy<IEnumerable<LibraryElement>>(() => { lock (m_Lock) { Update_NeedsLock(); return m_CachedCallableDefinitions; } }, true);
				m_CachedVariableDefinitionsLazy = new Lazy<IEnumerable<LibraryElement>>(() => { lock (m_Lock) { Update_NeedsLock(); return m_CachedVariableDefinitions; } }, true);
				m_CachedTypesLazy = new Lazy<IEnumerable<Type>>(() => { lock (m_Lock) { Update_NeedsLock(); return m_CachedTypes; } }, true);
			}

			// Published on the UI context after the lock is released, so handlers run later on
			// that thread.
			GlobalContext.UIContext.Post(_ => CodeModelEvents.TypeManagerInvalidatedEvent.Publish(false), null);
		}

		private volatile bool m_IsRebuildingInfo;
		public bool IsRebuildingInfo => m_IsRebuildingInfo;

		/// <summary>
		/// Get a list of modules that the type manager knows about.
		/// </summary>
		public virtual IEnumerable<Library> Modules
		{
			get
			{
				return m_CachedModulesLazy.Value;
			}
		}

		/// <summary>
		/// Get modules origins
		/// </summary>
		public virtual IEnumerable<object> ModuleOrigins => m_CachedModuleOriginsLazy.Value;

		/// <summary>
		/// Get modules item origins
		/// </summary>
		public virtual IEnumerable<ItemReference> ModuleItemOrigins => m_CachedModuleItemOriginsLazy.Value;

		public virtual IDictionary<string, ItemReference> ModuleItemOriginsDictionary => m_CachedModuleItemOriginsDictionaryLazy.Value;

		/// <summary>
		/// Get a list of types that the type manager knows about.
		/// </summary>
		public virtual IEnumerable<Type> Types
		{
			get
			{
				// The first read after Invalidate runs Update_NeedsLock and may wait on m_Lock. It
				// may return empty lists if a compilation lock was busy.
				return m_CachedTypesLazy.Value;
			}
		}

		/// <summary>
		/// Get a list of variables that the type manager knows about.
		/// </summary>
		public virtual IEnumerable<LibraryElement> Variables
		{
			get
			{
				return m_CachedVariableDefinitionsLazy.Value;
			}
		}

		/// <summary>
		/// Get a list of callables that the type manager knows about.
		/// </summary>
		public virtual IEnumerable<LibraryElement> Calls
		{
			get
			{
				return m_CachedCallableDefinitionsLazy.Value;
			}
		}

		public virtual CompoundTable AllModulesTable
		{
			get
			{
				// Built from Modules on first read, and again after each Invalidate.
				return m_AllModulesTableLazy.Value;
			}
		}

		#endregion
	}
}
