/*
 * Parses literal constants and related value forms of a structured-text grammar into AST nodes, as
 * a part of an ANTLR runtime Parser class. constant looks at the next one or two tokens and hands
 * off to integerLiteral or to the other literal rules; integerLiteral and signedIntegerLiteral
 * turn their sub-rule's decimal result into a ConstantNode, the two enumerated-value rules build a
 * ConstantNode from a qualified name and an identifier, and subrange places two signed-integer
 * constants under a SubrangeNode. All rules share the token stream input, the tree adaptor, the
 * recognizer state (failed and backtracking flags), the follow-set stack and the m_Paraphrases
 * stack. Each rule records its start token, matches its tokens, builds trees and runs actions only
 * when state.backtracking is 0, and then records its stop token. On a RecognitionException it
 * reports the error, recovers and returns an error node in place of the tree.
 */
using System.Collections.Generic;

namespace RALROVO.SharkPLC.Compiler
{
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Ast;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;

using Antlr.Runtime.Tree;

using System.CodeDom.Compiler;

public partial class  STgrammarParser : Parser
{
    // $ANTLR start "integerLiteral"
    // STgrammar.g:1001:1:
    // integerLiteral : (elem= integerTypeName HASH )? ( signedInt= signedInteger |
    // inbin= binaryInteger | inoct= octalInteger | inhex= hexInteger ) ->
    // ^( CONSTANT $elem? $signedInt?
    // $inbin? $inoct? $inhex? ) ;
     [GrammarRule("integerLiteral")]
    private AstParserRuleReturnScope<object, IToken> integerLiteral()
    {
    	// The return scope carries the tree and the token span for the caller. Start is the first
    	// unconsumed token, read before anything is matched, so it marks where the literal begins
    	// even if matching fails later.
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken> {Start = input.LT(1)};

    	// root_0 stays null until the rewrite step replaces it with a nil node, so on a failed or
    	// backtracking pass the returned Tree is not a finished node.
    	object root_0 = null;
    	// Holds the matched HASH token of the optional type prefix. It stays null when the literal
    	// has no prefix.
    	IToken HASH237 = null;
    	// Result of the optional type-name prefix. It stays at its default (null) when no prefix
    	// was parsed, and the rewrite then passes a null type name.
    	STgrammarParser.integerTypeName_return elem = default(STgrammarParser.integerTypeName_return);
    	// Only one of these four results is filled, the one matching the alternative chosen from
    	// the first token, and the other three stay null.
    	STgrammarParser.signedInteger_return signedInt = default(STgrammarParser.signedInteger_return);
    	STgrammarParser.binaryInteger_return inbin = default(STgrammarParser.binaryInteger_return);
    	STgrammarParser.octalInteger_return inoct = default(STgrammarParser.octalInteger_return);
    	STgrammarParser.hexInteger_return inhex = default(STgrammarParser.hexInteger_return);

        // The rewrite streams collect the matched token and subtrees while not backtracking. The
        // rewrite below builds its node from computed values, so none of these subtrees are
        // attached to the result.
        RewriteRuleTokenStream stream_Special_HASH = new RewriteRuleTokenStream(adaptor,"token Special_HASH");
    	RewriteRuleSubtreeStream stream_hexInteger = new RewriteRuleSubtreeStream(adaptor,"rule hexInteger");
    	RewriteRuleSubtreeStream stream_octalInteger = new RewriteRuleSubtreeStream(adaptor,"rule octalInteger");
    	RewriteRuleSubtreeStream stream_integerTypeName = new RewriteRuleSubtreeStream(adaptor,"rule integerTypeName");
    	RewriteRuleSubtreeStream stream_signedInteger = new RewriteRuleSubtreeStream(adaptor,"rule signedInteger");
    	RewriteRuleSubtreeStream stream_binaryInteger = new RewriteRuleSubtreeStream(adaptor,"rule binaryInteger");
                // Holds the numeric value of whichever integer form matches. It keeps 0 if the
                // sub-rule returns null, because each branch falls back to decimal.Zero.
                decimal integervalue = 0;
            // Puts a description of the construct being parsed on the stack for as long as this
            // rule runs. It is popped only near the end of a successful, non-backtracking pass.
            m_Paraphrases.Push("typed integer literal");
    	    try 
    	    {
            // STgrammar.g:1019:5: ( (elem=
            // integerTypeName HASH )? ( signedInt= signedInteger | inbin=
            // binaryInteger | inoct= octalInteger | inhex= hexInteger ) -> ^( CONSTANT
            // $elem? $signedInt? $inbin? $inoct? $inhex? ) )
            // STgrammar.g:1020:5: (elem=
            // integerTypeName HASH )? ( signedInt= signedInteger | inbin= binaryInteger
            // | inoct= octalInteger | inhex= hexInteger )
    		{
    		// STgrammar.g:1020:5: (elem= integerTypeName HASH )?
    		int alt83 = 2;
    		// Decides whether the optional type prefix is present by looking at the first token
    		// alone. The try/finally wrapper has no cleanup here.
    		try 
    		{
    			// LA(1) is the token type of the next token, peeked without consuming it.
    			int LA83_0 = input.LA(1);

    			// A prefix is taken only when the next token is one of the listed token types, or
    			// falls in the Keyword_UDINT to Keyword_ULINT range, or is Keyword_USINT. Any
    			// other token means there is no prefix, and alt83 keeps 2.
    			if ( (LA83_0 == 80 || LA83_0 == 118 || LA83_0 == 123 || LA83_0 == 151 || (LA83_0 >= Keyword_UDINT && LA83_0 <= Keyword_ULINT) || LA83_0 == Keyword_USINT) )
    			{
    				// Alternative 1 means the type name and HASH are parsed; 2 skips straight to
    				// the number.
    				alt83 = 1;
    			}
    		}
    		finally 
    		{
    		}
    		// Only case 1 has a body. alt83 == 2 falls through the switch without consuming
    		// anything.
    		switch (alt83) 
    		{
    			case 1 :
    				// STgrammar.g:1020:7: elem=
    				// integerTypeName HASH
    			{
    				// PushFollow records the tokens that may follow the sub-rule so error recovery
    				// can resynchronise, and PopFollow removes that entry once the sub-rule
    				// returns.
    				PushFollow(Follow._integerTypeName_in_integerLiteral2301);
    				elem = integerTypeName();
    				PopFollow();

    				// In a backtracking pass a failure is signalled by state.failed rather than an
    				// exception, so the rule returns at once with a partly filled retval.
    				if (state.failed) return retval;
    				if (state.backtracking == 0) stream_integerTypeName.Add(elem.Tree);
    				// After the type name, HASH is required. If it is missing, Match raises a
    				// recognition error, or sets state.failed while backtracking.
    				HASH237 = (IToken)Match(input,Special_HASH,Follow._Special_HASH_in_integerLiteral2303); if (state.failed) return retval; 
    				if ( state.backtracking == 0 ) stream_Special_HASH.Add(HASH237);


    			}
    			break;

    		}

    		// STgrammar.g:1021:9: ( signedInt= signedInteger | inbin=
    		// binaryInteger | inoct= octalInteger | inhex= hexInteger )
    		int alt84 = 4;
    		// Exactly one of four number forms must follow, chosen from the first token alone.
    		// There is no optional path, so an unexpected token is an error.
    		try 
    		{
    			switch ( input.LA(1) ) 
    			{
    			// Literal_INTEGER and token types 239 and 245 all start the signedInteger
    			// alternative.
    			case Literal_INTEGER:
    			case 239:
    			case 245:
    				{
    				alt84 = 1;
    				}
    				break;
    			// Token type 186 selects binaryInteger.
    			case 186:
    				{
    				alt84 = 2;
    				}
    				break;
    			// Token type 198 selects octalInteger.
    			case 198:
    				{
    				alt84 = 3;
    				}
    				break;
    			// Token type 191 selects hexInteger.
    			case 191:
    				{
    				alt84 = 4;
    				}
    				break;
    			default:
    				{
    					// While backtracking, the rule reports failure through state.failed
    					// instead of throwing, so the caller can try another path without error
    					// reporting.
    					if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    					// Outside backtracking, no number form matches, so a NoViableAltException
    					// is thrown and handled by this rule's own catch block further down.
    					NoViableAltException nvae = new NoViableAltException("", EXECBLOCK, 0, input);

    					throw nvae;
    				}
    			}

    		}
    		finally 
    		{
    		}
    		// Runs the sub-rule picked above. Each branch copies the sub-rule's decimal data into
    		// integervalue, and only when not backtracking, since actions are skipped during
    		// speculation.
    		switch (alt84) 
    		{
    			case 1 :
    				// STgrammar.g:1021:11: signedInt=
    				// signedInteger
    			{
    				PushFollow(Follow._signedInteger_in_integerLiteral2310);
    				signedInt = signedInteger();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) stream_signedInteger.Add(signedInt.Tree);
    				// Example: a prefixed literal whose signedInteger returns data 42 sets
    				// integervalue to 42, and the node built below carries 42 with the prefix's
    				// type name.
    				if ( state.backtracking == 0 ) {integervalue = (signedInt != null ? signedInt.data : decimal.Zero) ;}

    			}
    			break;
    			case 2 :
    				// STgrammar.g:1022:13: inbin= binaryInteger
    			{
    				PushFollow(Follow._binaryInteger_in_integerLiteral2317);
    				inbin = binaryInteger();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) stream_binaryInteger.Add(inbin.Tree);
    				// Only the decimal value is kept here, not the digits as written, so binary,
    				// octal and hex forms all end up as the same kind of value in the node.
    				if ( state.backtracking == 0 ) {integervalue = (inbin != null ? inbin.data : decimal.Zero) ;}

    			}
    			break;
    			case 3 :
    				// STgrammar.g:1023:14: inoct= octalInteger
    			{
    				PushFollow(Follow._octalInteger_in_integerLiteral2324);
    				inoct = octalInteger();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) stream_octalInteger.Add(inoct.Tree);
    				if ( state.backtracking == 0 ) {integervalue = (inoct != null ? inoct.data : decimal.Zero) ;}

    			}
    			break;
    			case 4 :
    				// STgrammar.g:1024:14: inhex= hexInteger
    			{
    				PushFollow(Follow._hexInteger_in_integerLiteral2331);
    				inhex = hexInteger();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) stream_hexInteger.Add(inhex.Tree);
    				// Whichever branch ran, integervalue now holds the literal's value for the
    				// rewrite step.
    				if ( state.backtracking == 0 ) {integervalue = (inhex != null ? inhex.data : decimal.Zero) ;}

    			}
    			break;

    		}



