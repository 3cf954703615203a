namespace RALROVO.SharkPLC.Compiler.Frontend
{
    using RALROVO.Core.VisitorPattern;
    using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
    using RALROVO.SharkPLC.Compiler.Ast;
    using System.Collections.Generic;
    using static RALROVO.SharkPLC.Compiler.Ast.STNode;

    /// <summary>
    /// Checks if nodes have metadata for lexical scoping.
    /// </summary>
    /// <seealso cref="RALROVO.Core.VisitorPattern.VisitorBase" />
    public class ScopesCheck : VisitorBase
    {
        private CompilationUnitNode m_RootNode;
        private CompilationResults m_Results;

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
        /// Gets or sets the root node.
        /// </summary>
        /// <value>
        /// The root node.
        /// </value>
        public CompilationUnitNode RootNode
        {
            get { return m_RootNode; }
            private set
            {
                m_RootNode = value;
            }
        }

        /// <summary>
        /// Nodes that were weighed and found wanting.
        /// </summary>
        public readonly List<STNode> FailedNodes
            = new List<STNode>( );

        /// <summary>
        /// Initializes a new instance of the <see cref="ScopesCheck"/> class.
        /// </summary>
        /// <param name="results">The compilation results.</param>
        /// <param name="root">The root.</param>
        protected ScopesCheck( CompilationResults results, CompilationUnitNode root )
            : base( true )
        {
            // Results and RootNode can be set only through this constructor.
            Results = results;
            RootNode = root;
        }

        /// <inheritdoc />
        public override bool OnVisiting( object o ) => true;

        /// <inheritdoc />
        public override void OnVisited( object o )
        {
            // Objects that are not tree nodes are ignored by the check.
            if (o is STNode n)
            {
                OnVisited( n );
            }
        }

        /// <summary>
        /// Gets the check results.
        /// </summary>
        /// <param name="results">The results.</param>
        public static List<STNode> GetFailedNodes( CompilationResults results )
        {
            // If Check has not run on these results, a fresh empty list is returned, and that list
            // is not stored.
            return results.GetPassMetadata<List<STNode>>( "ScopesCheck_failed_nodes" )
                ?? new List<STNode>( );
        }

        /// <summary>
        /// Checks the specified results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="root">The root.</param>
        public static void Check( CompilationResults results, CompilationUnitNode root )
        {
            var checker = new ScopesCheck( results, root );
            // The traversal calls OnVisited for each node under root. Failures are collected in
            // visit order.
            var simpleTraverser = new SimpleTraverser( checker, CompilationPhases.None );
            simpleTraverser.RunVisitorOn( root );

            // This key has to match the one that GetFailedNodes reads.
            results.StorePassMetadata(
                "ScopesCheck_failed_nodes", checker.FailedNodes );
        }

        /// <summary>
        /// Called after the node has been visited.
        /// </summary>
        public void OnVisited( STNode node )
        {
            // A node fails when it introduces no scope and is not one of the listed kinds, which
            // are allowed to have no scope of their own.
            if ((ScopeRules.GetIntroducedScope( node ) == null)
                && !(node is StatementNode)
                && !(node is SubrangeNode)
                && !(node is ParamAssignmentNode)
                && !(node is ExecutableBlockNode)
                && !(node is TypeSpecNode)
                && !(node is StructureFieldSpecNode)
                && !(node is InitialValueNode)
                && !(node is ArrayFieldInitalValueNode)
                && !(node is StructureFieldInitialValueNode)
                && !(node is TypeLED)
                && !(node is InterfaceLED)
                && !(node is ExecutableBlockNode)
                && !(node is VarDeclGroupNode)
                && !(node is VarDeclNode)
                && !(node is CompilationUnitNode)
                )
            {
                // I weigh you and find you wanting
                FailedNodes.Add( node );
            }

        }
    }
}
