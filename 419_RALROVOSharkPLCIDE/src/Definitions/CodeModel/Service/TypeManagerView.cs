/*
 * Works out which libraries a PLC or project item can see, and filters the type manager's types,
 * variables and callable definitions down to those libraries, caching the results. Both event
 * subscriptions call Invalidate, which clears the cached lists and installs fresh Lazy wrappers.
 * The public properties read those wrappers, and the next read rebuilds the data. Four of the
 * properties go through Update_NeedsLock under a shared lock, which fills all four caches in one
 * pass on whichever first read comes after an invalidation.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Events;
using STType = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
    /// <summary>
    ///     Provides the view into type-manager defined types available for a given PLC or Project item.
    ///     The data is calculated as view and cached. The view is invalidated by type-manager invalidation or module reference changes
    ///     and lazily recalculated upon re-query.
    /// </summary>
    public sealed class TypeManagerView
    {
        /// <summary>
        /// Guards the cached lists and the replacement of the Lazy fields, and each Lazy factory
        /// takes it again while computing.
        /// </summary>
        private readonly object m_Lock = new object();
        /// <summary>
        /// Element is resolved on each use and may be null, in which case every view comes out
        /// empty.
        /// </summary>
        private readonly ItemReference m_TargetRef;

        // Definitions
        private Lazy<IEnumerable<Library>> m_CachedModulesPartsLazy;

        // Calculated once from data
        private List<LibraryElement> m_CachedTypes;

        private Lazy<IEnumerable<LibraryElement>> m_CachedTypesLazy;

        /// <summary>
        /// Like the other cached lists, this is null between an invalidation and the next rebuild,
        /// but only m_CachedTypes is tested to decide whether a rebuild is needed.
        /// </summary>
        private List<LibraryElement> m_CachedVariableDefinitions;

        private Lazy<IEnumerable<LibraryElement>> m_CachedVariableDefinitionsLazy;

        private List<LibraryElement> m_CachedCallableDefinitions;

        private Lazy<IEnumerable<LibraryElement>> m_CachedCallableDefinitionsLazy;

        /// <summary>
        /// Built from the target's own module parts only, not from the referenced modules.
        /// </summary>
        private CompoundTable m_CachedLocalSymbolTable;

        private Lazy<CompoundTable> m_CachedLocalSymbolTableLazy;

        private IDisposable m_Subscription;
        private IDisposable m_Subscription1;

        public TypeManagerView( Item plcOrProjectTarget )
        {
            m_TargetRef = plcOrProjectTarget.GetRef();

            // Any type-manager invalidation drops the cache, whatever item it concerns.
            m_Subscription = CodeModelEvents.TypeManagerInvalidatedEvent.Subscribe( x => Invalidate() );

            // Delivered on a background thread, and the filter passes only changes of
            // ModuleReferencesProperty on this view's own target element.
            m_Subscription1 = ApplicationModel.Definitions.Events.ApplicationEvents.PropertyChangedEvent.Subscribe(
                x => Invalidate(),
                Microsoft.Practices.Composite.Presentation.Events.ThreadOption.BackgroundThread,
                x => x.Item1 == m_TargetRef.Element && x.Item2 == CompilationProperties.ModuleReferencesProperty );

            // Creates the first set of Lazy instances, and without it every property would
            // dereference a null field.
            Invalidate();
        }

        public IEnumerable<Library> ModulesParts => m_CachedModulesPartsLazy.Value;
        public CompoundTable LocalSymbolTable => m_CachedLocalSymbolTableLazy.Value;
        public IEnumerable<LibraryElement> Types => m_CachedTypesLazy.Value;
        public IEnumerable<LibraryElement> Variables => m_CachedVariableDefinitionsLazy.Value;
        public IEnumerable<LibraryElement> Calls => m_CachedCallableDefinitionsLazy.Value;


        /// <summary>
        /// Gathers, in order: module parts of solution projects whose module name is referenced,
        /// then the target's own module parts, with duplicates removed; then the base library; then
        /// parts of library-manager libraries whose ModuleName is referenced. ToArray fixes the
        /// result at evaluation time.
        /// </summary>
        private IEnumerable<Library> BuildModules()
        {
            var item = m_TargetRef.Element;
            if( item == null )
            {
                return new Library[0];
            }

            // Keyed by ModuleRef only for membership tests, and ToDictionary throws if two
            // distinct reference entries share a ModuleRef.
            var references =
                CompilationProperties.ModuleReferencesProperty.Get( item ).Distinct().ToDictionary( x => x.ModuleRef );

            //Lazy evaluation has to be completely disabled so GlobalLookup is in place when we are evaluating the expresion.
            return ApplicationModel.Infrastructure.GlobalContext.LookupManager
                .GlobalLookup["solution_items"]
                .Cast<Item>()
                .Where( modOrigin=> modOrigin.IsItem( "project" ) )
                .Where( modOrigin => references.ContainsKey( CompilationProperties.ModuleNameProperty.Get( modOrigin ) ) )
                .SelectMany( modOrigin => CompilationProperties.ModuleProperty.Get( modOrigin ), ( modOrigin, modulepart ) => modulepart )
                .Concat( CompilationProperties.ModuleProperty.Get( item ).Select( modulepart => modulepart ) )
                .Distinct()
                .Concat( new[] { Library.BaseLibrary } )
                .Concat(
                    LibraryModel.LibraryManager.Current.Libraries.Where( lib => references.ContainsKey( lib.ModuleName ) )
                    .SelectMany( x => x.ModuleParts )
                    .Select( x => x )
                    )
                .ToArray();
        }

        /// <summary>
        /// The caller must hold m_Lock. A non-null m_CachedTypes means all four caches are already
        /// current, so the method returns at once.
        /// </summary>
        private void Update_NeedsLock()
        {
            if( m_CachedTypes != null )
            {
                return;
            }

            // The empty caches are assigned before the null-target check, so a missing target
            // yields empty results and is not retried on every read.
            m_CachedTypes = new List<LibraryElement>();
            m_CachedVariableDefinitions = new List<LibraryElement>();
            m_CachedCallableDefinitions = new List<LibraryElement>();
            m_CachedLocalSymbolTable = new CompoundTable();

            var item = m_TargetRef.Element;
            if( item == null )
            {
                return;
            }

            // Evaluates the modules Lazy while the lock is held, and the dictionary serves only as
            // a fast membership set keyed by each library.
            var modparts = ModulesParts.ToDictionary( x => x );

            var definitions = TypeManager.Current.Calls;
            foreach( var definition in definitions )
            {
                if( modparts.ContainsKey( definition.Library ) )
                {
                    m_CachedCallableDefinitions.Add( definition );
                }
            }

            var types = TypeManager.Current.Types;
            foreach( var type in types )
            {
                if( modparts.ContainsKey( type.Library ) )
                {
                    m_CachedTypes.Add( type );
                }
            }

            var variables = TypeManager.Current.Variables;
            foreach( var variableDefinition in variables )
            {
                if( modparts.ContainsKey( variableDefinition.Library ) )
                {
                    m_CachedVariableDefinitions.Add( variableDefinition );
                }
            }

            // Replaces the empty table created above once the target is known to exist.
            m_CachedLocalSymbolTable = new CompoundTable( CompilationProperties.ModuleProperty.Get( item ) );
        }

        /// <summary>
        /// Previously returned lists are not touched, and callers that kept them still see the old
        /// data.
        /// </summary>
        private void Invalidate()
        {
            lock( m_Lock )
            {
                m_CachedCallableDefinitions = null;
                m_CachedVariableDefinitions = null;
                m_CachedTypes = null;
                // The local symbol table is not nulled here, but nulling m_CachedTypes is enough
                // to force its rebuild.
                m_CachedModulesPartsLazy = new Lazy<IEnumerable<Library>>( BuildModules );
                // The lock is taken again inside each factory because Update_NeedsLock writes the
                // shared fields. Monitor locks are reentrant, so nesting under Invalidate would
                // not deadlock.
                m_CachedCallableDefinitionsLazy = new Lazy<IEnumerable<LibraryElement>>( () =>
                   {
                       lock( m_Lock )
                       {
                           Update_NeedsLock();
                           return m_CachedCallableDefinitions;
                       }
                   } );
                m_CachedVariableDefinitionsLazy = new Lazy<IEnumerable<LibraryElement>>( () =>
                   {
                       lock( m_Lock )
                       {
                           Update_NeedsLock();
                           return m_CachedVariableDefinitions;
                       }
                   } );
                m_CachedTypesLazy = new Lazy<IEnumerable<LibraryElement>>( () =>
                  {
                      lock( m_Lock )
                      {
                          Update_NeedsLock();
                          return m_CachedTypes;
                      }
                  } );
                // As with the other factories, this returns the field value current at evaluation
                // time, after any rebuild.
                m_CachedLocalSymbolTableLazy = new Lazy<CompoundTable>( () =>
                  {
                      lock( m_Lock )
                      {
                          Update_NeedsLock();
                          return m_CachedLocalSymbolTable;
                      }
                  } );
            }
        }
    }
}