    		{
    		// AST REWRITE
    		// elements          : signedInt, data, elem, inbin, inoct, inhex
    		// token labels      : 
    		// rule labels       : retval
    		// token list labels : 
    		// rule list labels  : 
    		// wildcard labels : 
    		if ( state.backtracking == 0 ) {
    		// retval.Tree is set to root_0, still null at this point, before the retval stream is
    		// built. The stream therefore wraps no tree.
    		retval.Tree = root_0;
    		RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    		// The rewrite starts from a fresh nil root, which RulePostProcessing later collapses
    		// to its single child.
    		root_0 = (object)adaptor.Nil();
    		// 1026:7: -> ^( CONSTANT $elem? $signedInt? $inbin? $inoct? $inhex? )
    		
    		{
    			// STgrammar.g:1027:7: ^( CONSTANT $elem? $signedInt? $inbin? $inoct? $inhex? )
    			{
    			// A nil node used as a temporary root; BecomeRoot makes the new ConstantNode the
    			// real root in its place.
    			object root_1 = (object)adaptor.Nil();
    			// The CONSTANT node holds the prefix's typename, or null without a prefix, and the
    			// decimal value. Example: a prefix parsed as some type name followed by a hex form
    			// with data 255 gives a ConstantNode with that type name and value 255. No child
    			// subtrees are added to it.
    			root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT, (elem != null ? elem.typename : null), integervalue), root_1);

    			adaptor.AddChild(root_0, root_1);
    			}

    		}

