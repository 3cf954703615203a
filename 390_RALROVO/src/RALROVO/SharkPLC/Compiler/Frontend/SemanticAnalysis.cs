using RALROVO.Core.VisitorPattern;
using RALROVO.SharkPLC.Compiler.Ast;
using SimpleTraverser = RALROVO.SharkPLC.Compiler.Ast.SimpleTraverser;

namespace RALROVO.SharkPLC.Compiler.Frontend
{
	/// <summary>
	/// Phase 4 of the compiler (<c>Compiler.Generate_NeedsLock</c>): the semantic analysis of a unit,
	/// run after the three declaration phases. Issue 16: the class never came. Written in the frame of
	/// the passes beside it (<see cref="DependencyAnalysis"/>, <see cref="DeclarationCheck"/>): a visitor
	/// walked over the unit in the analysis phase, so the nodes the declaration check marked ignored
	/// are passed over. Its checks (name resolution and typing, which attach the
	/// <see cref="ExpressionMetadata"/> the later passes read) are in no part and are not written: the
	/// walk records nothing. The generated parser's tables came empty, so every unit already ends with
	/// the parser's error, and the code generation phases, which need the analysis, are not reached
	/// (they run only at error count 0).
	/// </summary>
	public class SemanticAnalysis : VisitorBase
	{
		private CompilationUnitNode m_RootNode;
		private CompilationResults m_Results;

		public CompilationResults Results
		{
			get => m_Results;
			private set => m_Results = value;
		}

		public CompilationUnitNode RootNode
		{
			get => m_RootNode;
			private set => m_RootNode = value;
		}

		protected SemanticAnalysis(CompilationResults results, CompilationUnitNode root)
			: base(true)
		{
			Results = results;
			RootNode = root;
		}

		public override bool OnVisiting(object o) => true;

		public override void OnVisited(object o)
		{
		}

		public static void Analyze(CompilationResults results, CompilationUnitNode root)
		{
			var traverser = new SimpleTraverser(new SemanticAnalysis(results, root), CompilationPhases.Analysis);
			traverser.RunVisitorOn(root);
		}
	}
}
