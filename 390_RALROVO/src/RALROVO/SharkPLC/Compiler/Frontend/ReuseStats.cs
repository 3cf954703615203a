namespace RALROVO.SharkPLC.Compiler.Frontend
{
    using RALROVO.Core.Extensions;
    using RALROVO.Core.VisitorPattern;
    using RALROVO.SharkPLC.Compiler.Ast;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Stores reuse statistics.
    /// </summary>
    [ DebuggerDisplay( "reuse = {Reuse}, cr = {ChildrenReused}, old = {OldNode}" ) ]
    internal class ReuseInfo
    {
        /// <summary>
        /// Is the node marked for reuse
        /// </summary>
        public bool Reuse;
        /// <summary>
        /// Are the children marked for reuse.
        /// </summary>
        public bool? ChildrenReused;
        /// <summary>
        /// Old preserved node type and metadata.
        /// </summary>
        public STNode OldNode;

        /// <inheritdoc />
        public override string ToString( ) => $"reuse = {Reuse}, cr = {ChildrenReused}, old = {OldNode}";
    }

    /// <summary>
    /// Gathers reuse statistics
    /// </summary>
    /// <seealso cref="RALROVO.Core.VisitorPattern.VisitorBase" />
    public class ReuseStats : VisitorBase
    {
        private CompilationUnitNode m_RootNode;
        private CompilationResults m_Results;
        private DependencyGraph2<STNode> m_Dependencies;
        private Dictionary<STLib.LibraryElement, STNode> m_DefinitionMap;
        private Dictionary<STLib.LibraryElement, List<STNode>> m_PendingDependencies;

        /// <summary>
        /// Gets or sets the results of the compilation.
        /// </summary>
        /// <value>
        /// The results.
        /// </value>
        public CompilationResults Results
        {
            get { return m_Results; }
            private set
            {
                m_Results = value;
            }
        }

        /// <summary>
        /// Gets or sets the dependency graph.
        /// </summary>
        /// <value>
        /// The dependency graph.
        /// </value>
        public DependencyGraph2<STNode> Dependencies
        {
            get { return m_Dependencies; }
            private set
            {
                m_Dependencies = value;
            }
        }

        /// <summary>
        /// Gets or sets the map from library elements to their declaration nodes.
        /// </summary>
        /// <value>
        /// The definition map.
        /// </value>
        public Dictionary<STLib.LibraryElement, STNode> DefinitionMap
        {
            get { return m_DefinitionMap; }
            private set
            {
                m_DefinitionMap = value;
            }
        }

        /// <summary>
        /// Gets or sets the pending dependencies.
        /// </summary>
        /// <value>
        /// The pending dependencies.
        /// </value>
        public Dictionary<STLib.LibraryElement, List<STNode>> PendingDependencies
        {
            get { return m_PendingDependencies; }
            private set
            {
                m_PendingDependencies = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReuseStats"/> class.
        /// </summary>
        /// <param name="results">The compilation results.</param>
        protected ReuseStats( CompilationResults results )
            : base( true )
        {
            // The setters are private, so the results can be set only here.
            Results = results;

            // The three stores are fetched from the compilation results by key, so every pass
            // built on the same results shares one graph and two maps. The factory runs only when
            // a key has not been stored yet.
            Dependencies = results.GetPassMetadata(
                "reusecheck.dependencies",
                ( ) => new DependencyGraph2<STNode>( ) );
            DefinitionMap = results.GetPassMetadata(
                "reusecheck.defmap",
                ( ) => new Dictionary<STLib.LibraryElement, STNode>( ) );
            PendingDependencies = results.GetPassMetadata(
                "reusecheck.pendingdependencies",
                ( ) => new Dictionary<STLib.LibraryElement, List<STNode>>( ) );
        }

        /// <inheritdoc />
        public override bool OnVisiting( object o ) => true;

        /// <inheritdoc />
        public override void OnVisited( object o )
        {
        }

        /// <summary>
        /// Gathers the stats.
        /// </summary>
        public static void PrintStats( CompilationResults results )
        {
            // Building the instance creates the three shared stores as a side effect, even though
            // the instance is not used afterwards.
            var stats = new ReuseStats( results );

            // This flattens every compilation unit into a single array so the counts below go over
            // the whole program, including each root node.
            var allNodes = results
                .GetCompilationUnitNodes( )
                .SelectMany( n => n.DescendantsAndSelf( ) )
                .ToArray( );

            // This counts the nodes whose reuse info has Reuse set. For example, 40 nodes with 12
            // flagged gives 12.
            var reuseCount = allNodes
                .Select( n => n.GetReuseInfo( ) )
                .ToArray( )
                .Where( n => n.Reuse )
                .Count( );

            // This counts the nodes that carry any metadata, whether reused or not.
            var metadataStore = allNodes
                .Where(n => n.Metadata != null )
                .Count( );
        }
    }
}