    		// The finished rewrite tree replaces the earlier null value in retval.Tree.
    		retval.Tree = root_0;
    		}

    		}

    		// LT(-1) is the last token consumed, so Start..Stop spans the whole literal including
    		// any prefix.
    		retval.Stop = input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    		// RulePostProcessing turns the nil-rooted tree into its single child, and the token
    		// boundaries then tie the node to the literal's source span.
    		retval.Tree = adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
    		}
    		if ( state.backtracking == 0 ) {
               // Popped only here, on the normal path outside backtracking. The catch path does
               // not reach this line.
               m_Paraphrases.Pop();
              }

    		}
    	}
    		catch (RecognitionException e) 
    	{
    	    // Reports the error, then Recover skips input tokens to resynchronise, then an error
    	    // node covering Start through the last consumed token becomes the result, so the
    	    // caller still receives a tree.
    	    ReportError(e);
    	    Recover(input,e);
    		retval.Tree = adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);

    	}

    	finally 
    	{
            }
    	// Returned on every path, whether matched, failed while backtracking or recovered from an
    	// error.
    	return retval;
    }
    // $ANTLR end "integerLiteral"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_signedIntegerLiteral() {}
    /// <summary>
    /// Empty hooks around the signedIntegerLiteral rule. Because of the Conditional attribute,
    /// calls to them are compiled away unless ANTLR_TRACE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_signedIntegerLiteral() {}

    // $ANTLR start "signedIntegerLiteral"
    // STgrammar.g:1030:1: signedIntegerLiteral :
    // signedInt= signedInteger -> ^( CONSTANT data=$signedInt) ;
     [GrammarRule("signedIntegerLiteral")]
    private AstParserRuleReturnScope<object, IToken> signedIntegerLiteral()
    {
        // The numeric argument 68 is the rule's index, passed to the enter, trace and leave calls
        // so they can identify this rule.
        EnterRule_signedIntegerLiteral();
        EnterRule("signedIntegerLiteral", 68);
        TraceIn("signedIntegerLiteral", 68);
    	// Start is captured before the signed integer is consumed, so the returned span begins at
    	// the literal's first token.
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken> {Start = input.LT(1)};

    	object root_0 = null;

    	STgrammarParser.signedInteger_return signedInt = default(STgrammarParser.signedInteger_return);

    	// The signedInteger subtree is collected here, but the rewrite builds its node from the
    	// decimal value only.
    	RewriteRuleSubtreeStream stream_signedInteger = new RewriteRuleSubtreeStream(adaptor,"rule signedInteger");
    	try 
    	{
    		// STgrammar.g:1031:7: (signedInt= signedInteger -> ^( CONSTANT
    		// data=$signedInt) )
    		// STgrammar.g:1031:9: signedInt= signedInteger
    		{
    		// Unlike integerLiteral, there is no type prefix or other number form here: only a
    		// signed integer is accepted.
    		PushFollow(Follow._signedInteger_in_signedIntegerLiteral2357);
    		signedInt = signedInteger();
    		PopFollow();

    		// During backtracking, a failed sub-rule sets state.failed, and this rule returns
    		// without building a tree.
    		if (state.failed) return retval;
    		if (state.backtracking == 0) stream_signedInteger.Add(signedInt.Tree);


    		{
    		// AST REWRITE
    		// elements          : signedInt, data
    		// token labels      : 
    		// rule labels       : retval
    		// token list labels : 
    		// rule list labels  : 
    		// wildcard labels : 
    		if ( state.backtracking == 0 ) {
    		// retval.Tree is set to the still-null root_0 before the retval stream is created, so
    		// that stream is empty.
    		retval.Tree = root_0;
    		RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    		root_0 = (object)adaptor.Nil();
    		// 1035:7: -> ^( CONSTANT data=$signedInt)
    		{
    			// STgrammar.g:1036:7: ^( CONSTANT data=$signedInt)
    			{
    			object root_1 = (object)adaptor.Nil();
    			// The type name is always null here, and the value is the signed integer's data,
    			// or zero if the sub-rule returned null. Example: input parsed by signedInteger as
    			// -5 gives ConstantNode(CONSTANT, null, -5).
    			root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT, null, (signedInt != null ? signedInt.data : decimal.Zero)), root_1);

    			adaptor.AddChild(root_0, root_1);
    			}

    		}

    		// Stores the nil-rooted rewrite tree; RulePostProcessing below reduces it to the
    		// ConstantNode.
    		retval.Tree = root_0;
    		}

    		}

    		// The last consumed token closes the literal's token span.
    		retval.Stop = input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    		retval.Tree = adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
    		}
    		}
    	}
    		catch (RecognitionException e) 
    	{
    	    // Error path: report, resynchronise, and return an error node spanning from Start to
    	    // the last consumed token.
    	    ReportError(e);
    	    Recover(input,e);
    		retval.Tree = adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);

    	}
    	finally 
    	{
    	    // The finally block runs on success, on early return and after a caught error, so
    	    // every enter or trace call is matched by its leave call.
    	    TraceOut("signedIntegerLiteral", 68);
        LeaveRule("signedIntegerLiteral", 68);
        LeaveRule_signedIntegerLiteral();
    	}
    	// A caller such as subrange checks state.failed before using the tree in this result.
    	return retval;
    }
    // $ANTLR end "signedIntegerLiteral"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_constant() {}
    /// <summary>
    /// Empty trace hooks for constant, present only when ANTLR_TRACE is defined at compile time.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_constant() {}

    // $ANTLR start "constant"
    // STgrammar.g:1039:1: constant :
    // ( integerLiteral | realLiteral | bitstringLiteral | stringLiteral |
    // datetimeLiteral );
     [GrammarRule("constant")]
    public AstParserRuleReturnScope<object, IToken> constant()
    {
        // constant is public, unlike integerLiteral, so other code can call it directly as an
        // entry point for parsing a literal.
        EnterRule_constant();
        EnterRule("constant", 69);
        TraceIn("constant", 69);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken> {Start = input.LT(1)};

    	object root_0 = null;

    	// Only one of these five results is set, for the alternative chosen by lookahead.
    	Antlr.Runtime.AstParserRuleReturnScope<object, IToken> integerLiteral181 = default(Antlr.Runtime.AstParserRuleReturnScope<object, IToken>);
    	Antlr.Runtime.AstParserRuleReturnScope<object, IToken> realLiteral182 = default(Antlr.Runtime.AstParserRuleReturnScope<object, IToken>);
    	Antlr.Runtime.AstParserRuleReturnScope<object, IToken> bitstringLiteral183 = default(Antlr.Runtime.AstParserRuleReturnScope<object, IToken>);
    	Antlr.Runtime.AstParserRuleReturnScope<object, IToken> stringLiteral184 = default(Antlr.Runtime.AstParserRuleReturnScope<object, IToken>);
    	Antlr.Runtime.AstParserRuleReturnScope<object, IToken> datetimeLiteral185 = default(Antlr.Runtime.AstParserRuleReturnScope<object, IToken>);

    	// The outer try catches recognition errors from the lookahead decision below as well as
    	// from the chosen sub-rule.
    	try 
    	{
    		// STgrammar.g:1041:5: ( integerLiteral | realLiteral | bitstringLiteral | stringLiteral | datetimeLiteral
    		// )
    		int alt85 = 5;
    		try 
    		{
    			// Most alternatives are decided by the first token alone; two token types need a
    			// second token, handled below.
    			int LA85_0 = input.LA(1);

    			// Maps the first token type to one of five alternatives: 1 integerLiteral, 2
    			// realLiteral, 3 bitstringLiteral, 4 stringLiteral, 5 datetimeLiteral.
    			switch ( LA85_0 ) 
    			{
    			// This set is the type-prefix set used in integerLiteral, plus token type 165 and
    			// the tokens that start the binary, hex, decimal and octal number forms, so any of
    			// them leads to integerLiteral.
    			case 80:
    			case 118:
    			case 123:
    			case 151:
    			case Keyword_UDINT:
    			case 165:
    			case Keyword_ULINT:
    			case Keyword_USINT:
    			case 186:
    			case 191:
    			case Literal_INTEGER:
    			case 198:
    				{
    				alt85 = 1;
    				}
    				break;
    			// Token type 245 can start both an integer and a real literal, so the second token
    			// decides: Literal_INTEGER picks the integer rule, Literal_REAL picks the real
    			// rule.
    			case 245:
    				{
    				int LA85_2 = input.LA(2);

    				if ( (LA85_2 == Literal_INTEGER) )
    				{
    					alt85 = 1;
    				}
    				else if ( (LA85_2 == Literal_REAL) )
    				{
    					alt85 = 2;
    				}
    				else
    				{
    					// Any other second token after 245 is not a valid constant. The rule fails
    					// quietly while backtracking and throws otherwise.
    					if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    					NoViableAltException nvae = new NoViableAltException("", EXITSTAT, 2, input);

    					throw nvae;
    				}
    				}
    				break;
    			// Token type 239 is ambiguous in the same way as 245 and is resolved by the same
    			// second-token test.
    			case 239:
    				{
    				int LA85_3 = input.LA(2);

    				if ( (LA85_3 == Literal_INTEGER) )
    				{
    					alt85 = 1;
    				}
    				else if ( (LA85_3 == Literal_REAL) )
    				{
    					alt85 = 2;
    				}
    				else
    				{
    					if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    					NoViableAltException nvae = new NoViableAltException("", EXITSTAT, 3, input);

    					throw nvae;
    				}
    				}
    				break;
    			// These token types, along with a bare Literal_REAL, lead straight to realLiteral.
    			case 124:
    			case 142:
    			case Literal_REAL:
    				{
    				alt85 = 2;
    				}
    				break;
    			// These seven token types start a bitstring literal.
    			case 72:
    			case 74:
    			case 82:
    			case 108:
    			case 127:
    			case 161:
    			case 183:
    				{
    				alt85 = 3;
    				}
    				break;
    			// Only token type 187 starts a string literal.
    			case 187:
    				{
    				alt85 = 4;
    				}
    				break;
    			// These token types start a date or time literal.
    			case 188:
    			case 189:
    			case 190:
    			case 193:
    			case 194:
    			case 195:
    			case 196:
    			case 200:
    				{
    				alt85 = 5;
    				}
    				break;
    			default:
    				{
    					// A first token outside every listed set cannot begin a constant. The
    					// NoViableAltException is caught below and turned into an error node.
    					if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    					NoViableAltException nvae = new NoViableAltException("", EXITSTAT, 0, input);

    					throw nvae;
    				}
    			}
    		}
    		finally 
    		{
    		}
    		// Each branch starts a fresh nil root and adds the sub-rule's tree as its only child,
    		// so no rewrite is needed. The sub-rule's node comes through unchanged.
    		switch (alt85) 
    		{
    			case 1 :
    				// STgrammar.g:1041:10: integerLiteral
    			{
    				root_0 = (object)adaptor.Nil();

    				PushFollow(Follow._integerLiteral_in_constant2379);
    				integerLiteral181 = integerLiteral();
    				PopFollow();

    				if (state.failed) return retval;
    				// The child is added only outside backtracking; during speculation no tree is
    				// built.
    				if (state.backtracking == 0) adaptor.AddChild(root_0, integerLiteral181.Tree);

    			}
    			break;
    			case 2 :
    				// STgrammar.g:1042:10: realLiteral
    			{
    				root_0 = (object)adaptor.Nil();

    				PushFollow(Follow._realLiteral_in_constant2383);
    				realLiteral182 = realLiteral();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) adaptor.AddChild(root_0, realLiteral182.Tree);

    			}
    			break;
    			case 3 :
    				// STgrammar.g:1043:10: bitstringLiteral
    			{
    				root_0 = (object)adaptor.Nil();

    				PushFollow(Follow._bitstringLiteral_in_constant2387);
    				bitstringLiteral183 = bitstringLiteral();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) adaptor.AddChild(root_0, bitstringLiteral183.Tree);

    			}
    			break;
    			case 4 :
    				// STgrammar.g:1044:10: stringLiteral
    			{
    				root_0 = (object)adaptor.Nil();

    				PushFollow(Follow._stringLiteral_in_constant2391);
    				stringLiteral184 = stringLiteral();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) adaptor.AddChild(root_0, stringLiteral184.Tree);

    			}
    			break;
    			case 5 :
    				// STgrammar.g:1045:11: datetimeLiteral
    			{
    				root_0 = (object)adaptor.Nil();

    				PushFollow(Follow._datetimeLiteral_in_constant2395);
    				datetimeLiteral185 = datetimeLiteral();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) adaptor.AddChild(root_0, datetimeLiteral185.Tree);

    			}
    			break;

    		}
    		retval.Stop = input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    		// With a single child under the nil root, RulePostProcessing returns that child, so
    		// the caller receives the literal's own node, not a wrapper.
    		retval.Tree = adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
    		}
    	}
    		catch (RecognitionException e) 
    	{
    	    ReportError(e);
    	    Recover(input,e);
    		// The error node covers everything from the constant's first token to the last token
    		// consumed before the error.
    		retval.Tree = adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);

    	}
    	finally 
    	{
    	    // Leave and trace calls run in finally so they happen on early returns as well.
    	    TraceOut("constant", 69);
        LeaveRule("constant", 69);
        LeaveRule_constant();
    	}
    	return retval;
    }
    // $ANTLR end "constant"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_enumeratedValue() {}
    /// <summary>
    /// Empty trace hooks for enumeratedValue, active only when ANTLR_TRACE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_enumeratedValue() {}

    // $ANTLR start "enumeratedValue"
    // STgrammar.g:1051:1: enumeratedValue options
    // {k=1; } : qi= qualifiedIdentifier HASH simpleIdentifier ->
    // ^( CONSTANT data=$qi.fullname $simpleIdentifier NotEnumToken?
    // ) ;
     [GrammarRule("enumeratedValue")]
    public AstParserRuleReturnScope<object, IToken> enumeratedValue()
    {
        // This rule requires the type-name prefix: a qualified identifier, then HASH, then the
        // value's identifier. The variant below also accepts the value without a prefix.
        EnterRule_enumeratedValue();
        EnterRule("enumeratedValue", 70);
        TraceIn("enumeratedValue", 70);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken> {Start = input.LT(1)};

    	object root_0 = null;
    	IToken HASH186 = null;
    	// qi exposes fullname, which the rewrite passes to the node as its name data.
    	STgrammarParser.qualifiedIdentifier_return qi = default(STgrammarParser.qualifiedIdentifier_return);
    	STgrammarParser.simpleIdentifier_return simpleIdentifier187 = default(STgrammarParser.simpleIdentifier_return);

        RewriteRuleTokenStream stream_Special_HASH = new RewriteRuleTokenStream(adaptor,"token Special_HASH");
    	RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
    	RewriteRuleSubtreeStream stream_qualifiedIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule qualifiedIdentifier");
    	// The same description text is pushed as in enumeratedValueWithUnknownTypeAllowed, so both
    	// rules describe themselves alike on the stack.
    	m_Paraphrases.Push("enumerated value");
    	try 
    	{
    		// STgrammar.g:1058:5: (qi= qualifiedIdentifier HASH
    		// simpleIdentifier -> ^( CONSTANT data=$qi.fullname $simpleIdentifier NotEnumToken? ) )
    		// STgrammar.g:1058:8: qi= qualifiedIdentifier HASH
    		// simpleIdentifier
    		{
    		// The qualified identifier is parsed first. Its fullname becomes the enumeration's
    		// type part of the node.
    		PushFollow(Follow._qualifiedIdentifier_in_enumeratedValue2421);
    		qi = qualifiedIdentifier();
    		PopFollow();

    		if (state.failed) return retval;
    		if (state.backtracking == 0) stream_qualifiedIdentifier.Add(qi.Tree);
    		// HASH must follow the qualified identifier. Without it the rule errors, or fails
    		// quietly while backtracking.
    		HASH186 = (IToken)Match(input,Special_HASH,Follow._Special_HASH_in_enumeratedValue2423); if (state.failed) return retval; 
    		if ( state.backtracking == 0 ) stream_Special_HASH.Add(HASH186);

    		// The simple identifier after HASH names the enumerated value itself.
    		PushFollow(Follow._simpleIdentifier_in_enumeratedValue2427);
    		simpleIdentifier187 = simpleIdentifier();
    		PopFollow();

    		if (state.failed) return retval;
    		if (state.backtracking == 0) stream_simpleIdentifier.Add(simpleIdentifier187.Tree);


    		{
    		// AST REWRITE
    		// elements          : data, simpleIdentifier
    		// token labels      : 
    		// rule labels       : retval
    		// token list labels : 
    		// rule list labels  : 
    		// wildcard labels : 
    		if ( state.backtracking == 0 ) {
    		retval.Tree = root_0;
    		RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    		root_0 = (object)adaptor.Nil();
    		// 1063:7: -> ^( CONSTANT data=$qi.fullname $simpleIdentifier NotEnumToken? )
    		{
    			// STgrammar.g:1064:7: ^( CONSTANT data=$qi.fullname $simpleIdentifier NotEnumToken? )
    			{
    			object root_1 = (object)adaptor.Nil();
    			// The ConstantNode gets the qualified name's fullname, the identifier's data, and
    			// false as its last argument. Example: a qualified name with fullname data,
    			// followed by HASH and an identifier with data, gives one CONSTANT node holding
    			// both. No child subtrees are attached.
    			root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT, (qi != null ? qi.fullname : null), (simpleIdentifier187 != null ? simpleIdentifier187.data : null), false), root_1);

    			adaptor.AddChild(root_0, root_1);
    			}

    		}

    		retval.Tree = root_0;
    		}

    		}

    		// The token span runs from the first part of the qualified name through the value
    		// identifier.
    		retval.Stop = input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    		retval.Tree = adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
    		}
    		if ( state.backtracking == 0 ) {
               // The description pushed on entry is removed only on the successful,
               // non-backtracking path.
               m_Paraphrases.Pop();
              }

    		}
    	}
    		catch (RecognitionException e) 
    	{
    	    // On error, this rule's description is not popped here, and an error node becomes the
    	    // result.
    	    ReportError(e);
    	    Recover(input,e);
    		retval.Tree = adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);

    	}

    	finally 
    	{
    	    TraceOut("enumeratedValue", 70);
        LeaveRule("enumeratedValue", 70);
        LeaveRule_enumeratedValue();
    	}
    	return retval;
    }
    // $ANTLR end "enumeratedValue"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_enumeratedValueWithUnknownTypeAllowed() {}
    /// <summary>
    /// Empty trace hooks for enumeratedValueWithUnknownTypeAllowed, compiled away unless
    /// ANTLR_TRACE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_enumeratedValueWithUnknownTypeAllowed() {}

    // $ANTLR start "enumeratedValueWithUnknownTypeAllowed"
    // STgrammar.g:1070:1: enumeratedValueWithUnknownTypeAllowed
    // options {k=2; } : ( qi= qualifiedIdentifier HASH )?
    // simpleIdentifier -> ^( CONSTANT data=$qi.fullname? $simpleIdentifier
    // NotEnumToken? ) ;
     [GrammarRule("enumeratedValueWithUnknownTypeAllowed")]
    private AstParserRuleReturnScope<object, IToken> enumeratedValueWithUnknownTypeAllowed()
    {
        // Unlike enumeratedValue, the type prefix is optional here, so a bare identifier is also
        // accepted as an enumerated value.
        EnterRule_enumeratedValueWithUnknownTypeAllowed();
        EnterRule("enumeratedValueWithUnknownTypeAllowed", 71);
        TraceIn("enumeratedValueWithUnknownTypeAllowed", 71);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken> {Start = input.LT(1)};

    	object root_0 = null;
    	IToken HASH188 = null;
    	STgrammarParser.qualifiedIdentifier_return qi = default(STgrammarParser.qualifiedIdentifier_return);
    	STgrammarParser.simpleIdentifier_return simpleIdentifier189 = default(STgrammarParser.simpleIdentifier_return);

        RewriteRuleTokenStream stream_Special_HASH = new RewriteRuleTokenStream(adaptor,"token Special_HASH");
    	RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
    	RewriteRuleSubtreeStream stream_qualifiedIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule qualifiedIdentifier");
    	m_Paraphrases.Push("enumerated value");
    	try 
    	{
        		// name stays null unless a prefix is parsed, and it is what the rewrite passes as
        		// the node's name data.
        		string[] name = null;

    		// STgrammar.g:1077:5: ( ( qi= qualifiedIdentifier HASH )?
    		// simpleIdentifier -> ^( CONSTANT data=$qi.fullname?
    		// $simpleIdentifier NotEnumToken? ) )
    		// STgrammar.g:1077:8: ( qi= qualifiedIdentifier HASH )?
    		// simpleIdentifier
    		{
    		// STgrammar.g:1077:8: ( qi= qualifiedIdentifier HASH )?
    		int alt86 = 2;
    		// Two-token lookahead decides whether a prefix is present.
    		try 
    		{
    			int LA86_0 = input.LA(1);

    			// A prefix is taken only when an IDENTIFIER is followed by HASH or PERIOD.
    			// Example: an identifier, then HASH, then another identifier takes the prefix. A
    			// lone identifier followed by anything else does not, and is parsed as the value
    			// alone.
    			if ( (LA86_0 == IDENTIFIER) )
    			{
    				int LA86_1 = input.LA(2);

    				// PERIOD also counts because a qualified identifier can contain dots. If the
    				// dotted name is not then followed by HASH, the Match of HASH below raises an
    				// error.
    				if ( (LA86_1 == Special_HASH || LA86_1 == Special_PERIOD) )
    				{
    					alt86 = 1;
    				}
    			}
    		}
    		finally 
    		{
    		}
    		switch (alt86) 
    		{
    			case 1 :
    				// STgrammar.g:1077:11: qi= qualifiedIdentifier
    				// HASH
    			{
    				PushFollow(Follow._qualifiedIdentifier_in_enumeratedValueWithUnknownTypeAllowed2460);
    				qi = qualifiedIdentifier();
    				PopFollow();

    				if (state.failed) return retval;
    				if (state.backtracking == 0) stream_qualifiedIdentifier.Add(qi.Tree);
    				// The prefix's full name is kept in name only outside backtracking, like other
    				// actions.
    				if ( state.backtracking == 0 ) {name = (qi != null ? qi.fullname : null) ;}
    				// HASH is required once the prefix path has been chosen.
    				HASH188 = (IToken)Match(input,Special_HASH,Follow._Special_HASH_in_enumeratedValueWithUnknownTypeAllowed2464); if (state.failed) return retval; 
    				if ( state.backtracking == 0 ) stream_Special_HASH.Add(HASH188);


    			}
    			break;

    		}

    		// The value's identifier is always parsed, with or without a prefix.
    		PushFollow(Follow._simpleIdentifier_in_enumeratedValueWithUnknownTypeAllowed2470);
    		simpleIdentifier189 = simpleIdentifier();
    		PopFollow();

    		if (state.failed) return retval;
    		if (state.backtracking == 0) stream_simpleIdentifier.Add(simpleIdentifier189.Tree);


    		{
    		// AST REWRITE
    		// elements          : simpleIdentifier, data
    		// token labels      : 
    		// rule labels       : retval
    		// token list labels : 
    		// rule list labels  : 
    		// wildcard labels : 
    		if ( state.backtracking == 0 ) {
    		retval.Tree = root_0;
    		RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    		root_0 = (object)adaptor.Nil();
    		// 1082:7: -> ^( CONSTANT data=$qi.fullname? $simpleIdentifier NotEnumToken? )
    		{
    			// STgrammar.g:1083:7: ^( CONSTANT data=$qi.fullname? $simpleIdentifier
    			// NotEnumToken? )
    			{
    			object root_1 = (object)adaptor.Nil();
    			// With a prefix the node carries that name; without one it carries null, leaving
    			// the enumeration type unresolved in the node. The last argument is false, as in
    			// enumeratedValue.
    			root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT, name, (simpleIdentifier189 != null ? simpleIdentifier189.data : null), false), root_1);

    			adaptor.AddChild(root_0, root_1);
    			}

    		}

    		retval.Tree = root_0;
    		}

    		}

    		// The token span covers the optional prefix and the value identifier.
    		retval.Stop = input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    		retval.Tree = adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
    		}
    		if ( state.backtracking == 0 ) {
               // Matches the push at the start of the rule, on the successful, non-backtracking
               // path.
               m_Paraphrases.Pop();
              }

    		}
    	}
    		catch (RecognitionException e) 
    	{
    	    // On a recognition error, the error is reported, input is resynchronised, and an error
    	    // node spanning the consumed tokens is returned.
    	    ReportError(e);
    	    Recover(input,e);
    		retval.Tree = adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);

    	}
    	finally 
    	{
    	    TraceOut("enumeratedValueWithUnknownTypeAllowed", 71);
        LeaveRule("enumeratedValueWithUnknownTypeAllowed", 71);
        LeaveRule_enumeratedValueWithUnknownTypeAllowed();
    	}
    	return retval;
    }
    // $ANTLR end "enumeratedValueWithUnknownTypeAllowed"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_subrange() {}
    /// <summary>
    /// Empty trace hooks for subrange, present only under ANTLR_TRACE.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_subrange() {}

    // $ANTLR start "subrange"
    // STgrammar.g:1087:1: subrange : l=
    // signedIntegerLiteral DOUBLE_PERIOD h= signedIntegerLiteral -> ^( SUBRANGEVAL $l $h ) ;
     [GrammarRule("subrange")]
    private AstParserRuleReturnScope<object, IToken> subrange()
    {
        // subrange parses a low bound, DOUBLE_PERIOD and a high bound, both as signed integer
        // literals without type prefixes.
        EnterRule_subrange();
        EnterRule("subrange", 72);
        TraceIn("subrange", 72);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken> {Start = input.LT(1)};

    	object root_0 = null;
    	IToken DOUBLE_PERIOD190 = null;
    	// l and h are the low and high bound results. Their trees are moved into the SubrangeNode
    	// by the rewrite.
    	AstParserRuleReturnScope<object, IToken> l = default(AstParserRuleReturnScope<object, IToken>);
    	AstParserRuleReturnScope<object, IToken> h = default(AstParserRuleReturnScope<object, IToken>);

        RewriteRuleTokenStream stream_Special_DOUBLE_PERIOD = new RewriteRuleTokenStream(adaptor,"token Special_DOUBLE_PERIOD");
    	RewriteRuleSubtreeStream stream_signedIntegerLiteral = new RewriteRuleSubtreeStream(adaptor,"rule signedIntegerLiteral");
    	// The subrange description stays on the stack while both bounds are parsed, nested above
    	// whatever the caller pushed.
    	m_Paraphrases.Push("subrange specification");
    	try 
    	{
    		// STgrammar.g:1095:6: (l= signedIntegerLiteral
    		// DOUBLE_PERIOD h= signedIntegerLiteral -> ^( SUBRANGEVAL $l $h ) )
    		// STgrammar.g:1095:6: l= signedIntegerLiteral DOUBLE_PERIOD
    		// h= signedIntegerLiteral
    		{
    		// The low bound comes first. A failure here returns before DOUBLE_PERIOD is looked
    		// for.
    		PushFollow(Follow._signedIntegerLiteral_in_subrange2507);
    		l = signedIntegerLiteral();
    		PopFollow();

    		if (state.failed) return retval;
    		if (state.backtracking == 0) stream_signedIntegerLiteral.Add(l.Tree);
    		// DOUBLE_PERIOD is required between the bounds; a missing one is a recognition error,
    		// or a quiet failure while backtracking.
    		DOUBLE_PERIOD190 = (IToken)Match(input,Special_DOUBLE_PERIOD,Follow._Special_DOUBLE_PERIOD_in_subrange2509); if (state.failed) return retval; 
    		if ( state.backtracking == 0 ) stream_Special_DOUBLE_PERIOD.Add(DOUBLE_PERIOD190);

    		// The high bound is parsed with the same rule as the low bound. Nothing here checks
    		// that low is at most high.
    		PushFollow(Follow._signedIntegerLiteral_in_subrange2513);
    		h = signedIntegerLiteral();
    		PopFollow();

    		if (state.failed) return retval;
    		if (state.backtracking == 0) stream_signedIntegerLiteral.Add(h.Tree);


    		{
    		// AST REWRITE
    		// elements          : l, h
    		// token labels      : 
    		// rule labels       : h, l, retval
    		// token list labels : 
    		// rule list labels  : 
    		// wildcard labels : 
    		if ( state.backtracking == 0 ) {
    		retval.Tree = root_0;
    		// Unlike the literal rules, this rewrite really uses its streams: stream_l and
    		// stream_h each wrap one bound's tree, so NextTree hands back that tree.
    		RewriteRuleSubtreeStream stream_h = new RewriteRuleSubtreeStream(adaptor, "rule h", h != null ? h.Tree : null);
    		RewriteRuleSubtreeStream stream_l = new RewriteRuleSubtreeStream(adaptor, "rule l", l != null ? l.Tree : null);
    		RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    		root_0 = (object)adaptor.Nil();
    		// 1099:7: -> ^( SUBRANGEVAL $l $h )
    		{
    			// STgrammar.g:1100:7: ^( SUBRANGEVAL $l $h )
    			{
    			object root_1 = (object)adaptor.Nil();
    			// The SubrangeNode becomes the root, and the two bounds become its children in
    			// source order.
    			root_1 = (object)adaptor.BecomeRoot((object)new SubrangeNode(SUBRANGEVAL), root_1);

    			// Low bound first, then high bound. Example: input parsed as 1 .. 10 gives a
    			// SubrangeNode whose first child is ConstantNode with value 1 and second is
    			// ConstantNode with value 10, both with null type name.
    			adaptor.AddChild(root_1, stream_l.NextTree());
    			adaptor.AddChild(root_1, stream_h.NextTree());

    			adaptor.AddChild(root_0, root_1);
    			}

    		}

    		// The nil-rooted SubrangeNode tree is stored, to be unwrapped by RulePostProcessing.
    		retval.Tree = root_0;
    		}

    		}

    		// Stop is the last token of the high bound, so the span covers the whole range
    		// expression.
    		retval.Stop = input.LT(-1);

    		if ( state.backtracking == 0 )
    		{
    		retval.Tree = adaptor.RulePostProcessing(root_0);
    		adaptor.SetTokenBoundaries(retval.Tree, retval.Start, retval.Stop);
    		}
    		if ( state.backtracking == 0 ) {
               // Removes the subrange description pushed on entry, on the non-backtracking success
               // path only.
               m_Paraphrases.Pop();
              }

    		}
    	}
    		catch (RecognitionException e) 
    	{
    	    // Error path: the bound trees are discarded and an error node covering the consumed
    	    // tokens is returned instead.
    	    ReportError(e);
    	    Recover(input,e);
    		retval.Tree = adaptor.ErrorNode(input, retval.Start, input.LT(-1), e);

    	}

    	finally 
    	{
    	    TraceOut("subrange", 72);
        LeaveRule("subrange", 72);
        LeaveRule_subrange();
    	}
    	return retval;
    }
    // $ANTLR end "subrange"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_initialValue() {}
    /// <summary>
    /// Empty trace hooks for initialValue, compiled away unless ANTLR_TRACE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_initialValue() {}
}
}
