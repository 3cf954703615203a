/*
 * Parses four kinds of type specification into single AST nodes: integer subranges, sized strings,
 * enumerations and arrays, each of which may end with an optional Special_ASSIGN initial value.
 * Each rule method matches its tokens and sub-rules strictly left to right against the shared
 * input stream. It returns at once when state.failed is set. It records tokens and sub-trees in
 * rewrite streams only when state.backtracking is zero, then assembles a typed node whose children
 * are the kept sub-trees. The methods share the parser's input, state, adaptor and the
 * m_Paraphrases stack. A RecognitionException is turned into an error node, so the caller always
 * gets a return scope back.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ParserRuleReturnScope = Antlr.Runtime.ParserRuleReturnScope<Antlr.Runtime.IToken>;
using ralrovo.PLCompiler;
using Antlr.Runtime.Tree;
using Antlr.Runtime;
using System.CodeDom.Compiler;

namespace RALROVO.SharkPLC.Compiler
{
	public partial class STgrammarParser : Parser
	{
		// $ANTLR start subrangeTypeSpecification
		//STgrammar.g:472:1: subrangeTypeSpecification : integerTypeName '(' subrange ')' ( Special_ASSIGN initialValue )? -> ^( SUBSPEC[$integerTypeName.typename] subrange ( initialValue )? ) ;
		[GrammarRule("subrangeTypeSpecification")]
		private AstParserRuleReturnScope<object, IToken> subrangeTypeSpecification()
		{
			// The return scope carries the start token, the stop token and the finished tree back
			// to the caller. Start is read before anything is consumed, so token boundaries and
			// error nodes cover the whole rule.
			AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
			retval.Start = (IToken)input.LT(1);

			// root_0 stays null until the rewrite. While backtracking no rewrite runs, so a
			// speculative call returns a scope whose Tree is null.
			object root_0 = null;

			IToken char_literal90 = null;
			IToken char_literal92 = null;
			IToken Special_ASSIGN94 = null;
			STgrammarParser.integerTypeName_return integerTypeName89 = default(STgrammarParser.integerTypeName_return);

			AstParserRuleReturnScope<object, IToken> subrange91 = null;
			AstParserRuleReturnScope<object, IToken> initialValue95 = null;


			// Every matched token and sub-tree is recorded in these streams, but only the subrange
			// and initialValue streams are read back when the node is assembled.
			RewriteRuleTokenStream stream_Special_R_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_R_PAREN");
			RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor, "token Special_ASSIGN");
			RewriteRuleTokenStream stream_Special_L_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_L_PAREN");
			RewriteRuleSubtreeStream stream_subrange = new RewriteRuleSubtreeStream(adaptor, "rule subrange");
			RewriteRuleSubtreeStream stream_integerTypeName = new RewriteRuleSubtreeStream(adaptor, "rule integerTypeName");
			RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
			// Pushes a readable label for messages about this rule. The matching pop near the end
			// of the try block runs only when the rule finishes without a RecognitionException and
			// is not backtracking.
			m_Paraphrases.Push("subrange specification");
			try
			{
				// STgrammar.g:478:2: ( integerTypeName '(' subrange ')' ( Special_ASSIGN initialValue )? -> ^( SUBSPEC[$integerTypeName.typename] subrange ( initialValue )? ) )
				// STgrammar.g:479:2: integerTypeName '(' subrange ')' ( Special_ASSIGN initialValue )?
				{
					// PushFollow records what may follow integerTypeName, so recovery inside that
					// call can resynchronise. Each PushFollow is paired with the _fsp decrement
					// after the call; dropping either side would leave the follow stack misaligned
					// for every later rule.
					PushFollow(Follow._integerTypeName_in_subrangeTypeSpecification2893);
					integerTypeName89 = integerTypeName();

					state._fsp--;
					// While backtracking, a mismatch sets state.failed instead of throwing.
					// Returning here lets the speculating caller abandon this alternative without
					// consuming more input.
					if (state.failed) return retval;
					// Sub-trees are kept only on a real parse, because speculative results are
					// thrown away.
					if (state.backtracking == 0) stream_integerTypeName.Add(integerTypeName89.Tree);
					// The opening parenthesis must come right after the integer type name; any
					// other token raises a RecognitionException, which is handled by the catch at
					// the end.
					char_literal90 = (IToken)Match(input, Special_L_PAREN, Follow._Special_L_PAREN_in_subrangeTypeSpecification2895);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_L_PAREN.Add(char_literal90);

					PushFollow(Follow._subrange_in_subrangeTypeSpecification2897);
					subrange91 = subrange();

					state._fsp--;
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_subrange.Add(subrange91.Tree);
					char_literal92 = (IToken)Match(input, Special_R_PAREN, Follow._Special_R_PAREN_in_subrangeTypeSpecification2899);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_R_PAREN.Add(char_literal92);

					// STgrammar.g:479:35: ( Special_ASSIGN initialValue )?
					int alt33 = 2;
					try
					{
						// One token of lookahead chooses the optional initial-value clause. Only
						// Special_ASSIGN enters it; any other token leaves alt33 at 2, and the
						// clause is skipped without consuming input.
						int LA33_0 = input.LA(1);

						if ((LA33_0 == Special_ASSIGN))
						{
							alt33 = 1;
						}
					}
					finally { }
					switch (alt33)
					{
						case 1:
							// STgrammar.g:479:37: Special_ASSIGN initialValue
							{
								Special_ASSIGN94 = (IToken)Match(input, Special_ASSIGN, Follow._Special_ASSIGN_in_subrangeTypeSpecification2903);
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_Special_ASSIGN.Add(Special_ASSIGN94);

								PushFollow(Follow._initialValue_in_subrangeTypeSpecification2905);
								// initialValue is entered only after the Special_ASSIGN token has
								// been consumed, so its tree always belongs to this specification.
								initialValue95 = initialValue();

								state._fsp--;
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_initialValue.Add(initialValue95.Tree);
							}
							break;
					}



					// AST REWRITE
					// elements:          subrange, initialValue
					// token labels:      
					// rule labels:       retval
					// token list labels: 
					// rule list labels:  
					// wildcard labels: 
					if (state.backtracking == 0)
					{
						retval.Tree = root_0;
						RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

						// A fresh nil root collects the single node built below.
						// RulePostProcessing later collapses that nil root, so the caller sees the
						// node itself.
						root_0 = (object)adaptor.Nil();
						// 480:2: -> ^( SUBSPEC[$integerTypeName.typename] subrange ( initialValue )? )
						{
							// STgrammar.g:480:5: ^( SUBSPEC[$integerTypeName.typename] subrange ( initialValue )? )
							{
								object root_1 = (object)adaptor.Nil();
								// The root is a SubrangeTypeSpecNode of type SUBSPEC that carries
								// the typename from integerTypeName, or null when that return is
								// null. For integerTypeName, '(', subrange, ')', Special_ASSIGN
								// and a value, the node gets two children in order: the subrange
								// tree, then the initial-value tree.
								root_1 = (object)adaptor.BecomeRoot(
								(object)new RALROVO.SharkPLC.Compiler.Ast.SubrangeTypeSpecNode(SUBSPEC, (integerTypeName89 != null ? integerTypeName89.typename : null))
								, root_1);
								// The stream is read exactly once because the rule matched exactly
								// one subrange. The integerTypeName tree is never added as a
								// child; its information survives only as the node's typename.
								adaptor.AddChild(root_1, stream_subrange.NextTree());
								// STgrammar.g:480:49: ( initialValue )?
								if (stream_initialValue.HasNext)
								{
									adaptor.AddChild(root_1, stream_initialValue.NextTree());
								}
								// Resetting after the optional child lets the stream be read again
								// by any later rewrite pass without running dry.
								stream_initialValue.Reset();

								adaptor.AddChild(root_0, root_1);
							}

						}

						retval.Tree = root_0;
					}

					// Stop is the last token consumed: the closing parenthesis, or the last token
					// of the initial value when one was given.
					retval.Stop = input.LT(-1);

					if (state.backtracking == 0)
					{

						// Post-processing must come before the boundaries are set, because it can
						// replace the nil root with its only child, and the boundaries must land
						// on the node actually returned.
						retval.Tree = (object)adaptor.RulePostProcessing(root_0);
						adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
					}
				}

				// C# preserves the action for an error clause even if there's a rewrite block.  I don't know why.
				if (state.backtracking == 0)
				{
					m_Paraphrases.Pop();
				}
			}

			catch (RecognitionException re)
			{
				// ReportError records the problem and Recover skips tokens to resynchronise. The
				// rule's tree is then replaced by an error node spanning from its first token to
				// the last token consumed, so callers still receive a value.
				ReportError(re);
				Recover(input, re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken)retval.Start, input.LT(-1), re);

			}
			finally
			{
			}
			return retval;
		}
		// $ANTLR end subrangeTypeSpecification

		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_stringTypeSpecification() { }
		/// <summary>
		/// Because of the Conditional attribute, the C# compiler drops every call to these hooks
		/// unless ANTLR_TRACE is defined for the calling code. Their bodies are empty, and being
		/// virtual lets a subclass supply tracing.
		/// </summary>
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_stringTypeSpecification() { }

		// $ANTLR start stringTypeSpecification
		//STgrammar.g:481:1: stringTypeSpecification : stringTypeName '[' unsignedInteger ']' ( Special_ASSIGN initialValue )? -> ^( STRINGSPEC[$unsignedInteger.data] ( initialValue )? ) ;
		[GrammarRule("stringTypeSpecification")]
		private AstParserRuleReturnScope<object, IToken> stringTypeSpecification()
		{
			// Same return-scope setup as the other rules: Start is captured before any token is
			// consumed.
			AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
			retval.Start = (IToken)input.LT(1);

			object root_0 = null;

			IToken char_literal97 = null;
			IToken char_literal99 = null;
			IToken Special_ASSIGN100 = null;
			STgrammarParser.unsignedInteger_return unsignedInteger98 = default(STgrammarParser.unsignedInteger_return);
			STgrammarParser.stringTypeName_return stringTypeName96 = default(STgrammarParser.stringTypeName_return);

			AstParserRuleReturnScope<object, IToken> initialValue101 = null;

			// This rule pushes no paraphrase, so m_Paraphrases is left as the caller had it for
			// the whole of this rule.
			RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor, "token Special_ASSIGN");
			RewriteRuleTokenStream stream_Special_R_BRACKET = new RewriteRuleTokenStream(adaptor, "token Special_R_BRACKET");
			RewriteRuleTokenStream stream_Special_L_BRACKET = new RewriteRuleTokenStream(adaptor, "token Special_L_BRACKET");
			RewriteRuleSubtreeStream stream_unsignedInteger = new RewriteRuleSubtreeStream(adaptor, "rule unsignedInteger");
			RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
			RewriteRuleSubtreeStream stream_stringTypeName = new RewriteRuleSubtreeStream(adaptor, "rule stringTypeName");
			try
			{
				// STgrammar.g:487:2: ( stringTypeName '[' unsignedInteger ']' ( Special_ASSIGN initialValue )? -> ^( STRINGSPEC[$unsignedInteger.data] ( initialValue )? ) )
				// STgrammar.g:488:2: stringTypeName '[' unsignedInteger ']' ( Special_ASSIGN initialValue )?
				{
					PushFollow(Follow._stringTypeName_in_stringTypeSpecification2936);
					// The string type name is matched and recorded, but its tree is not used in
					// the rewrite below.
					stringTypeName96 = stringTypeName();

					state._fsp--;
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_stringTypeName.Add(stringTypeName96.Tree);
					char_literal97 = (IToken)Match(input, Special_L_BRACKET, Follow._Special_L_BRACKET_in_stringTypeSpecification2938);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_L_BRACKET.Add(char_literal97);

					PushFollow(Follow._unsignedInteger_in_stringTypeSpecification2942);
					// The unsigned integer between the brackets supplies the string length, which
					// is taken from its data field rather than from its tree.
					unsignedInteger98 = unsignedInteger();

					state._fsp--;
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_unsignedInteger.Add(unsignedInteger98.Tree);
					// The closing bracket is mandatory; without it a RecognitionException goes to
					// the catch block and the rule returns an error node.
					char_literal99 = (IToken)Match(input, Special_R_BRACKET, Follow._Special_R_BRACKET_in_stringTypeSpecification2944);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_R_BRACKET.Add(char_literal99);

					// STgrammar.g:488:37: ( Special_ASSIGN initialValue )?
					int alt34 = 2;
					try
					{
						// Only Special_ASSIGN as the next token selects the optional initial
						// value; otherwise nothing more is consumed.
						int LA34_0 = input.LA(1);

						if ((LA34_0 == Special_ASSIGN))
						{
							alt34 = 1;
						}
					}
					finally { }
					switch (alt34)
					{
						case 1:
							// STgrammar.g:488:39: Special_ASSIGN initialValue
							{
								Special_ASSIGN100 = (IToken)Match(input, Special_ASSIGN, Follow._Special_ASSIGN_in_stringTypeSpecification2948);
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_Special_ASSIGN.Add(Special_ASSIGN100);

								PushFollow(Follow._initialValue_in_stringTypeSpecification2950);
								initialValue101 = initialValue();

								state._fsp--;
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_initialValue.Add(initialValue101.Tree);
							}
							break;
					}



					// AST REWRITE
					// elements:          initialValue
					// token labels:      
					// rule labels:       retval
					// token list labels: 
					// rule list labels:  
					// wildcard labels: 
					if (state.backtracking == 0)
					{
						retval.Tree = root_0;
						RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

						root_0 = (object)adaptor.Nil();
						// 489:2: -> ^( STRINGSPEC[$unsignedInteger.data] ( initialValue )? )
						{
							// STgrammar.g:489:5: ^( STRINGSPEC[$unsignedInteger.data] ( initialValue )? )
							{
								object root_1 = (object)adaptor.Nil();
								// The string node takes its length straight from unsignedInteger's
								// data, cast to int, or 0 when that return is null. For a
								// bracketed length whose data is 80 followed by an initial value,
								// the result is a StringTypeSpecNode(STRINGSPEC, 80) whose only
								// child is the initial-value tree. Neither the type-name tree nor
								// the integer tree is attached.
								root_1 = (object)adaptor.BecomeRoot(
								(object)new RALROVO.SharkPLC.Compiler.Ast.StringTypeSpecNode(STRINGSPEC, (int)(unsignedInteger98 != null ? unsignedInteger98.data : 0))
								, root_1);
								// STgrammar.g:489:41: ( initialValue )?
								if (stream_initialValue.HasNext)
								{
									adaptor.AddChild(root_1, stream_initialValue.NextTree());
								}
								// Reset keeps the optional stream reusable, in the same way as in
								// the other specification rules.
								stream_initialValue.Reset();

								adaptor.AddChild(root_0, root_1);
							}

						}

						retval.Tree = root_0;
					}

					// Stop is the closing bracket, or the last token of the initial value when one
					// was parsed.
					retval.Stop = input.LT(-1);

					if (state.backtracking == 0)
					{

						retval.Tree = (object)adaptor.RulePostProcessing(root_0);
						adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
					}
				}

			}

			catch (RecognitionException re)
			{
				// On a mismatch the rule reports, resynchronises and returns an error node from
				// its first token to the last consumed one. There is no paraphrase to pop here.
				ReportError(re);
				Recover(input, re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken)retval.Start, input.LT(-1), re);

			}
			finally
			{
			}
			return retval;
		}
		// $ANTLR end stringTypeSpecification

		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_enumeratedTypeSpecification() { }
		/// <summary>
		/// Trace hooks for the enum rule, under the same ANTLR_TRACE condition.
		/// </summary>
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_enumeratedTypeSpecification() { }

		// $ANTLR start enumeratedTypeSpecification
		//STgrammar.g:490:1: enumeratedTypeSpecification : '(' commaSeparatedIdentifierList ')' ( Special_ASSIGN initialValue )? -> ^( ENUMSPEC[$commaSeparatedIdentifierList.data] ( initialValue )? ) ;
		[GrammarRule("enumeratedTypeSpecification")]
		private AstParserRuleReturnScope<object, IToken> enumeratedTypeSpecification()
		{
			AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
			retval.Start = (IToken)input.LT(1);

			object root_0 = null;

			IToken char_literal102 = null;
			IToken char_literal104 = null;
			IToken Special_ASSIGN105 = null;
			STgrammarParser.commaSeparatedIdentifierList_return commaSeparatedIdentifierList103 = default(STgrammarParser.commaSeparatedIdentifierList_return);

			AstParserRuleReturnScope<object, IToken> initialValue106 = null;

			RewriteRuleTokenStream stream_Special_R_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_R_PAREN");
			RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor, "token Special_ASSIGN");
			RewriteRuleTokenStream stream_Special_L_PAREN = new RewriteRuleTokenStream(adaptor, "token Special_L_PAREN");
			RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
			RewriteRuleSubtreeStream stream_commaSeparatedIdentifierList = new RewriteRuleSubtreeStream(adaptor, "rule commaSeparatedIdentifierList");
			// Pushes the label for enum errors; it is popped only after a non-backtracking parse
			// completes without an exception.
			m_Paraphrases.Push("enum specification");
			try
			{
				// STgrammar.g:493:2: ( '(' commaSeparatedIdentifierList ')' ( Special_ASSIGN initialValue )? -> ^( ENUMSPEC[$commaSeparatedIdentifierList.data] ( initialValue )? ) )
				// STgrammar.g:494:2: '(' commaSeparatedIdentifierList ')' ( Special_ASSIGN initialValue )?
				{
					// This form starts with an opening parenthesis and has no leading type name,
					// so the caller must already have chosen this rule before it is entered.
					char_literal102 = (IToken)Match(input, Special_L_PAREN, Follow._Special_L_PAREN_in_enumeratedTypeSpecification2987);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_L_PAREN.Add(char_literal102);

					PushFollow(Follow._commaSeparatedIdentifierList_in_enumeratedTypeSpecification2991);
					// The identifier list provides both a tree and a data value, and the rewrite
					// below uses both.
					commaSeparatedIdentifierList103 = commaSeparatedIdentifierList();

					state._fsp--;
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_commaSeparatedIdentifierList.Add(commaSeparatedIdentifierList103.Tree);
					char_literal104 = (IToken)Match(input, Special_R_PAREN, Follow._Special_R_PAREN_in_enumeratedTypeSpecification2993);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_R_PAREN.Add(char_literal104);

					// STgrammar.g:494:38: ( Special_ASSIGN initialValue )?
					int alt35 = 2;
					try
					{
						// One-token lookahead again: Special_ASSIGN takes the initial-value
						// branch, and any other token ends the rule after the closing parenthesis.
						int LA35_0 = input.LA(1);

						if ((LA35_0 == Special_ASSIGN))
						{
							alt35 = 1;
						}
					}
					finally { }
					switch (alt35)
					{
						case 1:
							// STgrammar.g:494:40: Special_ASSIGN initialValue
							{
								Special_ASSIGN105 = (IToken)Match(input, Special_ASSIGN, Follow._Special_ASSIGN_in_enumeratedTypeSpecification2997);
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_Special_ASSIGN.Add(Special_ASSIGN105);

								PushFollow(Follow._initialValue_in_enumeratedTypeSpecification2999);
								initialValue106 = initialValue();

								state._fsp--;
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_initialValue.Add(initialValue106.Tree);
							}
							break;
					}



					// AST REWRITE
					// elements:          initialValue, commaSeparatedIdentifierList
					// token labels:      
					// rule labels:       retval
					// token list labels: 
					// rule list labels:  
					// wildcard labels: 
					if (state.backtracking == 0)
					{
						retval.Tree = root_0;
						RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);

						root_0 = (object)adaptor.Nil();
						// 495:3: -> ^( ENUMSPEC[$commaSeparatedIdentifierList.data] ( initialValue )? )
						{
							// STgrammar.g:495:6: ^( ENUMSPEC[$commaSeparatedIdentifierList.data] ( initialValue )? )
							{
								object root_1 = (object)adaptor.Nil();
								// The enum node receives the data value of
								// commaSeparatedIdentifierList, or null when that return is null.
								// Unlike the string node, it also keeps the list tree as its first
								// child. The initial value, when present, becomes the second
								// child.
								root_1 = (object)adaptor.BecomeRoot(
								(object)new RALROVO.SharkPLC.Compiler.Ast.EnumeratedTypeSpecNode(ENUMSPEC, (commaSeparatedIdentifierList103 != null ? commaSeparatedIdentifierList103.data : null))
								, root_1);
								adaptor.AddChild(root_1, stream_commaSeparatedIdentifierList.NextTree());
								// STgrammar.g:495:70: ( initialValue )?
								if (stream_initialValue.HasNext)
								{
									adaptor.AddChild(root_1, stream_initialValue.NextTree());
								}
								// Reset follows the optional child so the stream can be replayed.
								stream_initialValue.Reset();

								adaptor.AddChild(root_0, root_1);
							}

						}

						retval.Tree = root_0;
					}

					retval.Stop = input.LT(-1);

					if (state.backtracking == 0)
					{

						retval.Tree = (object)adaptor.RulePostProcessing(root_0);
						adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
					}
				}

				// C# preserves the action for an error clause even if there's a rewrite block.  I don't know why.
				if (state.backtracking == 0)
				{
					// This pop balances the push made before the try block; it is reached only on
					// a non-backtracking parse that ran without exception.
					m_Paraphrases.Pop();
				}
			}

			catch (RecognitionException re)
			{
				// An error node spanning the tokens seen so far becomes the result; the paraphrase
				// pushed for this rule is not popped on this path.
				ReportError(re);
				Recover(input, re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken)retval.Start, input.LT(-1), re);

			}
			finally
			{
			}
			return retval;
		}
		// $ANTLR end enumeratedTypeSpecification

		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_arrayTypeSpecification() { }
		/// <summary>
		/// Trace hooks for the array rule; calls to them vanish unless ANTLR_TRACE is defined.
		/// </summary>
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_arrayTypeSpecification() { }

		// $ANTLR start arrayTypeSpecification
		//STgrammar.g:496:1: arrayTypeSpecification : Keyword_ARRAY '[' subrange ( ',' subrange )* ']' Keyword_OF nongenericTypeName ( Special_ASSIGN initialValue )? -> ^( ARRAYSPEC[$nongenericTypeName.typename] ( sub )+ ( initialValue )? ) ;
		[GrammarRule("arrayTypeSpecification")]
		private AstParserRuleReturnScope<object, IToken> arrayTypeSpecification()
		{
			AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
			retval.Start = (IToken)input.LT(1);

			object root_0 = null;

			IToken Keyword_ARRAY107 = null;
			IToken char_literal108 = null;
			IToken char_literal110 = null;
			IToken char_literal112 = null;
			IToken Keyword_OF113 = null;
			IToken Special_ASSIGN115 = null;
			// list_sub gathers every subrange tree in source order, apart from stream_subrange,
			// and the rewrite reads the index ranges from this list. Its Add calls are not guarded
			// by the backtracking check.
			List<object> list_sub = null;
			STgrammarParser.nongenericTypeName_return nongenericTypeName114 = default(STgrammarParser.nongenericTypeName_return);

			AstParserRuleReturnScope<object, IToken> subrange109 = null;
			AstParserRuleReturnScope<object, IToken> subrange111 = null;
			AstParserRuleReturnScope<object, IToken> initialValue116 = null;


			RewriteRuleTokenStream stream_Special_COMMA = new RewriteRuleTokenStream(adaptor, "token Special_COMMA");
			RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor, "token Special_ASSIGN");
			RewriteRuleTokenStream stream_Keyword_OF = new RewriteRuleTokenStream(adaptor, "token Keyword_OF");
			RewriteRuleTokenStream stream_Keyword_ARRAY = new RewriteRuleTokenStream(adaptor, "token Keyword_ARRAY");
			RewriteRuleTokenStream stream_Special_R_BRACKET = new RewriteRuleTokenStream(adaptor, "token Special_R_BRACKET");
			RewriteRuleTokenStream stream_Special_L_BRACKET = new RewriteRuleTokenStream(adaptor, "token Special_L_BRACKET");
			RewriteRuleSubtreeStream stream_subrange = new RewriteRuleSubtreeStream(adaptor, "rule subrange");
			RewriteRuleSubtreeStream stream_nongenericTypeName = new RewriteRuleSubtreeStream(adaptor, "rule nongenericTypeName");
			RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor, "rule initialValue");
			m_Paraphrases.Push("array specification");
			try
			{
				// STgrammar.g:500:2: ( Keyword_ARRAY '[' subrange ( ',' subrange )* ']' Keyword_OF nongenericTypeName ( Special_ASSIGN initialValue )? -> ^( ARRAYSPEC[$nongenericTypeName.typename] ( sub )+ ( initialValue )? ) )
				// STgrammar.g:501:2: Keyword_ARRAY '[' subrange ( ',' subrange )* ']' Keyword_OF nongenericTypeName ( Special_ASSIGN initialValue )?
				{
					// The keyword opens the array form; what follows must be an opening bracket
					// and at least one subrange.
					Keyword_ARRAY107 = (IToken)Match(input, Keyword_ARRAY, Follow._Keyword_ARRAY_in_arrayTypeSpecification3040);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Keyword_ARRAY.Add(Keyword_ARRAY107);

					char_literal108 = (IToken)Match(input, Special_L_BRACKET, Follow._Special_L_BRACKET_in_arrayTypeSpecification3042);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_L_BRACKET.Add(char_literal108);

					PushFollow(Follow._subrange_in_arrayTypeSpecification3046);
					subrange109 = subrange();

					state._fsp--;
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_subrange.Add(subrange109.Tree);
					// The first subrange is mandatory, so list_sub is created here, and from this
					// point it always holds at least one tree.
					if (list_sub == null) list_sub = new List<object>();
					list_sub.Add(subrange109.Tree);

					// STgrammar.g:501:28: ( ',' subrange )*
					try
					{
						// Loops once per comma, looking one token ahead each time, and continues
						// only on Special_COMMA. For example, with two commas inside the brackets
						// the loop adds two more subranges, giving three entries in list_sub.
						while (true)
						{
							int alt36 = 2;
							try
							{
								int LA36_0 = input.LA(1);

								if ((LA36_0 == Special_COMMA))
								{
									alt36 = 1;
								}


							}
							finally { }
							// Any token other than a comma ends the list; the closing bracket is
							// then required by the match after the loop.
							if (alt36 != 1)
								break;

							// STgrammar.g:501:30: ',' subrange
							{
								char_literal110 = (IToken)Match(input, Special_COMMA, Follow._Special_COMMA_in_arrayTypeSpecification3049);
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_Special_COMMA.Add(char_literal110);

								PushFollow(Follow._subrange_in_arrayTypeSpecification3053);
								subrange111 = subrange();

								state._fsp--;
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_subrange.Add(subrange111.Tree);
								if (list_sub == null) list_sub = new List<object>();
								list_sub.Add(subrange111.Tree);

							}
						}

					}
					finally { }

					// If the loop stopped on a token that is neither a comma nor the closing
					// bracket, this match raises the RecognitionException handled below.
					char_literal112 = (IToken)Match(input, Special_R_BRACKET, Follow._Special_R_BRACKET_in_arrayTypeSpecification3057);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Special_R_BRACKET.Add(char_literal112);

					Keyword_OF113 = (IToken)Match(input, Keyword_OF, Follow._Keyword_OF_in_arrayTypeSpecification3059);
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_Keyword_OF.Add(Keyword_OF113);

					PushFollow(Follow._nongenericTypeName_in_arrayTypeSpecification3063);
					// The element type comes from nongenericTypeName; its typename value, not its
					// tree, is what the array node keeps.
					nongenericTypeName114 = nongenericTypeName();

					state._fsp--;
					if (state.failed) return retval;
					if (state.backtracking == 0) stream_nongenericTypeName.Add(nongenericTypeName114.Tree);
					// STgrammar.g:502:2: ( Special_ASSIGN initialValue )?
					int alt37 = 2;
					try
					{
						// The optional initial value is again selected only by a Special_ASSIGN as
						// the next token.
						int LA37_0 = input.LA(1);

						if ((LA37_0 == Special_ASSIGN))
						{
							alt37 = 1;
						}
					}
					finally { }
					switch (alt37)
					{
						case 1:
							// STgrammar.g:502:4: Special_ASSIGN initialValue
							{
								Special_ASSIGN115 = (IToken)Match(input, Special_ASSIGN, Follow._Special_ASSIGN_in_arrayTypeSpecification3068);
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_Special_ASSIGN.Add(Special_ASSIGN115);

								PushFollow(Follow._initialValue_in_arrayTypeSpecification3070);
								initialValue116 = initialValue();

								state._fsp--;
								if (state.failed) return retval;
								if (state.backtracking == 0) stream_initialValue.Add(initialValue116.Tree);
							}
							break;
					}



					// AST REWRITE
					// elements:          sub, initialValue
					// token labels:      
					// rule labels:       retval
					// token list labels: 
					// rule list labels:  sub
					// wildcard labels: 
					if (state.backtracking == 0)
					{
						retval.Tree = root_0;
						RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval != null ? retval.Tree : null);
						// stream_sub wraps list_sub, so the rewrite emits the subranges in the
						// order they were parsed.
						RewriteRuleSubtreeStream stream_sub = new RewriteRuleSubtreeStream(adaptor, "token sub", list_sub);
						root_0 = (object)adaptor.Nil();
						// 504:3: -> ^( ARRAYSPEC[$nongenericTypeName.typename] ( sub )+ ( initialValue )? )
						{
							// STgrammar.g:504:7: ^( ARRAYSPEC[$nongenericTypeName.typename] ( sub )+ ( initialValue )? )
							{
								object root_1 = (object)adaptor.Nil();
								// The array node is created with the Keyword_ARRAY token type and
								// the element type name from nongenericTypeName, or null when that
								// return is null. For two index ranges and no initial value, it
								// gets exactly two children: the two subrange trees in source
								// order.
								root_1 = (object)adaptor.BecomeRoot(
								(object)new RALROVO.SharkPLC.Compiler.Ast.ArrayTypeSpecNode(Keyword_ARRAY, (nongenericTypeName114 != null ? nongenericTypeName114.typename : null))
								, root_1);
								// The (sub)+ part needs at least one subrange, or
								// RewriteEarlyExitException is thrown. Because the first subrange
								// is always added to list_sub before this point, the loop that
								// follows attaches every collected range.
								if (!(stream_sub.HasNext))
								{
									throw new RewriteEarlyExitException();
								}
								while (stream_sub.HasNext)
								{
									adaptor.AddChild(root_1, stream_sub.NextTree());

								}
								// Both resets leave their streams reusable after the children have
								// been taken.
								stream_sub.Reset();
								// STgrammar.g:504:47: ( initialValue )?
								if (stream_initialValue.HasNext)
								{
									adaptor.AddChild(root_1, stream_initialValue.NextTree());
								}
								stream_initialValue.Reset();

								adaptor.AddChild(root_0, root_1);
							}

						}

						retval.Tree = root_0;
					}

					// Stop is the last token of the element type name, or of the initial value
					// when one was parsed.
					retval.Stop = input.LT(-1);

					if (state.backtracking == 0)
					{

						retval.Tree = (object)adaptor.RulePostProcessing(root_0);
						adaptor.SetTokenBoundaries(retval.Tree, (IToken)retval.Start, (IToken)retval.Stop);
					}
				}

				// C# preserves the action for an error clause even if there's a rewrite block.  I don't know why.
				if (state.backtracking == 0)
				{
					// Pops the array label pushed before the try block, after a non-backtracking
					// parse has finished without exception.
					m_Paraphrases.Pop();
				}
			}

			catch (RecognitionException re)
			{
				// As in the other rules, the failed parse is reported, the input is
				// resynchronised, and an error node covering the consumed tokens is returned in
				// place of the array node.
				ReportError(re);
				Recover(input, re);
				retval.Tree = (object)adaptor.ErrorNode(input, (IToken)retval.Start, input.LT(-1), re);

			}
			finally
			{
			}
			return retval;
		}
		// $ANTLR end arrayTypeSpecification

		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_referenceTypeSpecification() { }
		/// <summary>
		/// Trace hooks for the reference-type rule, under the same ANTLR_TRACE condition as the
		/// hooks above.
		/// </summary>
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_referenceTypeSpecification() { }

	}
}
