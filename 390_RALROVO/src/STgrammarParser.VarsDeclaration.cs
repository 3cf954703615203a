/*
 * Parser rules for variable declarations. The flag rule matches one of three keywords and ORs the
 * matching bit into a flags value passed by reference. The declaration rule reads a name list, a
 * colon, a type, modifiers and a semicolon, then builds a VarDeclNode that carries the flags and
 * names and has the type subtree as its child. Both rules share the parser's input stream, tree
 * adaptor and backtracking state. Trees are built and flags are changed only when backtracking is
 * zero, so speculative parses leave no side effects.
 */
using System.Diagnostics;
using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser {

	/// <summary>
	/// Matches at most one of RETAIN, NON_RETAIN or CONSTANT and adds the matching flag to the
	/// caller's value, so flags already set by the caller are kept.
	/// </summary>
	[GrammarRule("variableFlagSpec")]
	private AstParserRuleReturnScope<object, Antlr.Runtime.IToken> variableFlagSpec(ref RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags flgs)
	{
		AstParserRuleReturnScope<object, Antlr.Runtime.IToken> retval = new AstParserRuleReturnScope<object, Antlr.Runtime.IToken>();
		retval.Start = input.LT(1);

		object
		root_0 = null;

		Antlr.Runtime.IToken
		Keyword_RETAIN1 = null;
		Antlr.Runtime.IToken
		Keyword_NON_RETAIN2 = null;
		Antlr.Runtime.IToken
		Keyword_CONSTANT3 = null;

		object
		Keyword_RETAIN1_tree = null;
		object
		Keyword_NON_RETAIN2_tree = null;
		object
		Keyword_CONSTANT3_tree = null;

		// ORing in None leaves the caller's flags as they were.
		flgs |= RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags.None;

		try 
		{
			// Ast/STgrammar.g3:88:4: ( ( Keyword_RETAIN | Keyword_NON_RETAIN | Keyword_CONSTANT ) )
			// Ast/STgrammar.g3:89:4: ( Keyword_RETAIN | Keyword_NON_RETAIN | Keyword_CONSTANT )
			{
			root_0 = (object)adaptor.Nil();

			// Ast/STgrammar.g3:89:4: ( Keyword_RETAIN | Keyword_NON_RETAIN | Keyword_CONSTANT )
			int alt4 = 4;
			switch ( input.LA(1) )
			{
			case Keyword_RETAIN:
				{
				alt4 = 1;
				}
				break;
			case Keyword_NON_RETAIN:
				{
				alt4 = 2;
				}
				break;
			case Keyword_CONSTANT:
				{
				alt4 = 3;
				}
				break;
			}

			switch (alt4) 
			{
			case 1 :
				// Ast/STgrammar.g3:89:6: Keyword_RETAIN
				{
				// If a backtracking Match fails, state.failed is set and the rule returns at once
				// with no Stop or Tree, so the caller must check state.failed before using the
				// result.
				Keyword_RETAIN1 = (IToken)Match(input,Keyword_RETAIN,Follow._Keyword_RETAIN_in_variableFlagSpec3611); if (state.failed) return retval;
				if ( state.backtracking == 0 )
				{Keyword_RETAIN1_tree = (object)adaptor.Create(Keyword_RETAIN1);
				adaptor.AddChild(root_0, Keyword_RETAIN1_tree);
				}
				if ( state.backtracking == 0 )
				{
				// Keeping this inside the backtracking check means a speculative parse that is
				// later abandoned cannot leave RETAIN set on the caller's flags.
				flgs |= RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags.Retain;
				}

				}
				break;
			case 2 :
				// Ast/STgrammar.g3:90:6: Keyword_NON_RETAIN
				{
				Keyword_NON_RETAIN2 = (IToken)Match(input,Keyword_NON_RETAIN,Follow._Keyword_NON_RETAIN_in_variableFlagSpec3619); if (state.failed) return retval;
				if ( state.backtracking == 0 )
				{Keyword_NON_RETAIN2_tree = (object)adaptor.Create(Keyword_NON_RETAIN2);
				adaptor.AddChild(root_0, Keyword_NON_RETAIN2_tree);
				}
				if ( state.backtracking == 0 )
				{
				flgs |= RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags.NonRetain;
				}

				}
				break;
			case 3 :
				// Ast/STgrammar.g3:91:6: Keyword_CONSTANT
				{
				Keyword_CONSTANT3 = (IToken)Match(input,Keyword_CONSTANT,Follow._Keyword_CONSTANT_in_variableFlagSpec3627); if (state.failed) return retval;
				if ( state.backtracking == 0 )
				{Keyword_CONSTANT3_tree = (object)adaptor.Create(Keyword_CONSTANT3);
				adaptor.AddChild(root_0, Keyword_CONSTANT3_tree);
				}
				if ( state.backtracking == 0 )
				{
				flgs |= RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags.Const;
				}

				}
				break;

			}


			}

			// LT(-1) is the last consumed token. When no keyword matched, it is the token before
			// Start.
			retval.Stop = input.LT(-1);

			if (state.backtracking == 0)
			{
			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
			adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
			}
		}
		catch (RecognitionException re)
		{
			// On a recognition error the rule reports it, resynchronises the input, and returns an
			// error node spanning from Start to the last consumed token instead of throwing.
			ReportError(re);
			Recover(input,re);
			retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);

		}
		finally
		{
		}
		return retval;
	}

	/// <summary>
	/// With the Conditional attribute, calls to these empty hooks are removed unless ANTLR_TRACE is
	/// defined.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_varsDeclaration() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_varsDeclaration() {}

	/// <summary>
	/// flgs arrives by value. Changes made by the modifier step stay local to this call and go into
	/// the node it builds, not back to the caller.
	/// </summary>
	[GrammarRule("varsDeclaration")]
	private AstParserRuleReturnScope<object, Antlr.Runtime.IToken> varsDeclaration(RALROVO.SharkPLC.Compiler.Ast.VarDeclNode.VariableFlags flgs)
	{
		AstParserRuleReturnScope<object, Antlr.Runtime.IToken> retval = new AstParserRuleReturnScope<object, Antlr.Runtime.IToken>();
		retval.Start = input.LT(1);

		object
		root_0 = null;

		Antlr.Runtime.IToken
		Special_COLON5 = null;
		Antlr.Runtime.IToken
		Special_SEMICOLON7 = null;
		STgrammarParser.commaSeparatedIdentifierList_return commaSeparatedIdentifierList4 =default(STgrammarParser.commaSeparatedIdentifierList_return);
		AstParserRuleReturnScope<object, Antlr.Runtime.IToken>
		typeSpecification6 =default(AstParserRuleReturnScope<object, Antlr.Runtime.IToken>);
		AstParserRuleReturnScope<object, Antlr.Runtime.IToken>
		variableModifierSpec8 =default(AstParserRuleReturnScope<object, Antlr.Runtime.IToken>);

		RewriteRuleTokenStream
		stream_Special_SEMICOLON=new RewriteRuleTokenStream(adaptor,"token Special_SEMICOLON");
		RewriteRuleTokenStream
		stream_Special_COLON=new RewriteRuleTokenStream(adaptor,"token Special_COLON");
		RewriteRuleSubtreeStream
		stream_variableModifierSpec=new RewriteRuleSubtreeStream(adaptor,"rule variableModifierSpec");
		RewriteRuleSubtreeStream
		stream_typeSpecification=new RewriteRuleSubtreeStream(adaptor,"rule typeSpecification");
		RewriteRuleSubtreeStream
		stream_commaSeparatedIdentifierList=new RewriteRuleSubtreeStream(adaptor,"rule commaSeparatedIdentifierList");
		try 
		{
			// Ast/STgrammar.g3:97:4: ( commaSeparatedIdentifierList Special_COLON typeSpecification variableModifierSpec Special_SEMICOLON -> ^( VARDECL[flgs, $commaSeparatedIdentifierList.data] typeSpecification ) )
			// Ast/STgrammar.g3:98:4: commaSeparatedIdentifierList Special_COLON typeSpecification variableModifierSpec Special_SEMICOLON
			{
			PushFollow(Follow._commaSeparatedIdentifierList_in_varsDeclaration3647);
			commaSeparatedIdentifierList4 = commaSeparatedIdentifierList();
			PopFollow();

			if (state.failed) return retval;
			if ( state.backtracking == 0 ) stream_commaSeparatedIdentifierList.Add(commaSeparatedIdentifierList4.Tree);
			// Colon and semicolon tokens are collected into streams, but the rewrite below never
			// reads them, so they do not appear in the resulting tree.
			Special_COLON5 = (IToken)Match(input,Special_COLON,Follow._Special_COLON_in_varsDeclaration3649); if (state.failed) return retval;
			if ( state.backtracking == 0 ) stream_Special_COLON.Add(Special_COLON5);

			PushFollow(Follow._typeSpecification_in_varsDeclaration3651);
			typeSpecification6 = typeSpecification();
			PopFollow();

			if (state.failed) return retval;
			if ( state.backtracking == 0 ) stream_typeSpecification.Add(typeSpecification6.Tree);
			PushFollow(Follow._variableModifierSpec_in_varsDeclaration3653);
			// The modifier rule runs after the type but before the node is built, so any flags it
			// ORs in are included in the node. For example, a caller passing Retain plus a
			// modifier adding Const gives a node with both.
			variableModifierSpec8 = variableModifierSpec(ref flgs);
			PopFollow();

			if (state.failed) return retval;
			if ( state.backtracking == 0 ) stream_variableModifierSpec.Add(variableModifierSpec8.Tree);
			Special_SEMICOLON7 = (IToken)Match(input,Special_SEMICOLON,Follow._Special_SEMICOLON_in_varsDeclaration3656); if (state.failed) return retval;
			if ( state.backtracking == 0 ) stream_Special_SEMICOLON.Add(Special_SEMICOLON7);



			// AST REWRITE
			// elements:          typeSpecification
			// token labels:
			// rule labels:       retval
			// token list labels:
			// rule list labels:
			// wildcard labels:
			if ( state.backtracking == 0 ) {
			// The rewrite discards the tree built so far and starts a fresh nil root, keeping only
			// what the rewrite template names.
			retval.Tree = root_0;
			RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

			root_0 = (object)adaptor.Nil();
			// 98:96: -> ^( VARDECL[flgs, $commaSeparatedIdentifierList.data] typeSpecification )
			{
				// Ast/STgrammar.g3:98:99: ^( VARDECL[flgs, $commaSeparatedIdentifierList.data] typeSpecification )
				{
				object root_1 = (object)adaptor.Nil();
				// VarDeclNode becomes the root and takes the flags and the identifier list's data.
				// The null check passes the data type's default value when the list result is
				// missing.
				root_1 = (object)adaptor.BecomeRoot(new RALROVO.SharkPLC.Compiler.Ast.VarDeclNode(VARDECL, flgs, commaSeparatedIdentifierList4==null ? default : commaSeparatedIdentifierList4.data), root_1);

				// NextTree takes the single typeSpecification subtree added earlier and makes it
				// the only child of the declaration node.
				adaptor.AddChild(root_1, stream_typeSpecification.NextTree());

				adaptor.AddChild(root_0, root_1);
				}

			}

			retval.Tree = root_0;
			}

			}

			retval.Stop = input.LT(-1);

			if (state.backtracking == 0)
			{
			// RulePostProcessing reduces the nil root holding one child to that child, so the
			// caller receives the VarDeclNode itself.
			retval.Tree = (object)adaptor.RulePostProcessing(root_0);
			adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
			}
		}
		catch (RecognitionException re)
		{
			// Same recovery as the flag rule: on error, the declaration becomes an error node
			// rather than a partial VarDeclNode.
			ReportError(re);
			Recover(input,re);
			retval.Tree = (object)adaptor.ErrorNode(input, retval.Start, input.LT(-1), re);

		}
		finally
		{
		}
		return retval;

	}

	/// <summary>
	/// Trace hooks for the group declaration rule. With the Conditional attribute they compile away
	/// unless ANTLR_TRACE is defined.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_varGroupDeclaration() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_varGroupDeclaration() {}
}
}
