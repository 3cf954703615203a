/*
 * Walks a compilation unit's AST with a SimpleTraverser and collects each STNode that has a
 * negative start or end offset, or no token. Check is the entry point: it creates the visitor,
 * runs it from the root, and stores the collected list in the compilation results under a fixed
 * key. GetFailedNodes reads that list back later.
 */
using System.Collections.Generic;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.Core.VisitorPattern;

using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;
namespace RALROVO.SharkPLC.Compiler.Frontend
{
	/// <summary>Collects the AST nodes that are not mapped onto the token stream.</summary>
	public class AstStreamMapCheck : VisitorBase
	{
		private const string STORE_KEY = "ast_stream_map";

		private CompilationUnitNode m_RootNode;
		private CompilationResults m_Results;

		protected AstStreamMapCheck( CompilationResults results, CompilationUnitNode root )
			: base(true)
		{
			this.Results = results;
			this.RootNode = root;
		}

		public CompilationResults Results
		{
			get { return m_Results; }
			private set { m_Results = value; }
		}

		public CompilationUnitNode RootNode
		{
			get { return m_RootNode; }
			private set { m_RootNode = value; }
		}

		public readonly List<STNode> FailedNodes = new List<STNode>();

		/// <summary>gets triggered prior to iterating over the AST.</summary>
		public override bool OnVisiting(object o)
		{
			return true;
		}

		/// <summary>gets triggered after iterating over the AST.</summary>
		public override void OnVisited(object o)
		{
			// Visited objects that are not STNodes are ignored, so only AST nodes are checked.
			var node = o as STNode;
			if(node != null)
				OnVisited(node);
		}

		public static List<STNode> GetFailedNodes( CompilationResults results )
		{
			// If Check has not stored a list for these results, a new empty list is returned
			// instead.
			return results.GetPassMetadata<List<STNode>>(AstStreamMapCheck.STORE_KEY) 
				?? new List<STNode>();
		}

		public static void Check( CompilationResults results, CompilationUnitNode root )
		{
			var problemHandler = new AstStreamMapCheck(results, root);
			var visitor = new SimpleTraverser(problemHandler, CompilationPhases.None);
			visitor.RunVisitorOn(root);
			results.StorePassMetadata(STORE_KEY, problemHandler.FailedNodes);
		}

		public void OnVisited(STNode node)
		{
			// The two tests are independent, so a node with a bad offset and no token is added
			// twice.
			if(node.StartOffset < 0 || node.EndOffset < 0)
				FailedNodes.Add(node);

			if (node.Token == null)
				FailedNodes.Add(node);
		}
	}
}
