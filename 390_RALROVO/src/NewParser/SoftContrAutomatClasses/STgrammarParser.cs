/*
 * Recognizes operator tokens and builds the OR and XOR layers of Structured Text expressions,
 * using a backtracking recursive-descent parser on the ANTLR runtime. The four *ExpressionType
 * rules each look at one token and match it. Each returns the operator enum in retval.oper
 * together with a one-token tree. orExpression and xorExpression parse a first operand, then loop
 * while a DFA predicts another operator, wrapping the tree built so far in a new binary
 * NaryExpressionNode each time. All rules share the parser's input stream, tree adaptor and state,
 * and build trees or run actions only when state.backtracking is zero.
 */
using System.Diagnostics;
using System;
using Antlr.Runtime;

using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;

using Antlr.Runtime.Tree;
using ITree 		= Antlr.Runtime.Tree.ITree;
using Token 		= Antlr.Runtime.IToken;

using RALROVO.SharkPLC.Compiler.Ast;

using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.Compiler
{
	#pragma warning disable 168, 219
	#pragma warning disable CS0162
	

	public partial class STgrammarParser : Parser
	{

		// $ANTLR start "compExpressionType"
		[GrammarRule("compExpressionType")]
		private STgrammarParser.compExpressionType_return compExpressionType()
		{
			// Start is captured before anything is consumed, so the tree's token boundaries and
			// any error node can span from the rule's first token.
			STgrammarParser.compExpressionType_return retval = new STgrammarParser.compExpressionType_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			Token Special_LESS234 = null;
			Token Special_GREATER235 = null;
			Token Special_LESS_OR_EQUAL236 = null;
			Token Special_GREATER_OR_EQUAL237 = null;

			object Special_LESS234_tree=null;
			object Special_GREATER235_tree=null;
			object Special_LESS_OR_EQUAL236_tree=null;
			object Special_GREATER_OR_EQUAL237_tree=null;

			try 
			{
				// The choice rests on a single token of lookahead, because each comparison
				// operator arrives as its own token type. For "x <= y" positioned at "<=", LA(1)
				// is Special_LESS_OR_EQUAL, alt85 becomes 3 and the rule returns Oper.LessEq. The
				// initial 4 is always overwritten, or the else branch throws.
				int alt85 = 4;
				int LA85_0 = input.LA(1);

				if ( (LA85_0 == Special_LESS) )
				{
					alt85 = 1;
				}
				else if ( (LA85_0 == Special_GREATER) )
				{
					alt85 = 2;
				}
				else if ( (LA85_0 == Special_LESS_OR_EQUAL) )
				{
					alt85 = 3;
				}
				else if ( (LA85_0 == Special_GREATER_OR_EQUAL) )
				{
					alt85 = 4;
				}
				else 
				{
					// While backtracking, the rule signals failure through state.failed and
					// returns, so the caller can try another path with no error reported. Outside
					// backtracking, the exception thrown below is caught by this method's own
					// catch block, not by the caller.
					if (state.backtracking > 0) {state.failed = true; return retval;}
					NoViableAltException nvae_d85s0 =
						new NoViableAltException("", 85, 0, input);

					throw nvae_d85s0;
				}
				switch (alt85) 
				{
				case 1 :
					{
					// The nil root only holds the matched token. RulePostProcessing later
					// collapses a nil root with a single child into that child, so the returned
					// tree is just the operator token node.
					root_0 = (object)adaptor.Nil();

					Special_LESS234=(Token)Match(input,Special_LESS,Follow._Special_LESS_in_compExpressionType4509); if (state.failed) return retval;
					// Tree building and the oper assignment are skipped while backtracking, so a
					// speculative pass leaves retval.Tree and retval.oper unassigned.
					if ( state.backtracking == 0 )
					{Special_LESS234_tree = (object)adaptor.Create(Special_LESS234);
						adaptor.AddChild(root_0, Special_LESS234_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Less; 
					}

					}
					break;
				case 2 :
					{
					root_0 = (object)adaptor.Nil();

					Special_GREATER235=(Token)Match(input,Special_GREATER,Follow._Special_GREATER_in_compExpressionType4518); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_GREATER235_tree = (object)adaptor.Create(Special_GREATER235);
						adaptor.AddChild(root_0, Special_GREATER235_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Greater; 
					}

					}
					break;
				case 3 :
					{
					root_0 = (object)adaptor.Nil();

					Special_LESS_OR_EQUAL236=(Token)Match(input,Special_LESS_OR_EQUAL,Follow._Special_LESS_OR_EQUAL_in_compExpressionType4527); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_LESS_OR_EQUAL236_tree = (object)adaptor.Create(Special_LESS_OR_EQUAL236);
						adaptor.AddChild(root_0, Special_LESS_OR_EQUAL236_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.LessEq; 
					}

					}
					break;
				case 4 :
					{
					root_0 = (object)adaptor.Nil();

					Special_GREATER_OR_EQUAL237=(Token)Match(input,Special_GREATER_OR_EQUAL,Follow._Special_GREATER_OR_EQUAL_in_compExpressionType4536); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_GREATER_OR_EQUAL237_tree = (object)adaptor.Create(Special_GREATER_OR_EQUAL237);
						adaptor.AddChild(root_0, Special_GREATER_OR_EQUAL237_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.GreaterEq; 
					}

					}
					break;

				}
				// LT(-1) is the last token consumed, which in this rule is the operator itself.
				retval.Stop = input.LT(-1);

				if ( (state.backtracking==0) )
				{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
					adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
			}

				catch (RecognitionException re)
				{
					// ReportError and Recover resynchronize the token stream. The returned error
					// node spans from Start to the last consumed token. retval.oper is not
					// assigned on this path, so a caller should not read it after a recognition
					// error.
					ReportError(re);
					Recover(input,re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
				}
			finally 
			{
			}
			return retval;
		}
		/// <summary>
		/// Because of the Conditional attribute, calls to these empty virtual hooks are kept only
		/// in builds that define ANTLR_TRACE. Subclasses can override them to trace rule entry and
		/// exit.
		/// </summary>
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_addExpressionType() {}
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_addExpressionType() {}

		// $ANTLR start "addExpressionType"
		[GrammarRule("addExpressionType")]
		private STgrammarParser.addExpressionType_return addExpressionType()
		{
			STgrammarParser.addExpressionType_return retval = new STgrammarParser.addExpressionType_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			Token Special_PLUS238 = null;
			Token Special_MINUS239 = null;

			object Special_PLUS238_tree=null;
			object Special_MINUS239_tree=null;

			try 
			{
				// Same one-token decision as compExpressionType: "+" yields Oper.Add and "-"
				// yields Oper.Sub. Any other token ends in a NoViableAltException, or in a silent
				// failure while backtracking.
				int alt86 = 2;
				int LA86_0 = input.LA(1);

				if ( (LA86_0 == Special_PLUS) )
				{
					alt86 = 1;
				}
				else if ( (LA86_0 == Special_MINUS) )
				{
					alt86 = 2;
				}
				else 
				{
					if (state.backtracking > 0) {state.failed = true; return retval;}
					NoViableAltException nvae_d86s0 =
						new NoViableAltException("", 86, 0, input);

					throw nvae_d86s0;
				}
				switch (alt86) 
				{
				case 1 :
					{
					root_0 = (object)adaptor.Nil();

					// Match consumes the token only if its type is Special_PLUS. On a mismatch
					// while backtracking it sets state.failed instead, which is why every Match is
					// followed by a failed check.
					Special_PLUS238=(Token)Match(input,Special_PLUS,Follow._Special_PLUS_in_addExpressionType4556); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_PLUS238_tree = (object)adaptor.Create(Special_PLUS238);
						adaptor.AddChild(root_0, Special_PLUS238_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Add; 
					}

					}
					break;
				case 2 :
					{
					root_0 = (object)adaptor.Nil();

					Special_MINUS239=(Token)Match(input,Special_MINUS,Follow._Special_MINUS_in_addExpressionType4565); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_MINUS239_tree = (object)adaptor.Create(Special_MINUS239);
						adaptor.AddChild(root_0, Special_MINUS239_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Sub; 
					}

					}
					break;

				}
				retval.Stop = input.LT(-1);

				if ( (state.backtracking==0) )
				{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
					adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
			}

				catch (RecognitionException re)
				{
					ReportError(re);
					Recover(input,re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
				}
			finally 
			{
			}
			return retval;
		}
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_mulExpressionType() {}
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_mulExpressionType() {}

		// $ANTLR start "mulExpressionType"
		[GrammarRule("mulExpressionType")]
		private STgrammarParser.mulExpressionType_return mulExpressionType()
		{
			STgrammarParser.mulExpressionType_return retval = new STgrammarParser.mulExpressionType_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			Token Special_DIVIDE240 = null;
			Token Special_MULTIPLY241 = null;
			Token Keyword_MOD242 = null;

			object Special_DIVIDE240_tree=null;
			object Special_MULTIPLY241_tree=null;
			object Keyword_MOD242_tree=null;

			try 
			{
				int alt87 = 3;
				// Here the decision is a switch on LA(1). MOD is a keyword token rather than a
				// symbol, but it is chosen exactly like "/" and "*", so "a MOD b" yields Oper.Mod.
				switch (input.LA(1)) 
				{
				case Special_DIVIDE:
					{
					alt87 = 1;
					}
					break;
				case Special_MULTIPLY:
					{
					alt87 = 2;
					}
					break;
				case Keyword_MOD:
					{
					alt87 = 3;
					}
					break;
				default:
					if (state.backtracking > 0) {state.failed = true; return retval;}
					NoViableAltException nvae_d87s0 =
						new NoViableAltException("", 87, 0, input);

					throw nvae_d87s0;
				}

				switch (alt87) 
				{
				case 1 :
					{
					root_0 = (object)adaptor.Nil();

					Special_DIVIDE240=(Token)Match(input,Special_DIVIDE,Follow._Special_DIVIDE_in_mulExpressionType4584); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_DIVIDE240_tree = (object)adaptor.Create(Special_DIVIDE240);
						adaptor.AddChild(root_0, Special_DIVIDE240_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Div; 
					}

					}
					break;
				case 2 :
					{
					root_0 = (object)adaptor.Nil();

					Special_MULTIPLY241=(Token)Match(input,Special_MULTIPLY,Follow._Special_MULTIPLY_in_mulExpressionType4592); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_MULTIPLY241_tree = (object)adaptor.Create(Special_MULTIPLY241);
						adaptor.AddChild(root_0, Special_MULTIPLY241_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Mult; 
					}

					}
					break;
				case 3 :
					{
					root_0 = (object)adaptor.Nil();

					Keyword_MOD242=(Token)Match(input,Keyword_MOD,Follow._Keyword_MOD_in_mulExpressionType4600); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Keyword_MOD242_tree = (object)adaptor.Create(Keyword_MOD242);
						adaptor.AddChild(root_0, Keyword_MOD242_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Mod; 
					}

					}
					break;

				}
				retval.Stop = input.LT(-1);

				if ( (state.backtracking==0) )
				{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
					adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
			}

				catch (RecognitionException re)
				{
					ReportError(re);
					Recover(input,re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
				}
			finally 
			{
			}
			return retval;
		}
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_unaryExpressionType() {}
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_unaryExpressionType() {}

		// $ANTLR start "unaryExpressionType"
		[GrammarRule("unaryExpressionType")]
		private STgrammarParser.unaryExpressionType_return unaryExpressionType()
		{
			// The result is a PrefixExpressionNode.Oper value. In the "ref" form, the tree also
			// carries the objectAccess subtree, not just a single token.
			STgrammarParser.unaryExpressionType_return retval = new STgrammarParser.unaryExpressionType_return();
			retval.Start = input.LT(1);

			object root_0 = null;

			Token Special_MINUS243 = null;
			Token Keyword_NOT244 = null;
			Token Keyword_ADR245 = null;
			AstParserRuleReturnScope<object, IToken> objectAccess246 = default(AstParserRuleReturnScope<object, IToken>);

			object Special_MINUS243_tree=null;
			object Keyword_NOT244_tree=null;
			object Keyword_ADR245_tree=null;

			try 
			{
				// Alternatives 1 to 3 are picked by their own token types. Alternative 4 is
				// reached from the several token types listed below and is then narrowed by a text
				// check.
				int alt88 = 4;
				switch (input.LA(1)) 
				{
				case Special_MINUS:
					{
					alt88 = 1;
					}
					break;
				case Keyword_NOT:
					{
					alt88 = 2;
					}
					break;
				case Keyword_ADR:
					{
					alt88 = 3;
					}
					break;
				// All of these token types, numeric and named, route to the objectAccess
				// alternative. The predicate in case 4 then rejects any whose text is not "ref".
				// For example, a Keyword_XOR token here ends in a FailedPredicateException, or in
				// a silent failure while backtracking.
				case 52:
				case 59:
				case Keyword_MOD:
				case Keyword_OR:
				case 154:
				case 157:
				case Keyword_XOR:
					{
					alt88 = 4;
					}
					break;
				default:
					if (state.backtracking > 0) {state.failed = true; return retval;}
					NoViableAltException nvae_d88s0 =
						new NoViableAltException("", 88, 0, input);

					throw nvae_d88s0;
				}

				switch (alt88) 
				{
				case 1 :
					{
					root_0 = (object)adaptor.Nil();

					// Minus is accepted only when the next token is not an integer or real
					// literal, so this rule does not take a minus directly before a number.
					// Example: "-" then Literal_INTEGER makes the predicate false and the rule
					// fails. "-" followed by an identifier passes and returns Oper.Minus.
					if (!((input.LA(2) != Literal_INTEGER && input.LA(2) != Literal_REAL )))
					{
						if (state.backtracking > 0) {state.failed = true; return retval;}
						throw new FailedPredicateException(input, "unaryExpressionType", "input.LA(2) != Literal_INTEGER && input.LA(2) != Literal_REAL ");
					}
					Special_MINUS243=(Token)Match(input,Special_MINUS,Follow._Special_MINUS_in_unaryExpressionType4622); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Special_MINUS243_tree = (object)adaptor.Create(Special_MINUS243);
						adaptor.AddChild(root_0, Special_MINUS243_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.PrefixExpressionNode.Oper.Minus; 
					}

					}
					break;
				case 2 :
					{
					root_0 = (object)adaptor.Nil();

					Keyword_NOT244=(Token)Match(input,Keyword_NOT,Follow._Keyword_NOT_in_unaryExpressionType4630); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Keyword_NOT244_tree = (object)adaptor.Create(Keyword_NOT244);
						adaptor.AddChild(root_0, Keyword_NOT244_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.PrefixExpressionNode.Oper.Not; 
					}

					}
					break;
				case 3 :
					{
					root_0 = (object)adaptor.Nil();

					Keyword_ADR245=(Token)Match(input,Keyword_ADR,Follow._Keyword_ADR_in_unaryExpressionType4639); if (state.failed) return retval;
					if ( state.backtracking == 0 )
					{Keyword_ADR245_tree = (object)adaptor.Create(Keyword_ADR245);
						adaptor.AddChild(root_0, Keyword_ADR245_tree);
					}
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.PrefixExpressionNode.Oper.Adr; 
					}

					}
					break;
				case 4 :
					{
					root_0 = (object)adaptor.Nil();

					// The text is lowercased with the invariant culture, so "REF", "Ref" and "ref"
					// all pass. The token is not consumed here; it is left for objectAccess, whose
					// tree becomes the child of this rule's result.
					if (!((input.LT(1).Text.ToLowerInvariant() == "ref")))
					{
						if (state.backtracking > 0) {state.failed = true; return retval;}
						throw new FailedPredicateException(input, "unaryExpressionType", "input.LT(1).Text.ToLowerInvariant() == \"ref\"");
					}
					// PushFollow records what may follow objectAccess, for use in error recovery
					// inside it. PopFollow must run after the call so the follow stack stays
					// balanced.
					PushFollow(Follow._objectAccess_in_unaryExpressionType4648);
					objectAccess246 = objectAccess();
					PopFollow();

					// state.failed is checked right after the call, so a failed speculative pass
					// inside objectAccess stops here before its tree is used or oper is set.
					if (state.failed) return retval;
					if ( state.backtracking == 0 ) adaptor.AddChild(root_0, objectAccess246.Tree);
					if ( state.backtracking == 0 )
					{
					   retval.oper = RALROVO.SharkPLC.Compiler.Ast.PrefixExpressionNode.Oper.Ref; 
					}

					}
					break;

				}
				retval.Stop = input.LT(-1);

				if ( (state.backtracking==0) )
				{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
					adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
			}

				catch (RecognitionException re)
				{
					ReportError(re);
					Recover(input,re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
				}
			finally 
			{
			}
			return retval;
		}
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_orExpression() {}
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_orExpression() {}

		// $ANTLR start "orExpression"
		[GrammarRule("orExpression")]
		private AstParserRuleReturnScope<object, IToken> orExpression()
		{
			// OR sits above XOR, because each operand is a whole xorExpression. So "a XOR b OR c"
			// parses as Or(Xor(a, b), c).
			AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
			retval.Start = input.LT(1);

			object root_0 = null;

			Token Keyword_OR247 = null;
			AstParserRuleReturnScope<object, IToken> a = default(AstParserRuleReturnScope<object, IToken>);
			AstParserRuleReturnScope<object, IToken> b = default(AstParserRuleReturnScope<object, IToken>);

			object Keyword_OR247_tree=null;
			RewriteRuleTokenStream stream_Keyword_OR = new RewriteRuleTokenStream(adaptor,"token Keyword_OR");
			RewriteRuleSubtreeStream stream_xorExpression = new RewriteRuleSubtreeStream(adaptor,"rule xorExpression");
			try 
			{
				{
				// The first operand is required; without at least one xorExpression the rule
				// cannot succeed.
				PushFollow(Follow._xorExpression_in_orExpression4664);
				a = xorExpression();
				PopFollow();

				if (state.failed) return retval;
				if ( state.backtracking == 0 ) stream_xorExpression.Add(a.Tree);

				// AST REWRITE
				if ( state.backtracking == 0 ) {
				// The first rewrite just makes the operand's tree the current result. A single
				// operand with no OR therefore comes back as that operand's tree, not wrapped in
				// an Or node.
				retval.Tree = root_0;
				RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", a!=null ? a.Tree : null);
				RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

				root_0 = (object)adaptor.Nil();
				{
					adaptor.AddChild(root_0, stream_a.NextTree());

				}

				retval.Tree = root_0;}

				// dfa89 looks ahead to decide whether an OR and another operand follow. Any
				// prediction other than 1 ends the loop and leaves the remaining tokens for the
				// caller.
				while (true)
				{
					int alt89 = 2;
					alt89 = dfa89.Predict(input);
					if (alt89 != 1)
						break;

					{
					Keyword_OR247=(Token)Match(input,Keyword_OR,Follow._Keyword_OR_in_orExpression4676); if (state.failed) return retval; 
					if ( state.backtracking == 0 ) stream_Keyword_OR.Add(Keyword_OR247);

					PushFollow(Follow._xorExpression_in_orExpression4680);
					b = xorExpression();
					PopFollow();

					if (state.failed) return retval;
					if ( state.backtracking == 0 ) stream_xorExpression.Add(b.Tree);

					// AST REWRITE
					if ( state.backtracking == 0 ) {
					// retval.Tree must hold the tree built so far before stream_retval is created,
					// because that stream supplies the left child of the new node. Reordering
					// these lines would drop the earlier operands.
					retval.Tree = root_0;
					RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", b!=null ? b.Tree : null);
					RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

					root_0 = (object)adaptor.Nil();
					{
						{
						object root_1 = (object)adaptor.Nil();
						// BecomeRoot makes a fresh NaryExpressionNode of token type EXPOR the root
						// of root_1. The node takes its position from the rule's start token, so
						// every node in a chain points at the first operand rather than at its own
						// OR.
						root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode(EXPOR, ((ParserRuleReturnScope<Token>)retval).Start, RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Or), root_1);

						// Each iteration adds exactly two children, so chains nest to the left.
						// For "a OR b OR c", the tree is a after the first operand and Or(a, b)
						// after the first iteration. The second iteration takes Or(a, b) as left
						// child and c as right, giving Or(Or(a, b), c).
						adaptor.AddChild(root_1, stream_retval.NextTree());
						adaptor.AddChild(root_1, stream_b.NextTree());

						adaptor.AddChild(root_0, root_1);
						}

					}

					retval.Tree = root_0;}
					}
				}
				}

				// Stop is the last token of the final operand, so the boundaries set below cover
				// the whole OR chain.
				retval.Stop = input.LT(-1);

				if ( (state.backtracking==0) )
				{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
					adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
			}

				catch (RecognitionException re)
				{
					// As in the operator rules, a recognition error is reported and recovered
					// here. The partial tree is replaced by an error node, and the exception is
					// not propagated.
					ReportError(re);
					Recover(input,re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
				}
			finally 
			{
			}
			return retval;
		}
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_xorExpression() {}
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_xorExpression() {}

		// $ANTLR start "xorExpression"
		[GrammarRule("xorExpression")]
		private AstParserRuleReturnScope<object, IToken> xorExpression()
		{
			// Mirrors orExpression one precedence level down. Operands are andExpression results,
			// and each XOR found wraps the accumulated tree in an EXPXOR NaryExpressionNode with
			// Oper.Xor.
			AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
			retval.Start = input.LT(1);

			object root_0 = null;

			Token Keyword_XOR248 = null;
			AstParserRuleReturnScope<object, IToken> a = default(AstParserRuleReturnScope<object, IToken>);
			AstParserRuleReturnScope<object, IToken> b = default(AstParserRuleReturnScope<object, IToken>);

			object Keyword_XOR248_tree=null;
			RewriteRuleTokenStream stream_Keyword_XOR = new RewriteRuleTokenStream(adaptor,"token Keyword_XOR");
			RewriteRuleSubtreeStream stream_andExpression = new RewriteRuleSubtreeStream(adaptor,"rule andExpression");
			try 
			{
				{
				PushFollow(Follow._andExpression_in_xorExpression4711);
				a = andExpression();
				PopFollow();

				if (state.failed) return retval;
				if ( state.backtracking == 0 ) stream_andExpression.Add(a.Tree);

				// AST REWRITE
				if ( state.backtracking == 0 ) {
				retval.Tree = root_0;
				RewriteRuleSubtreeStream stream_a = new RewriteRuleSubtreeStream(adaptor, "rule a", a!=null ? a.Tree : null);
				RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

				root_0 = (object)adaptor.Nil();
				{
					adaptor.AddChild(root_0, stream_a.NextTree());

				}

				retval.Tree = root_0;}

				while (true)
				{
					int alt90 = 2;
					// dfa90 predicts whether another XOR operand follows. For "a XOR b XOR c" the
					// loop body runs twice and yields Xor(Xor(a, b), c).
					alt90 = dfa90.Predict(input);
					if (alt90 != 1)
						break;

					{
					Keyword_XOR248=(Token)Match(input,Keyword_XOR,Follow._Keyword_XOR_in_xorExpression4723); if (state.failed) return retval; 
					if ( state.backtracking == 0 ) stream_Keyword_XOR.Add(Keyword_XOR248);

					PushFollow(Follow._andExpression_in_xorExpression4727);
					b = andExpression();
					PopFollow();

					if (state.failed) return retval;
					if ( state.backtracking == 0 ) stream_andExpression.Add(b.Tree);

					// AST REWRITE
					if ( state.backtracking == 0 ) {
					// Same ordering rule as in orExpression: the accumulated tree must be stored
					// in retval.Tree before stream_retval reads it as the left child.
					retval.Tree = root_0;
					RewriteRuleSubtreeStream stream_b = new RewriteRuleSubtreeStream(adaptor, "rule b", b!=null ? b.Tree : null);
					RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

					root_0 = (object)adaptor.Nil();
					{
						{
						object root_1 = (object)adaptor.Nil();
						// As with EXPOR, the node is positioned at the rule's start token, not at
						// the XOR token it stands for.
						root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode(EXPXOR, ((ParserRuleReturnScope<Token>)retval).Start, RALROVO.SharkPLC.Compiler.Ast.NaryExpressionNode.Oper.Xor), root_1);

						adaptor.AddChild(root_1, stream_retval.NextTree());
						adaptor.AddChild(root_1, stream_b.NextTree());

						adaptor.AddChild(root_0, root_1);
						}

					}

					retval.Tree = root_0;}
					}
				}
				}

				// Stop and the token boundaries below span from the first andExpression to the
				// last one consumed by the loop.
				retval.Stop = input.LT(-1);

				if ( (state.backtracking==0) )
				{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
					adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
			}

				catch (RecognitionException re)
				{
					ReportError(re);
					Recover(input,re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
				}
			finally 
			{
			}
			return retval;
		}
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_andExpression() {}
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_andExpression() {}
    }
}
