// $ANTLR 3.4 STgrammar.g

// The variable 'variable' is assigned but its value is never used.
#pragma warning disable 168, 219
// Unreachable code detected.
#pragma warning disable 162


using System.Collections.Generic;
using System.Diagnostics;
using Antlr.Runtime;
using List = System.Collections.IList;
using ArrayList = System.Collections.Generic.List<object>;


using Antlr.Runtime.Tree;

using IAstRuleReturnScope = Antlr.Runtime.IAstRuleReturnScope<Antlr.Runtime.Tree.ITree>;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
	// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2431:1: methodDefinition : Keyword_METHOD ( Keyword_VIRTUAL )? simpleIdentifier ( Special_COLON nongenericTypeName )? ( varGroupDeclaration )* ( statement )* Keyword_END_METHOD -> ^( METHOD[isVirtual, $methodName.data, $retType.typename] ( varGroupDeclaration )* ( statement )* ) ;
	[GrammarRule("methodDefinition")]
	private AstParserRuleReturnScope<object, IToken> methodDefinition()
	{
		// The scope collects the rule's result: the start and stop tokens, and the tree once the
		// rewrite runs; every early return hands it back with whatever has been filled in so far.
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		// The first lookahead token is recorded before anything is consumed, so the token
		// boundaries set at the end cover the whole method from the METHOD keyword onward.
		retval.Start = input.LT(1);

		object root_0 = null;

		IToken Keyword_METHOD82 = null;
		IToken Keyword_VIRTUAL83 = null;
		IToken Special_COLON85 = null;
		IToken Keyword_END_METHOD88 = null;
		STgrammarParser.simpleIdentifier_return methodName = default(STgrammarParser.simpleIdentifier_return);
		STgrammarParser.nongenericTypeName_return retType = default(STgrammarParser.nongenericTypeName_return);
		AstParserRuleReturnScope<object, IToken> hdr = default(AstParserRuleReturnScope<object, IToken>);
		AstParserRuleReturnScope<object, IToken> mthStmts = default(AstParserRuleReturnScope<object, IToken>);

		object Keyword_METHOD82_tree=null;
		object Keyword_VIRTUAL83_tree=null;
		object Special_COLON85_tree=null;
		object Keyword_END_METHOD88_tree=null;
		RewriteRuleTokenStream stream_Special_COLON = new RewriteRuleTokenStream(adaptor,"token Special_COLON");
		RewriteRuleTokenStream stream_Keyword_METHOD = new RewriteRuleTokenStream(adaptor,"token Keyword_METHOD");
		RewriteRuleTokenStream stream_Keyword_VIRTUAL = new RewriteRuleTokenStream(adaptor,"token Keyword_VIRTUAL");
		RewriteRuleTokenStream stream_Keyword_END_METHOD = new RewriteRuleTokenStream(adaptor,"token Keyword_END_METHOD");
		RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
		RewriteRuleSubtreeStream stream_varGroupDeclaration = new RewriteRuleSubtreeStream(adaptor,"rule varGroupDeclaration");
		RewriteRuleSubtreeStream stream_statement = new RewriteRuleSubtreeStream(adaptor,"rule statement");
		RewriteRuleSubtreeStream stream_nongenericTypeName = new RewriteRuleSubtreeStream(adaptor,"rule nongenericTypeName");

		// Stays false unless a VIRTUAL token follows METHOD and the parser is not speculating; the
		// value is passed into the MethodNode built by the rewrite.
		bool isVirtual = false;
		// Pushes a description used by this parser's error handling; the matching pop runs only
		// after the whole rule has matched with backtracking at zero.
		m_Paraphrases.Push("method");

		try 
		{
			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2435:43: Keyword_METHOD ( Keyword_VIRTUAL )? simpleIdentifier ( Special_COLON nongenericTypeName )? ( varGroupDeclaration )* ( statement )* Keyword_END_METHOD
			{
			// Match consumes the METHOD keyword; when a speculative parse fails, state.failed is
			// set and the rule returns at once without building a tree.
			Keyword_METHOD82=(IToken)Match(input,Keyword_METHOD,Follow._Keyword_METHOD_in_methodDefinition3426); if (state.failed) return retval; 
			// Tokens and subtrees are collected into the rewrite streams only when backtracking is
			// zero, because trees are built only on the real parse.
			if ( (state.backtracking==0) ) stream_Keyword_METHOD.Add(Keyword_METHOD82);

			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2435:58: ( Keyword_VIRTUAL )?
			int alt47 = 2;
			// A single token of lookahead chooses the optional VIRTUAL branch; any other token
			// leaves alt47 at 2, and the switch then skips it.
			int LA47_0 = input.LA(1);

			if ((LA47_0 == Keyword_VIRTUAL))
			{
				alt47 = 1;
			}
			switch (alt47)
			{
			case 1:
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2435:60: Keyword_VIRTUAL
				{
				Keyword_VIRTUAL83=(IToken)Match(input,Keyword_VIRTUAL,Follow._Keyword_VIRTUAL_in_methodDefinition3429); if (state.failed) return retval; 
				if ( (state.backtracking==0) ) stream_Keyword_VIRTUAL.Add(Keyword_VIRTUAL83);

				if ( (state.backtracking==0) )
				{
				   // The flag is set only after the VIRTUAL token has been matched, so a failed
				   // match leaves it false.
				   isVirtual = true; 
				}
				}
				break;

			}

			// PushFollow records what may follow the identifier, for error recovery inside
			// simpleIdentifier; PopFollow removes it once the call returns.
			PushFollow(Follow._simpleIdentifier_in_methodDefinition3439);
			methodName = simpleIdentifier();
			PopFollow();
			if (state.failed) return retval;
			if ( (state.backtracking==0) ) stream_simpleIdentifier.Add(methodName.Tree);
			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2436:27: ( Special_COLON nongenericTypeName )?
			int alt48 = 2;
			// The return type is optional and is present only when a colon comes next, as in
			// "METHOD Foo : INT"; without the colon, retType stays null.
			int LA48_0 = input.LA(1);

			if ((LA48_0 == Special_COLON))
			{
				alt48 = 1;
			}
			switch (alt48)
			{
			case 1:
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2436:28: Special_COLON nongenericTypeName
				{
				Special_COLON85=(IToken)Match(input,Special_COLON,Follow._Special_COLON_in_methodDefinition3442); if (state.failed) return retval; 
				if ( (state.backtracking==0) ) stream_Special_COLON.Add(Special_COLON85);

				PushFollow(Follow._nongenericTypeName_in_methodDefinition3446);
				// retType is kept in a label because the rewrite reads its typename array for the
				// MethodNode.
				retType = nongenericTypeName();
				PopFollow();
				if (state.failed) return retval;
				if ( (state.backtracking==0) ) stream_nongenericTypeName.Add(retType.Tree);
				}
				break;

			}

			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2437:9: ( varGroupDeclaration )*
			while (true)
			{
				// Each pass looks at one token. The loop keeps parsing variable groups while that
				// token is VAR, VAR_TEMP or any type in the VAR_EXTERNAL..VAR_OUTPUT range, so the
				// range check depends on how those token types are numbered.
				int alt49 = 2;
				int LA49_0 = input.LA(1);

				if ((LA49_0 == Keyword_VAR || (LA49_0 >= Keyword_VAR_EXTERNAL && LA49_0 <= Keyword_VAR_OUTPUT) || LA49_0 == Keyword_VAR_TEMP))
				{
					alt49 = 1;
				}

				if (alt49 != 1)
					break;

				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2437:9: varGroupDeclaration
				{
				PushFollow(Follow._varGroupDeclaration_in_methodDefinition3450);
				// hdr is overwritten on every pass; each group's tree survives only in
				// stream_varGroupDeclaration.
				hdr = varGroupDeclaration();
				PopFollow();
				if (state.failed) return retval;
				if ( (state.backtracking==0) ) stream_varGroupDeclaration.Add(hdr.Tree);
				}
			}

			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2438:9: ( statement )*
			while (true)
			{
				int alt50 = 2;
				int LA50_0 = input.LA(1);

				// This is the set of token types that may begin a statement, given as literal type
				// numbers and ranges; any token outside it ends the statement loop, after which
				// END_METHOD must come next.
				if ((LA50_0 == 52 || LA50_0 == 59 || LA50_0 == 72 || (LA50_0 >= Keyword_BYTE && LA50_0 <= Keyword_CASE) || LA50_0 == 80 || LA50_0 == 82 || LA50_0 == 106 || LA50_0 == 108 || LA50_0 == 110 || LA50_0 == 115 || LA50_0 == 118 || (LA50_0 >= Keyword_LINT && LA50_0 <= Keyword_LREAL) || LA50_0 == 127 || LA50_0 == 129 || LA50_0 == 135 || LA50_0 == 142 || LA50_0 == 144 || LA50_0 == 147 || LA50_0 == 151 || LA50_0 == 154 || LA50_0 == 157 || LA50_0 == 161 || (LA50_0 >= Keyword_UDINT && LA50_0 <= Keyword_ULINT) || LA50_0 == 169 || LA50_0 == 181 || LA50_0 == 183 || (LA50_0 >= Keyword_XOR && LA50_0 <= Literal_LTIME_OF_DAY) || (LA50_0 >= Literal_OCTINTEGER && LA50_0 <= Literal_TIME_OF_DAY) || (LA50_0 >= Special_L_PAREN && LA50_0 <= Special_MINUS) || LA50_0 == Special_PLUS || LA50_0 == Special_SEMICOLON))
				{
					alt50 = 1;
				}

				if (alt50 != 1)
					break;

				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2438:9: statement
				{
				PushFollow(Follow._statement_in_methodDefinition3454);
				// Variable groups are all read before any statement, so a VAR block placed after a
				// statement does not start another group; it ends the statement loop, and the
				// END_METHOD match then fails.
				mthStmts = statement();
				PopFollow();
				if (state.failed) return retval;
				if ( (state.backtracking==0) ) stream_statement.Add(mthStmts.Tree);
				}
			}

			// If the loops stop on a token other than END_METHOD, Match either sets state.failed
			// while backtracking or raises a RecognitionException that the catch block below
			// handles.
			Keyword_END_METHOD88=(IToken)Match(input,Keyword_END_METHOD,Follow._Keyword_END_METHOD_in_methodDefinition3459); if (state.failed) return retval; 
			if ( (state.backtracking==0) ) stream_Keyword_END_METHOD.Add(Keyword_END_METHOD88);



			// AST REWRITE
			// elements:          statement, varGroupDeclaration, methodName, retType
			// rule labels:       retval
			if ( (state.backtracking==0) ) {
			// The rewrite replaces the tree built so far; root_0 starts again as an empty nil node
			// that will hold the single METHOD subtree.
			retval.Tree = root_0;
			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

			root_0 = adaptor.Nil();
			// 2440:9: -> ^( METHOD[isVirtual, $methodName.data, $retType.typename] ( varGroupDeclaration )* ( statement )* )
			{
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2440:12: ^( METHOD[isVirtual, $methodName.data, $retType.typename] ( varGroupDeclaration )* ( statement )* )
				{
				object root_1 = adaptor.Nil();
				// The MethodNode gets the METHOD token type, the virtual flag, the name's data and
				// the return type's typename; a missing return type is passed as a null string
				// array.
				root_1 = adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.MethodNode(METHOD, isVirtual, (methodName!=null?methodName.data:default(string)), (retType!=null?retType.typename:default(string[]))), root_1);

				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2440:101: ( varGroupDeclaration )*
				while ( stream_varGroupDeclaration.HasNext )
				{
					adaptor.AddChild(root_1, stream_varGroupDeclaration.NextTree());

				}
				// Reset rewinds the stream so it could be read again within this rewrite.
				stream_varGroupDeclaration.Reset();
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2440:123: ( statement )*
				while ( stream_statement.HasNext )
				{
					adaptor.AddChild(root_1, stream_statement.NextTree());

				}
				stream_statement.Reset();

				// The METHOD subtree hangs under a nil root; RulePostProcessing below turns a nil
				// root with one child into that child.
				adaptor.AddChild(root_0, root_1);
				}

			}

			retval.Tree = root_0;}
			}

			// LT(-1) is the last token consumed, normally END_METHOD, which closes the span begun
			// by retval.Start.
			retval.Stop = input.LT(-1);

			if ( (state.backtracking==0) )
			{
			retval.Tree = adaptor.RulePostProcessing(root_0);
			// Token boundaries are set on the finished tree so that later stages can map the node
			// back to its source range.
			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
			}
			if ( (state.backtracking==0) )
			{
			// The pop mirrors the push made before the try block.
			m_Paraphrases.Pop();
			}

		}
		catch (RecognitionException re) 
		{
			// The error is reported first, then Recover skips input to resynchronize, and the
			// scope receives an error node spanning from the rule's first token to the last one
			// consumed, so callers still get a tree.
			ReportError(re);
			Recover(input,re);
			retval.Tree = adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

		}
		return retval;

	}
	// $ANTLR end "methodDefinition"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_initBlockDefinition() { DebugEnterRule(GrammarFileName, "initBlockDefinition"); }
	/// <summary>
	/// Conditional means calls to this method are dropped unless the ANTLR_TRACE symbol is defined
	/// where the call is written.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_initBlockDefinition() { DebugExitRule(GrammarFileName, "initBlockDefinition"); }

	// $ANTLR start "initBlockDefinition"
	// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2451:1: initBlockDefinition : Keyword_INIT ( statement )* Keyword_END_INIT -> ^( INIT[$Keyword_INIT, true, \"init\"] ( statement )* ) ;
	[GrammarRule("initBlockDefinition")]
	private AstParserRuleReturnScope<object, IToken> initBlockDefinition()
	{
		// This rule, unlike methodDefinition, is wrapped in TraceIn/TraceOut with rule index 368;
		// TraceOut is in the finally block, so it runs on every exit path.
		TraceIn("initBlockDefinition", 368);
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);
		object root_0 = null;

		IToken Keyword_INIT90 = null;
		IToken Keyword_END_INIT92 = null;
		AstParserRuleReturnScope<object, IToken> stmts = default(AstParserRuleReturnScope<object, IToken>);

		object Keyword_INIT90_tree=null;
		object Keyword_END_INIT92_tree=null;
		RewriteRuleTokenStream stream_Keyword_INIT = new RewriteRuleTokenStream(adaptor,"token Keyword_INIT");
		RewriteRuleTokenStream stream_Keyword_END_INIT = new RewriteRuleTokenStream(adaptor,"token Keyword_END_INIT");
		RewriteRuleSubtreeStream stream_statement = new RewriteRuleSubtreeStream(adaptor,"rule statement");
		// The label pushed here names an init block, so error text raised inside it refers to that
		// block rather than to a method.
		m_Paraphrases.Push("init block");
		try 
		{
			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2452:23: Keyword_INIT ( statement )* Keyword_END_INIT
			{
			// An init block is just INIT, any number of statements and END_INIT; it takes no name,
			// return type or variable groups.
			Keyword_INIT90=(IToken)Match(input,Keyword_INIT,Follow._Keyword_INIT_in_initBlockDefinition3503); if (state.failed) return retval; 
			if ( (state.backtracking==0) ) stream_Keyword_INIT.Add(Keyword_INIT90);

			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2453:9: ( statement )*
			while (true)
			{
				int alt51 = 2;
				int LA51_0 = input.LA(1);

				// The same statement-start set as in methodDefinition; a token outside it ends the
				// loop and END_INIT must follow.
				if ((LA51_0 == 52 || LA51_0 == 59 || LA51_0 == 72 || (LA51_0 >= Keyword_BYTE && LA51_0 <= Keyword_CASE) || LA51_0 == 80 || LA51_0 == 82 || LA51_0 == 106 || LA51_0 == 108 || LA51_0 == 110 || LA51_0 == 115 || LA51_0 == 118 || (LA51_0 >= Keyword_LINT && LA51_0 <= Keyword_LREAL) || LA51_0 == 127 || LA51_0 == 129 || LA51_0 == 135 || LA51_0 == 142 || LA51_0 == 144 || LA51_0 == 147 || LA51_0 == 151 || LA51_0 == 154 || LA51_0 == 157 || LA51_0 == 161 || (LA51_0 >= Keyword_UDINT && LA51_0 <= Keyword_ULINT) || LA51_0 == 169 || LA51_0 == 181 || LA51_0 == 183 || (LA51_0 >= Keyword_XOR && LA51_0 <= Literal_LTIME_OF_DAY) || (LA51_0 >= Literal_OCTINTEGER && LA51_0 <= Literal_TIME_OF_DAY) || (LA51_0 >= Special_L_PAREN && LA51_0 <= Special_MINUS) || LA51_0 == Special_PLUS || LA51_0 == Special_SEMICOLON))
				{
					alt51 = 1;
				}

				if (alt51 != 1)
					break;

				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2453:9: statement
				{
				PushFollow(Follow._statement_in_initBlockDefinition3505);
				// stmts holds only the latest statement's result; all statement trees are kept in
				// stream_statement.
				stmts = statement();
				PopFollow();
				if (state.failed) return retval;
				if ( (state.backtracking==0) ) stream_statement.Add(stmts.Tree);
				}
			}

			Keyword_END_INIT92=(IToken)Match(input,Keyword_END_INIT,Follow._Keyword_END_INIT_in_initBlockDefinition3508); if (state.failed) return retval; 
			if ( (state.backtracking==0) ) stream_Keyword_END_INIT.Add(Keyword_END_INIT92);



			// AST REWRITE
			// elements:          statement
			// rule labels:       retval
			if ( (state.backtracking==0) ) {
			retval.Tree = root_0;
			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

			root_0 = adaptor.Nil();
			// 2456:9: -> ^( INIT[$Keyword_INIT, true, \"init\"] ( statement )* )
			{
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2456:12: ^( INIT[$Keyword_INIT, true, \"init\"] ( statement )* )
				{
				object root_1 = adaptor.Nil();
				// The node's name is fixed as "init", it is given no return type, and
				// MethodType.Init marks its kind, so later stages can tell it apart from an
				// ordinary method.
				root_1 = adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.MethodNode(INIT, true, "init", null, RALROVO.SharkPLC.Compiler.STLib.MethodType.Init), root_1);

				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2456:69: ( statement )*
				while ( stream_statement.HasNext )
				{
					// Statements become children in source order; an empty block yields an INIT
					// node with no children.
					adaptor.AddChild(root_1, stream_statement.NextTree());

				}
				stream_statement.Reset();

				adaptor.AddChild(root_0, root_1);
				}

			}

			retval.Tree = root_0;}
			}

			// Stop is the END_INIT token on a successful parse.
			retval.Stop = input.LT(-1);

			if ( (state.backtracking==0) )
			{
			retval.Tree = adaptor.RulePostProcessing(root_0);
			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
			}
			if ( (state.backtracking==0) )
			{
			m_Paraphrases.Pop();
			}

		}
		catch (RecognitionException re) 
		{
			ReportError(re);
			Recover(input,re);
			// On a recognition error the result is an error node in place of the INIT subtree; the
			// paraphrase pushed above is not popped on this path.
			retval.Tree = adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

		}
		finally 
		{
			TraceOut("initBlockDefinition", 368);
		}
		return retval;

	}
	// $ANTLR end "initBlockDefinition"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_finishBlockDefinition() { DebugEnterRule(GrammarFileName, "finishBlockDefinition"); }
	/// <summary>
	/// Conditional means calls to this method are dropped unless the ANTLR_TRACE symbol is defined
	/// where the call is written.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_finishBlockDefinition() { DebugExitRule(GrammarFileName, "finishBlockDefinition"); }

	// $ANTLR start "finishBlockDefinition"
	// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2468:1: finishBlockDefinition : Keyword_FINISH ( statement )* Keyword_END_FINISH -> ^( FINISH[$Keyword_FINISH, true, \"finish\"] ( statement )* ) ;
	[GrammarRule("finishBlockDefinition")]
	private AstParserRuleReturnScope<object, IToken> finishBlockDefinition()
	{
		// Trace index 369 sets this rule apart from initBlockDefinition, which it mirrors token
		// for token.
		TraceIn("finishBlockDefinition", 369);
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);
		object root_0 = null;

		IToken Keyword_FINISH93 = null;
		IToken Keyword_END_FINISH95 = null;
		AstParserRuleReturnScope<object, IToken> stmts = default(AstParserRuleReturnScope<object, IToken>);

		object Keyword_FINISH93_tree=null;
		object Keyword_END_FINISH95_tree=null;
		RewriteRuleTokenStream stream_Keyword_FINISH = new RewriteRuleTokenStream(adaptor,"token Keyword_FINISH");
		RewriteRuleTokenStream stream_Keyword_END_FINISH = new RewriteRuleTokenStream(adaptor,"token Keyword_END_FINISH");
		RewriteRuleSubtreeStream stream_statement = new RewriteRuleSubtreeStream(adaptor,"rule statement");
		// The label pushed here names a finish block, so errors raised inside it are described in
		// terms of that block.
		m_Paraphrases.Push("finish block");
		try 
		{
			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2469:26: Keyword_FINISH ( statement )* Keyword_END_FINISH
			{
			Keyword_FINISH93=(IToken)Match(input,Keyword_FINISH,Follow._Keyword_FINISH_in_finishBlockDefinition3546); if (state.failed) return retval; 
			if ( (state.backtracking==0) ) stream_Keyword_FINISH.Add(Keyword_FINISH93);

			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2470:9: ( statement )*
			while (true)
			{
				int alt52 = 2;
				int LA52_0 = input.LA(1);

				// The same statement-start set as in the other two rules; a token outside it ends
				// the loop and END_FINISH must follow.
				if ((LA52_0 == 52 || LA52_0 == 59 || LA52_0 == 72 || (LA52_0 >= Keyword_BYTE && LA52_0 <= Keyword_CASE) || LA52_0 == 80 || LA52_0 == 82 || LA52_0 == 106 || LA52_0 == 108 || LA52_0 == 110 || LA52_0 == 115 || LA52_0 == 118 || (LA52_0 >= Keyword_LINT && LA52_0 <= Keyword_LREAL) || LA52_0 == 127 || LA52_0 == 129 || LA52_0 == 135 || LA52_0 == 142 || LA52_0 == 144 || LA52_0 == 147 || LA52_0 == 151 || LA52_0 == 154 || LA52_0 == 157 || LA52_0 == 161 || (LA52_0 >= Keyword_UDINT && LA52_0 <= Keyword_ULINT) || LA52_0 == 169 || LA52_0 == 181 || LA52_0 == 183 || (LA52_0 >= Keyword_XOR && LA52_0 <= Literal_LTIME_OF_DAY) || (LA52_0 >= Literal_OCTINTEGER && LA52_0 <= Literal_TIME_OF_DAY) || (LA52_0 >= Special_L_PAREN && LA52_0 <= Special_MINUS) || LA52_0 == Special_PLUS || LA52_0 == Special_SEMICOLON))
				{
					alt52 = 1;
				}

				if (alt52 != 1)
					break;

				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2470:9: statement
				{
				PushFollow(Follow._statement_in_finishBlockDefinition3548);
				stmts = statement();
				PopFollow();
				if (state.failed) return retval;
				if ( (state.backtracking==0) ) stream_statement.Add(stmts.Tree);
				}
			}

			Keyword_END_FINISH95=(IToken)Match(input,Keyword_END_FINISH,Follow._Keyword_END_FINISH_in_finishBlockDefinition3551); if (state.failed) return retval; 
			if ( (state.backtracking==0) ) stream_Keyword_END_FINISH.Add(Keyword_END_FINISH95);



			// AST REWRITE
			// elements:          statement
			// rule labels:       retval
			if ( (state.backtracking==0) ) {
			retval.Tree = root_0;
			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

			root_0 = adaptor.Nil();
			// 2473:9: -> ^( FINISH[$Keyword_FINISH, true, \"finish\"] ( statement )* )
			{
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2473:12: ^( FINISH[$Keyword_FINISH, true, \"finish\"] ( statement )* )
				{
				object root_1 = adaptor.Nil();
				// The node's name is fixed as "finish", it has no return type, and
				// MethodType.Finish marks its kind; its only children are the block's statements.
				root_1 = adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.MethodNode(FINISH, true, "finish", null, RALROVO.SharkPLC.Compiler.STLib.MethodType.Finish), root_1);

				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2473:71: ( statement )*
				while ( stream_statement.HasNext )
				{
					adaptor.AddChild(root_1, stream_statement.NextTree());

				}
				stream_statement.Reset();

				adaptor.AddChild(root_0, root_1);
				}

			}

			retval.Tree = root_0;}
			}

			// Stop is the END_FINISH token on a successful parse.
			retval.Stop = input.LT(-1);

			if ( (state.backtracking==0) )
			{
			retval.Tree = adaptor.RulePostProcessing(root_0);
			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
			}
			if ( (state.backtracking==0) )
			{
			m_Paraphrases.Pop();
			}

		}
		catch (RecognitionException re) 
		{
			ReportError(re);
			Recover(input,re);
			// As in the other rules, the error node spans from the FINISH token to the last token
			// consumed before recovery.
			retval.Tree = adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

		}
		finally 
		{
			TraceOut("finishBlockDefinition", 369);
		}
		return retval;

	}
	// $ANTLR end "finishBlockDefinition"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_variableModifierSpec() { DebugEnterRule(GrammarFileName, "variableModifierSpec"); }
	/// <summary>
	/// Conditional means calls to this method are dropped unless the ANTLR_TRACE symbol is defined
	/// where the call is written.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_variableModifierSpec() { DebugExitRule(GrammarFileName, "variableModifierSpec"); }

	// $ANTLR start "variableModifierSpec"
	// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2492:1: variableModifierSpec[ref RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags flgs] : ( Keyword_R_EDGE | Keyword_F_EDGE );
	[GrammarRule("variableModifierSpec")]
	private AstParserRuleReturnScope<object, IToken> variableModifierSpec(ref RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags flgs)
	{
		// flgs is passed by reference, so the caller's flag set is updated in place and bits from
		// earlier calls are kept.
		TraceIn("variableModifierSpec", 378);
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);
		object root_0 = null;

		IToken Keyword_R_EDGE96 = null;
		IToken Keyword_F_EDGE97 = null;

		object Keyword_R_EDGE96_tree=null;
		object Keyword_F_EDGE97_tree=null;

		try 
		{
			// This rule has no rewrite; the keyword token itself is added as a child of this nil
			// root, and post-processing then reduces the result to that token node.
			root_0 = adaptor.Nil();

			// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2493:145: ( Keyword_R_EDGE | Keyword_F_EDGE )
			int alt53 = 3;
			// alt53 starts at 3, a value no case handles: if the next token is neither R_EDGE nor
			// F_EDGE, nothing is consumed, no error is raised, flgs is unchanged and the tree is
			// an empty nil node.
			int LA53_0 = input.LA(1);

			if ((LA53_0 == Keyword_R_EDGE))
			{
				alt53 = 1;
			}
			else if ((LA53_0 == Keyword_F_EDGE))
			{
				alt53 = 2;
			}
			switch (alt53)
			{
			case 1:
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2495:5: Keyword_R_EDGE
				{
				Keyword_R_EDGE96=(IToken)Match(input,Keyword_R_EDGE,Follow._Keyword_R_EDGE_in_variableModifierSpec3581); if (state.failed) return retval;
				if ( (state.backtracking==0) ) {
				// The matched keyword becomes a plain token node in the tree, apart from the flag
				// recorded below.
				Keyword_R_EDGE96_tree = adaptor.Create(Keyword_R_EDGE96);
				adaptor.AddChild(root_0, Keyword_R_EDGE96_tree);
				}

				if ( (state.backtracking==0) )
				{
				   // The REdge bit is OR-ed in, leaving any bits already set; repeated calls with
				   // both edges would leave REdge and FEdge both set.
				   flgs |= RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags.REdge; 
				}

				}
				break;
			case 2:
				// RALROVO.SharkPLC.Compiler/Grammar/ST/STgrammar.g:2497:7: Keyword_F_EDGE
				{
				Keyword_F_EDGE97=(IToken)Match(input,Keyword_F_EDGE,Follow._Keyword_F_EDGE_in_variableModifierSpec3587); if (state.failed) return retval;
				if ( (state.backtracking==0) ) {
				Keyword_F_EDGE97_tree = adaptor.Create(Keyword_F_EDGE97);
				adaptor.AddChild(root_0, Keyword_F_EDGE97_tree);
				}

				if ( (state.backtracking==0) )
				{
				   // The same as the rising-edge case, but with the FEdge bit.
				   flgs |= RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags.FEdge; 
				}

				}
				break;

			}
			// Stop is the edge keyword when one was matched; when none was, LT(-1) is the token
			// before this rule began.
			retval.Stop = input.LT(-1);

			if ( (state.backtracking==0) )
			{
			retval.Tree = adaptor.RulePostProcessing(root_0);
			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
			}
		}
		catch (RecognitionException re) 
		{
			ReportError(re);
			Recover(input,re);
			// On error the caller still gets an error node, and any flag set before the failure
			// stays in flgs.
			retval.Tree = adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

		}
		finally 
		{
			// TraceOut runs on every exit path, including an early return after a failed
			// speculative match.
			TraceOut("variableModifierSpec", 378);
		}
		return retval;

	}
	// $ANTLR end "variableModifierSpec"

	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_variableFlagSpec() { DebugEnterRule(GrammarFileName, "variableFlagSpec"); }
	/// <summary>
	/// Conditional means calls to this method are dropped unless the ANTLR_TRACE symbol is defined
	/// where the call is written.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_variableFlagSpec() { DebugExitRule(GrammarFileName, "variableFlagSpec"); }
}
}
