/*
 * Parses an initial value and builds its syntax tree. It picks one of three forms by looking at
 * the next token: a simple value, a parenthesised list of named structure fields, or a bracketed
 * list of array elements. initialValue is the entry point and dispatches to simpleInitialValue,
 * structureInitialValue or arrayInitalValue. The structure path calls back into initialValue
 * through structureFieldInitialValue, so values can nest to any depth the input has. All rules
 * share the parser's input stream, tree adaptor and state: while state.backtracking is above zero
 * they only signal failure through state.failed and build no trees. Outside backtracking, matched
 * subtrees are gathered in rewrite streams and reshaped under new root nodes, and the punctuation
 * tokens are dropped.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
	#region Rules

	// $ANTLR start "initialValue"
	// ST/STgrammar.g:195:1: initialValue : ( simpleInitialValue | structureInitialValue | arrayInitalValue );
	[GrammarRule("initialValue")]
	public AstParserRuleReturnScope<object, IToken> initialValue()
	{
		// Start records the first lookahead token, before anything is consumed. The finished tree,
		// or an error node, can then be tied to the exact span of tokens this rule covered.
		AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);

		// root_0 stays null until an alternative is chosen. Each branch sets it to a nil (list)
		// root, so the child rule's tree hangs beneath it until RulePostProcessing flattens it.
		object root_0 = null;

		AstParserRuleReturnScope<object, IToken> simpleInitialValue209 = null;
		AstParserRuleReturnScope<object, IToken> structureInitialValue210 = null;
		AstParserRuleReturnScope<object, IToken> arrayInitalValue211 = null;

		// The label is pushed before any token is examined, so it is on m_Paraphrases while the
		// nested value rules run.
		m_Paraphrases.Push("initial value");
		try 
    	{
    	    // ST/STgrammar.g:196:3: ( simpleInitialValue | structureInitialValue | arrayInitalValue )
    	    int alt21 = 3;
    	    try 
    	    {
    	        // Prediction looks at one token of lookahead through LA(1) without consuming it.
    	        // The alternative number left in alt21 drives the switch below.
    	        switch (input.LA(1))
    	        {
    	            // Each of these token types starts a simple value and selects alternative 1.
    	            // The list has to stay in step with what simpleInitialValue accepts: a token
    	            // missing here is rejected with NoViableAltException before simpleInitialValue
    	            // ever sees it.
    	            case 52:
    	            case 72:
    	            case 74:
    	            case 80:
    	            case 82:
    	            case 108:
    	            case 118:
    	            case 123:
    	            case 124:
    	            case 127:
    	            case 142:
    	            case 151:
    	            case 161:
    	            case 164:
    	            case 165:
    	            case 166:
    	            case 169:
    	            case 183:
    	            case 186:
    	            case 187:
    	            case 188:
    	            case 189:
    	            case 190:
    	            case 191:
    	            case 192:
    	            case 193:
    	            case 194:
    	            case 195:
    	            case 196:
    	            case 198:
    	            case 199:
    	            case 200:
    	            case 239:
    	            case 245:
    	                alt21 = 1;
    	                break;
    	            // One token type alone selects the structure form (alternative 2), and the
    	            // next case selects the array form (alternative 3).
    	            case 238:
    	                alt21 = 2;
    	                break;
    	            case 237:
    	                alt21 = 3;
    	                break;
    	            default:
    	                // While backtracking, failure is signalled by setting state.failed and
    	                // returning retval with no tree. A speculative caller can then try another
    	                // path without an exception being thrown.
    	                if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    	                // Outside backtracking, an unexpected token raises NoViableAltException,
    	                // which this rule's own catch block handles further down.
    	                NoViableAltException nvae_d21s0 =
    	                    new NoViableAltException("", 28, 0, input);

    	                throw nvae_d21s0;
    	        }
    	    }
    	    finally
    	    {
    	    }
    	    switch (alt21) 
    	    {
    	        case 1 :
    	            // ST/STgrammar.g:197:5: simpleInitialValue
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	// PushFollow records which tokens may follow this call, so error recovery
    	            	// inside the child rule can resynchronise. PopFollow must run after the
    	            	// call returns to keep that stack balanced.
    	            	PushFollow(STgrammarParser.Follow._simpleInitialValue_in_initialValue2560);
    	            	simpleInitialValue209 = simpleInitialValue();
    	            	PopFollow();
    	            	// If the child rule failed under backtracking, state.failed is still set,
    	            	// and returning at once passes the failure up without touching the tree.
    	            	if (state.failed) return retval;
    	            	// Speculative parses build nothing, so the child's tree is attached only
    	            	// when not backtracking.
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, simpleInitialValue209.Tree);

    	            }
    	            break;
    	        case 2 :
    	            // ST/STgrammar.g:198:5: structureInitialValue
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	PushFollow(STgrammarParser.Follow._structureInitialValue_in_initialValue2564);
    	            	structureInitialValue210 = structureInitialValue();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, structureInitialValue210.Tree);

    	            }
    	            break;
    	        case 3 :
    	            // ST/STgrammar.g:199:5: arrayInitalValue
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	PushFollow(STgrammarParser.Follow._arrayInitalValue_in_initialValue2568);
    	            	arrayInitalValue211 = arrayInitalValue();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, arrayInitalValue211.Tree);

    	            }
    	            break;

    	    }
    	    // LT(-1) is the last token consumed, so Start through Stop spans exactly the tokens of
    	    // the chosen alternative.
    	    retval.Stop = input.LT(-1);

    		if (state.backtracking == 0)
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    		// The pop happens only on this path: when not backtracking and no RecognitionException
    		// escaped the body.
    		if ( state.backtracking == 0 )  m_Paraphrases.Pop();
    	}
        catch (RecognitionException e)
    	{
    	    // ReportError reports the problem, and Recover skips input so parsing can
    	    // resynchronise. The rule's tree is then replaced by an error node spanning from Start
    	    // to the last consumed token.
    	    ReportError(e);
    	    Recover(input,e);
    	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }
        finally
        {
        }
        // A return scope comes back even after failure. Under backtracking, callers must check
        // state.failed rather than the tree.
        return retval;
    }

    /// <summary>
    /// The Conditional attribute removes calls to these hooks at compile time unless ANTLR_TRACE is
    /// defined, so overrides only take effect in such builds.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_simpleInitialValue()
    {
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_simpleInitialValue()
    {
    }

    // $ANTLR start "simpleInitialValue"
    // ST/STgrammar.g:202:1: simpleInitialValue : ( enumeratedValueWithUnknownTypeAllowed | constant ) -> ^( SIMPLEINITVAL ( enumeratedValueWithUnknownTypeAllowed )? ( constant )? ) ;
    [GrammarRule("simpleInitialValue")]
    private AstParserRuleReturnScope<object, IToken> simpleInitialValue()
    {
        // These entry calls pair with the TraceOut and LeaveRule calls in the finally block. That
        // block runs on early failure returns and after a caught RecognitionException alike.
        EnterRule_simpleInitialValue();
        EnterRule("simpleInitialValue", 11);
        TraceIn("simpleInitialValue", 11);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);

		object root_0 = null;

		AstParserRuleReturnScope<object, IToken> constant212 = null;
		AstParserRuleReturnScope<object, IToken> enumeratedValueWithUnknownTypeAllowed213 = null;

    	// Subtrees matched in the alternatives are collected in these streams. The rewrite step
    	// then pulls them out in the order the output tree needs.
    	RewriteRuleSubtreeStream stream_enumeratedValueWithUnknownTypeAllowed = new RewriteRuleSubtreeStream(adaptor,"rule enumeratedValueWithUnknownTypeAllowed");
    	RewriteRuleSubtreeStream stream_constant = new RewriteRuleSubtreeStream(adaptor,"rule constant");
    	try 
    	{
    	    // ST/STgrammar.g:203:3: ( ( enumeratedValueWithUnknownTypeAllowed | constant ) -> ^( SIMPLEINITVAL ( enumeratedValueWithUnknownTypeAllowed )? ( constant )? ) )
    	    // ST/STgrammar.g:204:5: ( enumeratedValueWithUnknownTypeAllowed | constant )
    	    {
    	    	// ST/STgrammar.g:204:5: ( enumeratedValueWithUnknownTypeAllowed | constant )
    	    	int alt22 = 2;
    	    	try 
    	    	{
    	    	    // One token decides the alternative: IDENTIFIER leads to an enumerated value,
    	    	    // and the keyword, literal and sign tokens tested next lead to a constant.
    	    	    int LA22_0 = input.LA(1);

    	    	    if ( (LA22_0 == IDENTIFIER) )
    	    	    {
    	    	        alt22 = 1;
    	    	    }
    	    	    else if ( (LA22_0 == 72 || LA22_0 == 74 || LA22_0 == 80 || LA22_0 == 82 || LA22_0 == 108 || LA22_0 == 118 || (LA22_0 >= Keyword_LINT && LA22_0 <= Keyword_LREAL) || LA22_0 == 127 || LA22_0 == 142 || LA22_0 == 151 || LA22_0 == 161 || (LA22_0 >= Keyword_UDINT && LA22_0 <= Keyword_ULINT) || LA22_0 == 169 || LA22_0 == 183 || (LA22_0 >= Literal_BININTEGER && LA22_0 <= Literal_LTIME_OF_DAY) || (LA22_0 >= Literal_OCTINTEGER && LA22_0 <= Literal_TIME_OF_DAY) || LA22_0 == Special_MINUS || LA22_0 == Special_PLUS) )
    	    	    {
    	    	        // The constant branch tests ranges such as Keyword_LINT..Keyword_LREAL and
    	    	        // Literal_BININTEGER..Literal_LTIME_OF_DAY. Those tests rely on the token
    	    	        // type numbers in each range being contiguous. A leading Special_MINUS or
    	    	        // Special_PLUS also selects a constant.
    	    	        alt22 = 2;
    	    	    }
    	    	    else 
    	    	    {
    	    	        // This is the same failure handling as in initialValue: flag and return
    	    	        // while backtracking, throw otherwise.
    	    	        if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    	    	        NoViableAltException nvae_d22s0 =
    	    	            new NoViableAltException("", 29, 0, input);

    	    	        throw nvae_d22s0;
    	    	    }
    	    	}
    	    	finally
    	    	{
    	    	}
    	    	switch (alt22) 
    	    	{
    	    	    case 1 :
    	    	        // ST/STgrammar.g:204:7: enumeratedValueWithUnknownTypeAllowed
    	    	        {
    	    	        	PushFollow(STgrammarParser.Follow._enumeratedValueWithUnknownTypeAllowed_in_simpleInitialValue2579);
    	    	        	enumeratedValueWithUnknownTypeAllowed213 = enumeratedValueWithUnknownTypeAllowed();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	// Only one of the two streams ever receives an element, because
    	    	        	// exactly one alternative runs.
    	    	        	if ( state.backtracking == 0 ) stream_enumeratedValueWithUnknownTypeAllowed.Add(enumeratedValueWithUnknownTypeAllowed213.Tree);

    	    	        }
    	    	        break;
    	    	    case 2 :
    	    	        // ST/STgrammar.g:204:47: constant
    	    	        {
    	    	        	PushFollow(STgrammarParser.Follow._constant_in_simpleInitialValue2583);
    	    	        	constant212 = constant();
    	    	        	PopFollow();
    	    	        	if (state.failed) return retval;
    	    	        	if ( state.backtracking == 0 ) stream_constant.Add(constant212.Tree);

    	    	        }
    	    	        break;

    	    	}


    	    	// AST REWRITE
    	    	// elements:          enumeratedValueWithUnknownTypeAllowed, constant
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( state.backtracking == 0 ) {retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	// root_0 is reset to a fresh nil root for the rewritten tree. From here on, the
    	    	// trees matched above exist only inside the rewrite streams.
    	    	root_0 = (object)adaptor.Nil();
    	    	// 205:5: -> ^( SIMPLEINITVAL ( enumeratedValueWithUnknownTypeAllowed )? ( constant )? )
    	    	{
    	    	    // ST/STgrammar.g:206:7: ^( SIMPLEINITVAL ( enumeratedValueWithUnknownTypeAllowed )? ( constant )? )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // BecomeRoot makes a new SimpleInitialValueNode, typed SIMPLEINITVAL, the root
    	    	    // of this subtree, so whatever is added to root_1 becomes its children.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.SimpleInitialValueNode(SIMPLEINITVAL), root_1);

    	    	    // Each child is optional, so a HasNext check guards each NextTree call. For a
    	    	    // constant, for example, the enumerated-value stream is empty and is skipped,
    	    	    // and the node ends with one child: the constant tree.
    	    	    if ( stream_enumeratedValueWithUnknownTypeAllowed.HasNext )
    	    	    {
    	    	        adaptor.AddChild(root_1, stream_enumeratedValueWithUnknownTypeAllowed.NextTree());
    	    	    }
    	    	    // Reset rewinds the stream after use, so it could be read again without
    	    	    // running out.
    	    	    stream_enumeratedValueWithUnknownTypeAllowed.Reset();

    	    	    if ( stream_constant.HasNext )
    	    	    {
    	    	        adaptor.AddChild(root_1, stream_constant.NextTree());
    	    	    }
    	    	    stream_constant.Reset();

    	    	    // The finished SIMPLEINITVAL subtree is added under the nil root, which
    	    	    // RulePostProcessing later collapses to that subtree.
    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;}
    	    }

    	    retval.Stop = input.LT(-1);

    		if (state.backtracking == 0)
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}
        catch (RecognitionException e)
    	{
    	    ReportError(e);
    	    Recover(input,e);
    	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }
        finally
        {
            TraceOut("simpleInitialValue", 11);
            LeaveRule("simpleInitialValue", 11);
            LeaveRule_simpleInitialValue();
        }
        return retval;
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_structureInitialValue()
    {
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_structureInitialValue()
    {
    }

    // $ANTLR start "structureInitialValue"
    // ST/STgrammar.g:210:1: structureInitialValue : Special_L_PAREN i+= structureFieldInitialValue ( Special_COMMA i+= structureFieldInitialValue )* Special_R_PAREN -> ^( STRUCTUREINITVAL ( $i)+ ) ;
    [GrammarRule("structureInitialValue")]
    private AstParserRuleReturnScope<object, IToken> structureInitialValue()
    {
        // These are the same trace hooks as in the other rules; the matching leave calls sit in
        // the finally block.
        EnterRule_structureInitialValue();
        EnterRule("structureInitialValue", 12);
        TraceIn("structureInitialValue", 12);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);

		object root_0 = null;

		IToken Special_L_PAREN214 = null;
		IToken Special_COMMA216 = null;
		IToken Special_R_PAREN218 = null;
		// list_i collects the field trees labelled i, in source order. It is filled
		// unconditionally, even while backtracking, unlike the rewrite streams, which are only
		// filled when backtracking is zero.
		List<object> list_i = null;
		AstParserRuleReturnScope<object, IToken> structureFieldInitialValue215 = null;
		AstParserRuleReturnScope<object, IToken> structureFieldInitialValue217 = null;

    	RewriteRuleTokenStream stream_Special_COMMA = new RewriteRuleTokenStream(adaptor,"token Special_COMMA");
    	RewriteRuleTokenStream stream_Special_R_PAREN = new RewriteRuleTokenStream(adaptor,"token Special_R_PAREN");
    	RewriteRuleTokenStream stream_Special_L_PAREN = new RewriteRuleTokenStream(adaptor,"token Special_L_PAREN");
    	RewriteRuleSubtreeStream stream_structureFieldInitialValue = new RewriteRuleSubtreeStream(adaptor,"rule structureFieldInitialValue");
    	try 
    	{
    	    // ST/STgrammar.g:211:3: ( Special_L_PAREN i+= structureFieldInitialValue ( Special_COMMA i+= structureFieldInitialValue )* Special_R_PAREN -> ^( STRUCTUREINITVAL ( $i)+ ) )
    	    // ST/STgrammar.g:212:5: Special_L_PAREN i+= structureFieldInitialValue ( Special_COMMA i+= structureFieldInitialValue )* Special_R_PAREN
    	    {
    	    	// The opening token is required. If Match fails under backtracking it sets
    	    	// state.failed instead of throwing, hence the immediate check.
    	    	Special_L_PAREN214=(IToken)Match(input,Special_L_PAREN,STgrammarParser.Follow._Special_L_PAREN_in_structureInitialValue2612); if (state.failed) return retval; 
    	    	if ( state.backtracking == 0 ) stream_Special_L_PAREN.Add(Special_L_PAREN214);

    	    	PushFollow(STgrammarParser.Follow._structureFieldInitialValue_in_structureInitialValue2616);
    	    	structureFieldInitialValue215 = structureFieldInitialValue();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) stream_structureFieldInitialValue.Add(structureFieldInitialValue215.Tree);
    	    	// The first field is mandatory and is added here, so by the time the rewrite runs,
    	    	// list_i holds at least one entry.
    	    	if (list_i == null) list_i = new List<object>();
    	    	list_i.Add(structureFieldInitialValue215.Tree);

    	    	// ST/STgrammar.g:214:5: ( Special_COMMA i+= structureFieldInitialValue )*
    	    	while (true)
    	    	{
    	    	    // Each pass looks at one token. A Special_COMMA means another field follows;
    	    	    // anything else ends the loop, and the closing token is then required. For
    	    	    // three fields, the body runs twice and the third check exits.
    	    	    int alt23 = 2;
    	    	    try 
    	    	    {
    	    	        int LA23_0 = input.LA(1);

    	    	        if ( (LA23_0 == Special_COMMA) )
    	    	        {
    	    	            alt23 = 1;
    	    	        }


    	    	    }
    	    	    finally
    	    	    {
    	    	    }

    	    	    if (alt23 != 1)
    	    	        break;

    	    	    // ST/STgrammar.g:215:7: Special_COMMA i+= structureFieldInitialValue
    	    	    {
    	    	    	Special_COMMA216=(IToken)Match(input,Special_COMMA,STgrammarParser.Follow._Special_COMMA_in_structureInitialValue2620); if (state.failed) return retval; 
    	    	    	if ( state.backtracking == 0 ) stream_Special_COMMA.Add(Special_COMMA216);

    	    	    	PushFollow(STgrammarParser.Follow._structureFieldInitialValue_in_structureInitialValue2624);
    	    	    	structureFieldInitialValue217 = structureFieldInitialValue();
    	    	    	PopFollow();
    	    	    	if (state.failed) return retval;
    	    	    	if ( state.backtracking == 0 ) stream_structureFieldInitialValue.Add(structureFieldInitialValue217.Tree);
    	    	    	if (list_i == null) list_i = new List<object>();
    	    	    	list_i.Add(structureFieldInitialValue217.Tree);

    	    	    }
    	    	}

    	    	// A field followed by neither a comma nor the closing token makes this Match fail,
    	    	// which ends up in the catch block or sets state.failed.
    	    	Special_R_PAREN218=(IToken)Match(input,Special_R_PAREN,STgrammarParser.Follow._Special_R_PAREN_in_structureInitialValue2628); if (state.failed) return retval; 
    	    	if ( state.backtracking == 0 ) stream_Special_R_PAREN.Add(Special_R_PAREN218);



    	    	// AST REWRITE
    	    	// elements:          i
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  i
    	    	// wildcard labels: 
    	    	if ( state.backtracking == 0 ) {retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);
    	    	// stream_i is built from list_i, so the rewrite emits exactly the labelled field
    	    	// trees in the order they were parsed.
    	    	RewriteRuleSubtreeStream stream_i = new RewriteRuleSubtreeStream(adaptor, "token i", list_i);

    	    	root_0 = (object)adaptor.Nil();
    	    	// 216:5: -> ^( STRUCTUREINITVAL ( $i)+ )
    	    	{
    	    	    // ST/STgrammar.g:217:7: ^( STRUCTUREINITVAL ( $i)+ )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // A new StructureInitialValueNode typed STRUCTUREINITVAL becomes the root; the
    	    	    // parentheses and commas are not carried into the tree.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.StructureInitialValueNode(STRUCTUREINITVAL), root_1);

    	    	    // The rewrite requires one or more fields, so an empty stream raises
    	    	    // RewriteEarlyExitException instead of producing a childless node.
    	    	    if ( !(stream_i.HasNext) ) {
    	    	        throw new RewriteEarlyExitException();
    	    	    }
    	    	    // Every field tree becomes a direct child in order. For three fields, the
    	    	    // STRUCTUREINITVAL node gets three STRUCTUREFIELDINITVAL children.
    	    	    while ( stream_i.HasNext )
    	    	    {
    	    	        adaptor.AddChild(root_1, stream_i.NextTree());

    	    	    }
    	    	    // Reset leaves the label stream rewound after the loop has drained it.
    	    	    stream_i.Reset();

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;}
    	    }

    	    // Stop is the closing token just matched, so the token boundaries cover the whole list
    	    // including both delimiters.
    	    retval.Stop = input.LT(-1);

    		if (state.backtracking == 0)
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}
        catch (RecognitionException e)
    	{
    	    ReportError(e);
    	    Recover(input,e);
    	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }
        finally
        {
            TraceOut("structureInitialValue", 12);
            LeaveRule("structureInitialValue", 12);
            LeaveRule_structureInitialValue();
        }
        return retval;
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_structureFieldInitialValue()
    {
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_structureFieldInitialValue()
    {
    }

    // $ANTLR start "structureFieldInitialValue"
    // ST/STgrammar.g:221:1: structureFieldInitialValue : simpleIdentifier Special_ASSIGN initialValue -> ^( STRUCTUREFIELDINITVAL initialValue ) ;
    [GrammarRule("structureFieldInitialValue")]
    private AstParserRuleReturnScope<object, IToken> structureFieldInitialValue()
    {
        EnterRule_structureFieldInitialValue();
        EnterRule("structureFieldInitialValue", 13);
        TraceIn("structureFieldInitialValue", 13);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);

		object root_0 = null;

		IToken Special_ASSIGN220 = null;
		STgrammarParser.simpleIdentifier_return simpleIdentifier219 = null;
		AstParserRuleReturnScope<object, IToken> initialValue221 = null;

    	RewriteRuleTokenStream stream_Special_ASSIGN = new RewriteRuleTokenStream(adaptor,"token Special_ASSIGN");
    	RewriteRuleSubtreeStream stream_simpleIdentifier = new RewriteRuleSubtreeStream(adaptor,"rule simpleIdentifier");
    	RewriteRuleSubtreeStream stream_initialValue = new RewriteRuleSubtreeStream(adaptor,"rule initialValue");
    	try 
    	{
    	    // ST/STgrammar.g:222:3: ( simpleIdentifier Special_ASSIGN initialValue -> ^( STRUCTUREFIELDINITVAL initialValue ) )
    	    // ST/STgrammar.g:223:5: simpleIdentifier Special_ASSIGN initialValue
    	    {
    	    	// The field name is parsed first. Only its data value is used later, when the node
    	    	// is constructed; its subtree is not placed in the output.
    	    	PushFollow(STgrammarParser.Follow._simpleIdentifier_in_structureFieldInitialValue2657);
    	    	simpleIdentifier219 = simpleIdentifier();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) stream_simpleIdentifier.Add(simpleIdentifier219.Tree);
    	    	// The assignment token is required between the name and the value, but it does not
    	    	// appear in the output tree.
    	    	Special_ASSIGN220=(IToken)Match(input,Special_ASSIGN,STgrammarParser.Follow._Special_ASSIGN_in_structureFieldInitialValue2659); if (state.failed) return retval; 
    	    	if ( state.backtracking == 0 ) stream_Special_ASSIGN.Add(Special_ASSIGN220);

    	    	PushFollow(STgrammarParser.Follow._initialValue_in_structureFieldInitialValue2661);
    	    	// Calling initialValue here lets a field hold a simple, structure or array value.
    	    	// A structure field whose value is another structure recurses through these rules
    	    	// once more for each level.
    	    	initialValue221 = initialValue();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) stream_initialValue.Add(initialValue221.Tree);


    	    	// AST REWRITE
    	    	// elements:          initialValue
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  
    	    	// wildcard labels: 
    	    	if ( state.backtracking == 0 ) {retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);

    	    	root_0 = (object)adaptor.Nil();
    	    	// 224:5: -> ^( STRUCTUREFIELDINITVAL initialValue )
    	    	{
    	    	    // ST/STgrammar.g:225:7: ^( STRUCTUREFIELDINITVAL initialValue )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // The field name travels in the node's constructor, as
    	    	    // simpleIdentifier219.data, or null if there was no identifier result. It is
    	    	    // not a child node.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.StructureFieldInitialValueNode(STRUCTUREFIELDINITVAL, (simpleIdentifier219 != null ? simpleIdentifier219.data : null)), root_1);

    	    	    // No HasNext check is needed: this point is reached only after initialValue
    	    	    // returned without failure and its tree was added to the stream. The value
    	    	    // tree is the node's single child.
    	    	    adaptor.AddChild(root_1, stream_initialValue.NextTree());

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;}
    	    }

    	    retval.Stop = input.LT(-1);

    		if (state.backtracking == 0)
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			// SetTokenBoundaries covers the name, the assignment token and the value, even
    			// though only the value remains as a child.
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}
        catch (RecognitionException e)
    	{
    	    ReportError(e);
    	    Recover(input,e);
    	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }
        finally
        {
            TraceOut("structureFieldInitialValue", 13);
            LeaveRule("structureFieldInitialValue", 13);
            LeaveRule_structureFieldInitialValue();
        }
        return retval;
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_arrayInitalValue()
    {
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_arrayInitalValue()
    {
    }

    // $ANTLR start "arrayInitalValue"
    // ST/STgrammar.g:229:1: arrayInitalValue : Special_L_BRACKET i+= arrayFieldInitialValue ( Special_COMMA i+= arrayFieldInitialValue )* Special_R_BRACKET -> ^( ARRAYINITVALUE ( $i)+ ) ;
    [GrammarRule("arrayInitalValue")]
    private AstParserRuleReturnScope<object, IToken> arrayInitalValue()
    {
        // This rule mirrors structureInitialValue, with square-bracket delimiters and array
        // element trees in place of named fields.
        EnterRule_arrayInitalValue();
        EnterRule("arrayInitalValue", 14);
        TraceIn("arrayInitalValue", 14);
    	AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
		retval.Start = input.LT(1);

		object root_0 = null;

		IToken Special_L_BRACKET222 = null;
		IToken Special_COMMA224 = null;
		IToken Special_R_BRACKET226 = null;
		// As in the structure rule, list_i gathers every element tree in source order and is
		// filled even while backtracking.
		List<object> list_i = null;
		AstParserRuleReturnScope<object, IToken> arrayFieldInitialValue223 = null;
		AstParserRuleReturnScope<object, IToken> arrayFieldInitialValue225 = null;

    	RewriteRuleTokenStream stream_Special_COMMA = new RewriteRuleTokenStream(adaptor,"token Special_COMMA");
    	RewriteRuleTokenStream stream_Special_R_BRACKET = new RewriteRuleTokenStream(adaptor,"token Special_R_BRACKET");
    	RewriteRuleTokenStream stream_Special_L_BRACKET = new RewriteRuleTokenStream(adaptor,"token Special_L_BRACKET");
    	RewriteRuleSubtreeStream stream_arrayFieldInitialValue = new RewriteRuleSubtreeStream(adaptor,"rule arrayFieldInitialValue");
    	try 
    	{
    	    // ST/STgrammar.g:230:3: ( Special_L_BRACKET i+= arrayFieldInitialValue ( Special_COMMA i+= arrayFieldInitialValue )* Special_R_BRACKET -> ^( ARRAYINITVALUE ( $i)+ ) )
    	    // ST/STgrammar.g:231:5: Special_L_BRACKET i+= arrayFieldInitialValue ( Special_COMMA i+= arrayFieldInitialValue )* Special_R_BRACKET
    	    {
    	    	// The opening bracket must match; a failure under backtracking returns with
    	    	// state.failed set.
    	    	Special_L_BRACKET222=(IToken)Match(input,Special_L_BRACKET,STgrammarParser.Follow._Special_L_BRACKET_in_arrayInitalValue2686); if (state.failed) return retval; 
    	    	if ( state.backtracking == 0 ) stream_Special_L_BRACKET.Add(Special_L_BRACKET222);

    	    	PushFollow(STgrammarParser.Follow._arrayFieldInitialValue_in_arrayInitalValue2690);
    	    	arrayFieldInitialValue223 = arrayFieldInitialValue();
    	    	PopFollow();
    	    	if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) stream_arrayFieldInitialValue.Add(arrayFieldInitialValue223.Tree);
    	    	if (list_i == null) list_i = new List<object>();
    	    	// The first element is mandatory, so list_i is never empty when the rewrite reads
    	    	// it.
    	    	list_i.Add(arrayFieldInitialValue223.Tree);

    	    	// ST/STgrammar.g:233:5: ( Special_COMMA i+= arrayFieldInitialValue )*
    	    	while (true)
    	    	{
    	    	    // A Special_COMMA continues the element list, and any other token stops the
    	    	    // loop. Input with four elements passes through the body three times.
    	    	    int alt24 = 2;
    	    	    try 
    	    	    {
    	    	        int LA24_0 = input.LA(1);

    	    	        if ( (LA24_0 == Special_COMMA) )
    	    	        {
    	    	            alt24 = 1;
    	    	        }


    	    	    }
    	    	    finally
    	    	    {
    	    	    }

    	    	    if (alt24 != 1)
    	    	        break;

    	    	    // ST/STgrammar.g:234:7: Special_COMMA i+= arrayFieldInitialValue
    	    	    {
    	    	    	Special_COMMA224=(IToken)Match(input,Special_COMMA,STgrammarParser.Follow._Special_COMMA_in_arrayInitalValue2694); if (state.failed) return retval; 
    	    	    	if ( state.backtracking == 0 ) stream_Special_COMMA.Add(Special_COMMA224);

    	    	    	PushFollow(STgrammarParser.Follow._arrayFieldInitialValue_in_arrayInitalValue2698);
    	    	    	arrayFieldInitialValue225 = arrayFieldInitialValue();
    	    	    	PopFollow();
    	    	    	if (state.failed) return retval;
    	    	    	if ( state.backtracking == 0 ) stream_arrayFieldInitialValue.Add(arrayFieldInitialValue225.Tree);
    	    	    	if (list_i == null) list_i = new List<object>();
    	    	    	list_i.Add(arrayFieldInitialValue225.Tree);

    	    	    }
    	    	}

    	    	// The closing bracket is required after the last element. A trailing comma leads
    	    	// into another arrayFieldInitialValue call rather than this Match.
    	    	Special_R_BRACKET226=(IToken)Match(input,Special_R_BRACKET,STgrammarParser.Follow._Special_R_BRACKET_in_arrayInitalValue2703); if (state.failed) return retval; 
    	    	if ( state.backtracking == 0 ) stream_Special_R_BRACKET.Add(Special_R_BRACKET226);



    	    	// AST REWRITE
    	    	// elements:          i
    	    	// token labels:      
    	    	// rule labels:       retval
    	    	// token list labels: 
    	    	// rule list labels:  i
    	    	// wildcard labels: 
    	    	if ( state.backtracking == 0 ) {retval.Tree = root_0;
    	    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? retval.Tree : null);
    	    	// The rewrite takes its children from list_i in parse order, not from
    	    	// stream_arrayFieldInitialValue.
    	    	RewriteRuleSubtreeStream stream_i = new RewriteRuleSubtreeStream(adaptor, "token i", list_i);

    	    	root_0 = (object)adaptor.Nil();
    	    	// 235:5: -> ^( ARRAYINITVALUE ( $i)+ )
    	    	{
    	    	    // ST/STgrammar.g:236:7: ^( ARRAYINITVALUE ( $i)+ )
    	    	    {
    	    	    object root_1 = (object)adaptor.Nil();
    	    	    // The array node becomes the root of the rewritten subtree, and the brackets
    	    	    // and commas are dropped from it.
    	    	    root_1 = (object)adaptor.BecomeRoot((object)new RALROVO.SharkPLC.Compiler.Ast.ArrayInitalValueNode(8), root_1);

    	    	    // The rewrite requires at least one element; an empty stream would raise
    	    	    // RewriteEarlyExitException.
    	    	    if ( !(stream_i.HasNext) ) {
    	    	        throw new RewriteEarlyExitException();
    	    	    }
    	    	    while ( stream_i.HasNext )
    	    	    {
    	    	        // Each element tree is added as a direct child in source order. Elements
    	    	        // 1, 2 and 3, for example, become three children under the array node.
    	    	        adaptor.AddChild(root_1, stream_i.NextTree());

    	    	    }
    	    	    stream_i.Reset();

    	    	    adaptor.AddChild(root_0, root_1);
    	    	    }

    	    	}

    	    	retval.Tree = root_0;}
    	    }

    	    retval.Stop = input.LT(-1);

    		if (state.backtracking == 0)
    		{	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    			// The boundaries run from the opening bracket to the closing one, as recorded by
    			// Start and Stop.
    			adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}
        catch (RecognitionException e)
    	{
    	    ReportError(e);
    	    Recover(input,e);
    	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);
        }
        finally
        {
            TraceOut("arrayInitalValue", 14);
            LeaveRule("arrayInitalValue", 14);
            LeaveRule_arrayInitalValue();
        }
        return retval;
    }

    /// <summary>
    /// These are compile-time optional trace hooks for arrayFieldInitialValue, which
    /// arrayInitalValue calls once per element; calls to them vanish unless ANTLR_TRACE is defined.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_arrayFieldInitialValue()
    {
    }

    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_arrayFieldInitialValue()
    {
    }
    #endregion Rules
}
}
