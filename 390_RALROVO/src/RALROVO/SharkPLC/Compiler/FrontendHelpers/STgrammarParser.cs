/*
 * Recognizes the type-name and numeric-literal rules of a Structured Text grammar using the ANTLR
 * 3 runtime. The choice rules peek at the next token type, pick one alternative, then match tokens
 * or call lower rules, build a syntax tree through the shared adaptor and fill a typed return
 * object. Type names flow upward as string arrays: realTypeName feeds numericTypeName, which with
 * three sibling rules feeds elementaryTypeName, and nongenericTypeName chooses that against a
 * qualified identifier. The literal rules pass token text to NumericConversion and store the
 * number. While state.backtracking is above zero, rules only recognize input and skip tree and
 * value actions.
 */
using System;
using System.Diagnostics;
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.FrontendHelpers;

namespace  RALROVO.SharkPLC.Compiler 
{
public partial class STgrammarParser : Parser
{
    // $ANTLR start "realTypeName"
    // STgrammar.g:2090:1: realTypeName returns [string[] typename] : ( Keyword_REAL | Keyword_LREAL );
    [GrammarRule("realTypeName")]
    private STgrammarParser.realTypeName_return realTypeName()
    {
        // The return object carries the Start and Stop tokens, the built Tree and the typename. It
        // is returned even after a failed speculative match, so callers check state.failed before
        // trusting its fields.
        STgrammarParser.realTypeName_return retval = new STgrammarParser.realTypeName_return();
        // LT(1) is the first token the rule will consume. It is recorded before any match so that
        // both the tree's token span and any error node begin here.
        retval.Start = input.LT(1);

        // root_0 collects this rule's nodes. Nil() starts a flat list root, which
        // RulePostProcessing below reduces to the final tree.
        object root_0 = null;

        // Holds whichever keyword token is matched; only one of the two is ever set in a single
        // call.
        IToken Keyword_REAL173 = null;
        IToken Keyword_LREAL174 = null;

        object Keyword_REAL173_tree = null;
        object Keyword_LREAL174_tree = null;

        // Receives the lowercase spelling chosen below. It is only read under the same
        // backtracking == 0 condition that sets it, so the empty starting value never reaches
        // typename.
        string types = "";
        try 
    	{
    	    // STgrammar.g:2091:5: ( Keyword_REAL | Keyword_LREAL )
    	    int alt22 = 2;
    	    // LA(1) gives only the type code of the next token without consuming it. One token of
    	    // lookahead is enough because the two keywords are distinct token types.
    	    int LA22_0 = input.LA(1);
    	    if ( (LA22_0 == Keyword_REAL) )
    	    {
    	        alt22 = 1;
    	    }
    	    else if ( (LA22_0 == Keyword_LREAL) )
    	    {
    	        alt22 = 2;
    	    }
    	    else
    	    {
    	        // During speculative parsing the rule must not throw. Setting state.failed and
    	        // returning lets the enclosing predicate abandon this path cheaply; in a real
    	        // parse the exception is caught below and turned into error recovery.
    	        if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    	        NoViableAltException nvae_d22s0 =
    	            new NoViableAltException("", 10, 0, input);

    	        throw nvae_d22s0;
    	    }
    	    switch (alt22) 
    	    {
    	        case 1 :
    	            // STgrammar.g:2092:7: Keyword_REAL
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	// Match consumes the token when its type fits. Otherwise it flags
    	            	// state.failed while speculating, or throws, using the follow set to guide
    	            	// recovery.
    	            	Keyword_REAL173 = (IToken)Match(input,Keyword_REAL,Follow._Keyword_REAL_in_realTypeName1578); if (state.failed) return retval;
    	            	// Tree nodes are created only in real parses, so speculative passes leave
    	            	// nothing behind in the adaptor.
    	            	if ( state.backtracking == 0 ) 
    	            	{Keyword_REAL173_tree = (object)adaptor.Create(Keyword_REAL173);
    	            		adaptor.AddChild(root_0, Keyword_REAL173_tree);
    	            	}
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  // For example, input REAL sets types to "real", and after the switch
    	            	  // typename becomes the one-element array {"real"}.
    	            	  types="real"; 
    	            	}

    	            }
    	            break;
    	        case 2 :
    	            // STgrammar.g:2095:7: Keyword_LREAL
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	// Same pattern as the REAL branch, with its own follow set for recovery.
    	            	Keyword_LREAL174 = (IToken)Match(input,Keyword_LREAL,Follow._Keyword_LREAL_in_realTypeName1583); if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) 
    	            	{Keyword_LREAL174_tree = (object)adaptor.Create(Keyword_LREAL174);
    	            		adaptor.AddChild(root_0, Keyword_LREAL174_tree);
    	            	}
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  // Input LREAL yields typename {"lreal"}.
    	            	  types="lreal"; 
    	            	}

    	            }
    	            break;

    	    }
    	    if ( (state.backtracking==0) )
    	    {
    	       // The single name is wrapped in an array so it has the same string[] shape as the
    	       // other type-name rules it is combined with upstream.
    	       retval.typename=new string[]{types}; 
    	    }
    	    // LT(-1) is the last token consumed. It closes the span that SetTokenBoundaries
    	    // attaches to the tree.
    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
    	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}
    	catch (RecognitionException re) 
    	{
    		// ReportError records the problem and Recover skips tokens until it reaches one that
    		// may legally follow. Parsing then continues after a bad type name instead of
    		// stopping.
    		ReportError(re);
    		Recover(input,re);
        	// The error node replaces the tree and spans from the rule's first token to the last
        	// token consumed during recovery. typename stays unset in this case.
        	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
    	}
    	finally 
    	{
        }
        return retval;
    }

    // $ANTLR start "numericTypeName"
    // STgrammar.g:2101:1: numericTypeName returns [string[] typename] : (a= integerTypeName | b= realTypeName );
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_numericTypeName() {}
    /// <summary>
    /// Both trace hooks carry ConditionalAttribute, so every call to them, including the one in
    /// finally, is dropped from the build unless the ANTLR_TRACE symbol is defined. Subclasses can
    /// override them to log rule entry and exit.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_numericTypeName() {}

    [GrammarRule("numericTypeName")]
    private STgrammarParser.numericTypeName_return numericTypeName()
    {
    	// The enter hook pairs with the leave hook in finally, so exit is traced on normal return,
    	// early return and caught errors alike.
    	EnterRule_numericTypeName();
        STgrammarParser.numericTypeName_return retval = new STgrammarParser.numericTypeName_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        STgrammarParser.integerTypeName_return integerType = default(STgrammarParser.integerTypeName_return);

        STgrammarParser.realTypeName_return realType = default(STgrammarParser.realTypeName_return);



        try 
    	{
    	    // STgrammar.g:2102:5: (a= integerTypeName | b= realTypeName )
    	    int alt23 = 2;
    	    // The tokens listed only by number (118, 123, 165) go to the integer alternative
    	    // together with the named integer keywords. This set must match what integerTypeName
    	    // accepts, or valid input is rejected here with NoViableAlt.
    	    switch ( input.LA(1) ) 
    	    {
    	    	case Keyword_DINT:
    	    	case 118:
    	    	case 123:
    	    	case Keyword_SINT:
    	    	case Keyword_UDINT:
    	    	case 165:
    	    	case Keyword_ULINT:
    	    	case Keyword_USINT:
    	    		{
    	    	    alt23 = 1;
    	    	    }
    	    	    break;
    	    	// Exactly the two keywords realTypeName distinguishes, so its own lookahead cannot
    	    	// fail after this choice.
    	    	case Keyword_LREAL:
    	    	case Keyword_REAL:
    	    		{
    	    	    alt23 = 2;
    	    	    }
    	    	    break;
    	    		default:
    	    		    // Same contract as in realTypeName: flag and return while speculating,
    	    		    // throw otherwise.
    	    		    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    	    		    NoViableAltException nvae_d23s0 =
    	    		        new NoViableAltException("", 11, 0, input);

    	    		    throw nvae_d23s0;
    	    	}

    	    switch (alt23) 
    	    {
    	        case 1 :
    	            // STgrammar.g:2103:7: a= integerTypeName
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	// PushFollow records the tokens that may follow this call, so recovery
    	            	// inside integerTypeName can resynchronize on them. PopFollow must run
    	            	// after the call returns to keep the follow stack balanced.
    	            	PushFollow(Follow._integerTypeName_in_numericTypeName1609);
    	            	integerType = integerTypeName();
    	            	PopFollow();
    	            	// A speculative failure inside the subrule propagates out at once, leaving
    	            	// retval with only Start set.
    	            	if (state.failed) return retval;
    	            	// The subrule's finished tree becomes a child of this rule's list root.
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, integerType.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  // The child's array is forwarded unchanged.
    	            	  retval.typename = (integerType != null ? integerType.typename : null); 
    	            	}

    	            }
    	            break;
    	        case 2 :
    	            // STgrammar.g:2106:7: b= realTypeName
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	// The follow stack is handled the same way as in the integer branch.
    	            	PushFollow(Follow._realTypeName_in_numericTypeName1618);
    	            	realType = realTypeName();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, realType.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  // For input REAL, {"real"} arrives here unchanged from realTypeName.
    	            	  retval.typename = (realType != null ? realType.typename : null); 
    	            	}

    	            }
    	            break;

    	    }
    	    // Stop is set only when no exception escaped the match; the catch branch does its own
    	    // span through ErrorNode.
    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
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
        	// Runs after the return value is fixed, on every exit path including early returns for
        	// failed speculation.
        	LeaveRule_numericTypeName();
        }
        return retval;
    }

    // $ANTLR start "elementaryTypeName"
    // STgrammar.g:2111:1: elementaryTypeName returns [string[] typename] : (a= numericTypeName | b= bitStringTypeName | c= stringTypeName | d= datetimeTypeName );
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_elementaryTypeName() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_elementaryTypeName() {}

    [GrammarRule("elementaryTypeName")]
    private STgrammarParser.elementaryTypeName_return elementaryTypeName()
    {
    	EnterRule_elementaryTypeName();
        STgrammarParser.elementaryTypeName_return retval = new STgrammarParser.elementaryTypeName_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        STgrammarParser.numericTypeName_return numericType = default(STgrammarParser.numericTypeName_return);

        STgrammarParser.bitStringTypeName_return bitStringType = default(STgrammarParser.bitStringTypeName_return);

        STgrammarParser.stringTypeName_return stringType = default(STgrammarParser.stringTypeName_return);

        STgrammarParser.datetimeTypeName_return datetimeType = default(STgrammarParser.datetimeTypeName_return);



        try 
    	{
    	    // STgrammar.g:2112:5: (a= numericTypeName | b= bitStringTypeName | c= stringTypeName | d= datetimeTypeName )
    	    int alt24 = 4;
    	    // Each first token maps to exactly one category. The numeric group is the union of the
    	    // two groups numericTypeName switches on, so the two switches must be changed
    	    // together.
    	    switch ( input.LA(1) ) 
    	    {
    	    	case Keyword_DINT:
    	    	case 118:
    	    	case 123:
    	    	case Keyword_LREAL:
    	    	case Keyword_REAL:
    	    	case Keyword_SINT:
    	    	case Keyword_UDINT:
    	    	case 165:
    	    	case Keyword_ULINT:
    	    	case Keyword_USINT:
    	    		{
    	    	    alt24 = 1;
    	    	    }
    	    	    break;
    	    	// The bit-string category takes three numbered token codes plus WORD and LWORD;
    	    	// these must equal what bitStringTypeName accepts.
    	    	case 72:
    	    	case 74:
    	    	case 82:
    	    	case Keyword_LWORD:
    	    	case Keyword_WORD:
    	    		{
    	    	    alt24 = 2;
    	    	    }
    	    	    break;
    	    	// STRING and WSTRING select the string-type rule.
    	    	case Keyword_STRING:
    	    	case Keyword_WSTRING:
    	    		{
    	    	    alt24 = 3;
    	    	    }
    	    	    break;
    	    	// Date and time keywords, plus several numbered codes, select datetimeTypeName.
    	    	case Keyword_DATE:
    	    	case 79:
    	    	case Keyword_LDATE:
    	    	case 122:
    	    	case 125:
    	    	case 126:
    	    	case Keyword_TIME:
    	    	case Keyword_TIME_OF_DAY:
    	    		{
    	    	    alt24 = 4;
    	    	    }
    	    	    break;
    	    		default:
    	    		    // Any other token, such as an identifier, cannot start an elementary type.
    	    		    // A caller like nongenericTypeName must therefore decide first.
    	    		    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    	    		    NoViableAltException nvae_d24s0 =
    	    		        new NoViableAltException("", 12, 0, input);

    	    		    throw nvae_d24s0;
    	    	}

    	    switch (alt24) 
    	    {
    	        case 1 :
    	            // STgrammar.g:2114:7: a= numericTypeName
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	// Every branch follows the same pattern: push the follow set, call the
    	            	// subrule, pop, stop on speculative failure, then attach the child tree.
    	            	PushFollow(Follow._numericTypeName_in_elementaryTypeName1636);
    	            	numericType = numericTypeName();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, numericType.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  // The nested array from numericTypeName passes through, so REAL still
    	            	  // yields {"real"} at this level.
    	            	  retval.typename = (numericType != null ? numericType.typename : null); 
    	            	}

    	            }
    	            break;
    	        case 2 :
    	            // STgrammar.g:2117:7: b= bitStringTypeName
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	PushFollow(Follow._bitStringTypeName_in_elementaryTypeName1645);
    	            	bitStringType = bitStringTypeName();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, bitStringType.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  // Bit-string, string and date/time names are forwarded in the same way
    	            	  // as the numeric one.
    	            	  retval.typename = (bitStringType != null ? bitStringType.typename : null); 
    	            	}

    	            }
    	            break;
    	        case 3 :
    	            // STgrammar.g:2119:7: c= stringTypeName
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	PushFollow(Follow._stringTypeName_in_elementaryTypeName1654);
    	            	stringType = stringTypeName();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, stringType.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  retval.typename = (stringType != null ? stringType.typename : null); 
    	            	}

    	            }
    	            break;
    	        case 4 :
    	            // STgrammar.g:2121:7: d= datetimeTypeName
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	PushFollow(Follow._datetimeTypeName_in_elementaryTypeName1663);
    	            	datetimeType = datetimeTypeName();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, datetimeType.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  retval.typename = (datetimeType != null ? datetimeType.typename : null); 
    	            	}

    	            }
    	            break;

    	    }
    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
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
        	// Leave hook for elementaryTypeName, matched with the enter call at the top.
        	LeaveRule_elementaryTypeName();
        }
        return retval;
    }

    // $ANTLR start "nongenericTypeName"
    // STgrammar.g:2124:1: nongenericTypeName returns [string typename] : (a= elementaryTypeName | b= qualifiedIdentifier );
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_nongenericTypeName() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_nongenericTypeName() {}

    [GrammarRule("nongenericTypeName")]
    private STgrammarParser.nongenericTypeName_return nongenericTypeName()
    {
    	EnterRule_nongenericTypeName();
        STgrammarParser.nongenericTypeName_return retval = new STgrammarParser.nongenericTypeName_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        STgrammarParser.elementaryTypeName_return elementaryType = default(STgrammarParser.elementaryTypeName_return);

        STgrammarParser.qualifiedIdentifier_return qualifiedName = default(STgrammarParser.qualifiedIdentifier_return);



        try 
    	{
    	    // STgrammar.g:2125:5: (a= elementaryTypeName | b= qualifiedIdentifier )
    	    int alt25 = 2;
    	    // The first case is the union of all four elementaryTypeName groups; only IDENTIFIER
    	    // leads to a user-defined name. Adding a new elementary keyword means extending this
    	    // list as well as the one in elementaryTypeName.
    	    switch ( input.LA(1) ) 
    	    {
    	    	case 72:
    	    	case 74:
    	    	case Keyword_DATE:
    	    	case 79:
    	    	case Keyword_DINT:
    	    	case 82:
    	    	case 118:
    	    	case Keyword_LDATE:
    	    	case 122:
    	    	case 123:
    	    	case Keyword_LREAL:
    	    	case 125:
    	    	case 126:
    	    	case Keyword_LWORD:
    	    	case Keyword_REAL:
    	    	case Keyword_SINT:
    	    	case Keyword_STRING:
    	    	case Keyword_TIME:
    	    	case Keyword_TIME_OF_DAY:
    	    	case Keyword_UDINT:
    	    	case 165:
    	    	case Keyword_ULINT:
    	    	case Keyword_USINT:
    	    	case Keyword_WORD:
    	    	case Keyword_WSTRING:
    	    		{
    	    	    alt25 = 1;
    	    	    }
    	    	    break;
    	    	case IDENTIFIER:
    	    		{
    	    	    alt25 = 2;
    	    	    }
    	    	    break;
    	    		default:
    	    		    // A token that is neither a built-in type keyword nor an identifier ends
    	    		    // the decision here.
    	    		    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
    	    		    NoViableAltException nvae_d25s0 =
    	    		        new NoViableAltException("", 13, 0, input);

    	    		    throw nvae_d25s0;
    	    	}

    	    switch (alt25) 
    	    {
    	        case 1 :
    	            // STgrammar.g:2127:7: a= elementaryTypeName
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	// Built-in names are resolved by the elementary rule chain described
    	            	// above.
    	            	PushFollow(Follow._elementaryTypeName_in_nongenericTypeName1681);
    	            	elementaryType = elementaryTypeName();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, elementaryType.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  retval.typename = (elementaryType != null ? elementaryType.typename : null); 
    	            	}

    	            }
    	            break;
    	        case 2 :
    	            // STgrammar.g:2130:7: b= qualifiedIdentifier
    	            {
    	            	root_0 = (object)adaptor.Nil();

    	            	PushFollow(Follow._qualifiedIdentifier_in_nongenericTypeName1689);
    	            	// User-defined type names are parsed as possibly qualified identifiers.
    	            	qualifiedName = qualifiedIdentifier();
    	            	PopFollow();
    	            	if (state.failed) return retval;
    	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, qualifiedName.Tree);
    	            	if ( (state.backtracking == 0) )
    	            	{
    	            	  // For user-defined types the result comes from the identifier's
    	            	  // fullname, not from a type-name array.
    	            	  retval.typename = (qualifiedName != null ? qualifiedName.fullname : null); 
    	            	}

    	            }
    	            break;

    	    }
    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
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
        	// Leave hook for nongenericTypeName, run on all exit paths.
        	LeaveRule_nongenericTypeName();
        }
        return retval;
    }

    // $ANTLR start "real"
    // STgrammar.g:2769:1: real returns [double? data ] : (a= '+' |b= '-' )? Literal_REAL ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_real() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_real() {}

    [GrammarRule("real")]
    private STgrammarParser.real_return real()
    {
    	EnterRule_real();
        STgrammarParser.real_return retval = new STgrammarParser.real_return();
        // Start is recorded before the optional sign, so the error-node and tree span include a
        // leading + or -.
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken plusSign = null;
        IToken minusSign = null;
        IToken Literal_REAL214 = null;

        object plusSign_tree=null;
        object minusSign_tree=null;
        object Literal_REAL214_tree=null;

        try 
    	{
    	    // STgrammar.g:2770:5: ( (a= '+' |b= '-' )? Literal_REAL )
    	    // STgrammar.g:2771:7: (a= '+' |b= '-' )? Literal_REAL
    	    {
    	    	root_0 = (object)adaptor.Nil();

    	    	// data begins as a sign multiplier of 1, so unsigned and plus-signed literals keep
    	    	// their parsed value unchanged.
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    	  retval.data=1; 
    	    	}
    	    	// STgrammar.g:2772:7: (a= '+' |b= '-' )?
    	    	int alt26 = 3;
    	    	// There is no default case. When neither sign token comes next, alt26 stays 3,
    	    	// neither branch runs, and the sign is simply absent.
    	    	switch ( input.LA(1) ) 
    	    	{
    	    	    case Special_PLUS:
    	    	    	{
    	    	        alt26 = 1;
    	    	        }
    	    	        break;
    	    	    case Special_MINUS:
    	    	    	{
    	    	        alt26 = 2;
    	    	        }
    	    	        break;
    	    	}

    	    	switch (alt26) 
    	    	{
    	    	    case 1 :
    	    	        // STgrammar.g:2773:9: a= '+'
    	    	        {
    	    	        	// A plus sign is put into the tree but leaves the multiplier at 1.
    	    	        	plusSign = (IToken)Match(input,Special_PLUS,Follow._Special_PLUS_in_real1715); if (state.failed) return retval;
    	    	        	if ( state.backtracking == 0 ) 
    	    	        	{plusSign_tree = (object)adaptor.Create(plusSign);
    	    	        		adaptor.AddChild(root_0, plusSign_tree);
    	    	        	}

    	    	        }
    	    	        break;
    	    	    case 2 :
    	    	        // STgrammar.g:2774:9: b= '-'
    	    	        {
    	    	        	minusSign = (IToken)Match(input,Special_MINUS,Follow._Special_MINUS_in_real1719); if (state.failed) return retval;
    	    	        	if ( state.backtracking == 0 ) 
    	    	        	{minusSign_tree = (object)adaptor.Create(minusSign);
    	    	        		adaptor.AddChild(root_0, minusSign_tree);
    	    	        	}
    	    	        	if ( (state.backtracking == 0) )
    	    	        	{
    	    	        	  // A minus sign flips the multiplier that is applied to the literal's
    	    	        	  // value below.
    	    	        	  retval.data=-1; 
    	    	        	}

    	    	        }
    	    	        break;

    	    	}

    	    	// The real literal is required whether or not a sign was present, so a lone sign
    	    	// fails here.
    	    	Literal_REAL214 = (IToken)Match(input,Literal_REAL,Follow._Literal_REAL_in_real1727); if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) 
    	    	{Literal_REAL214_tree = (object)adaptor.Create(Literal_REAL214);
    	    		adaptor.AddChild(root_0, Literal_REAL214_tree);
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    	   // Sign and literal are separate tokens, so the sign is applied by
    	    	   // multiplication. For input - 2.5, data becomes -1, and if ParseDouble yields
    	    	   // 2.5 the result is -1 * 2.5 = -2.5. While speculating none of these actions
    	    	   // run, and data keeps its default.
    	    	   retval.data=retval.data* NumericConversion.ParseDouble(this,(Literal_REAL214 != null ? Literal_REAL214.Text : null),(Nullable<double>)null); 
    	    	}

    	    }

    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
    	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
    	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
    	}
    	catch (RecognitionException re) 
    	{
    		ReportError(re);
    		Recover(input,re);
        	// On a recognition error the tree is replaced; data may still hold only the sign
        	// multiplier.
        	retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
    	}
    	finally 
    	{
        	LeaveRule_real();
        }
        return retval;
    }

    // $ANTLR start "hexInteger"
    // STgrammar.g:2781:1: hexInteger returns [decimal data] : Literal_HEXINTEGER ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_hexInteger() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_hexInteger() {}

    [GrammarRule("hexInteger")]
    private STgrammarParser.hexInteger_return hexInteger()
    {
    	EnterRule_hexInteger();
        STgrammarParser.hexInteger_return retval = new STgrammarParser.hexInteger_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Literal_HEXINTEGER215 = null;

        object Literal_HEXINTEGER215_tree = null;

        try 
    	{
    	    // STgrammar.g:2782:5: ( Literal_HEXINTEGER )
    	    // STgrammar.g:2783:7: Literal_HEXINTEGER
    	    {
    	    	root_0 = (object)adaptor.Nil();

    	    	// A single required token, so this rule needs no lookahead decision of its own.
    	    	Literal_HEXINTEGER215 = (IToken)Match(input,Literal_HEXINTEGER,Follow._Literal_HEXINTEGER_in_hexInteger1746); if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) 
    	    	{Literal_HEXINTEGER215_tree = (object)adaptor.Create(Literal_HEXINTEGER215);
    	    		adaptor.AddChild(root_0, Literal_HEXINTEGER215_tree);
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    	   // The hex text goes through HexToLong first, and that result through
    	    	   // ParseUlong, the routine unsignedInteger applies directly to decimal text. The
    	    	   // result is cast to decimal, which holds the full 64-bit unsigned range
    	    	   // exactly.
    	    	   retval.data=(decimal) NumericConversion.ParseUlong(this, NumericConversion.HexToLong(this,(Literal_HEXINTEGER215 != null ? Literal_HEXINTEGER215.Text : null)),(Nullable<ulong>)null); 
    	    	}

    	    }

    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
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
        	LeaveRule_hexInteger();
        }
        return retval;
    }

    // $ANTLR start "octalInteger"
    // STgrammar.g:2790:1: octalInteger returns [decimal data ] : Literal_OCTINTEGER ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_octalInteger() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_octalInteger() {}

    [GrammarRule("octalInteger")]
    private STgrammarParser.octalInteger_return octalInteger()
    {
    	EnterRule_octalInteger();
        STgrammarParser.octalInteger_return retval = new STgrammarParser.octalInteger_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Literal_OCTINTEGER216 = null;

        object Literal_OCTINTEGER216_tree = null;

        try 
    	{
    	    // STgrammar.g:2791:5: ( Literal_OCTINTEGER )
    	    // STgrammar.g:2792:7: Literal_OCTINTEGER
    	    {
    	    	root_0 = (object)adaptor.Nil();

    	    	// Mirrors hexInteger but matches the octal literal token.
    	    	Literal_OCTINTEGER216 = (IToken)Match(input,Literal_OCTINTEGER,Follow._Literal_OCTINTEGER_in_octalInteger1765); if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) 
    	    	{Literal_OCTINTEGER216_tree = (object)adaptor.Create(Literal_OCTINTEGER216);
    	    		adaptor.AddChild(root_0, Literal_OCTINTEGER216_tree);
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    	   // The conversion path is the same two steps, with OctToLong converting the
    	    	   // octal text first.
    	    	   retval.data=(decimal) NumericConversion.ParseUlong(this, NumericConversion.OctToLong(this,(Literal_OCTINTEGER216 != null ? Literal_OCTINTEGER216.Text : null)),(Nullable<ulong>)null); 
    	    	}

    	    }

    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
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
        	LeaveRule_octalInteger();
        }
        return retval;
    }

    // $ANTLR start "binaryInteger"
    // STgrammar.g:2799:1: binaryInteger returns [decimal data ] : Literal_BININTEGER ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_binaryInteger() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_binaryInteger() {}

    [GrammarRule("binaryInteger")]
    private STgrammarParser.binaryInteger_return binaryInteger()
    {
    	EnterRule_binaryInteger();
        STgrammarParser.binaryInteger_return retval = new STgrammarParser.binaryInteger_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Literal_BININTEGER217 = null;

        object Literal_BININTEGER217_tree = null;

        try 
    	{
    	    // STgrammar.g:2800:5: ( Literal_BININTEGER )
    	    // STgrammar.g:2801:7: Literal_BININTEGER
    	    {
    	    	root_0 = (object)adaptor.Nil();

    	    	// Mirrors hexInteger but matches the binary literal token.
    	    	Literal_BININTEGER217 = (IToken)Match(input,Literal_BININTEGER,Follow._Literal_BININTEGER_in_binaryInteger1782); if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) 
    	    	{Literal_BININTEGER217_tree = (object)adaptor.Create(Literal_BININTEGER217);
    	    		adaptor.AddChild(root_0, Literal_BININTEGER217_tree);
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    	   // The conversion path is the same two steps, with BinToLong converting the
    	    	   // binary text first.
    	    	   retval.data=(decimal) NumericConversion.ParseUlong(this, NumericConversion.BinToLong(this, (Literal_BININTEGER217 != null ? Literal_BININTEGER217.Text : null)),(Nullable<ulong>)null); 
    	    	}

    	    }

    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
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
        	LeaveRule_binaryInteger();
        }
        return retval;
    }

    // $ANTLR start "unsignedInteger"
    // STgrammar.g:2809:1: unsignedInteger returns [decimal data] : Literal_INTEGER ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_unsignedInteger() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_unsignedInteger() {}

    [GrammarRule("unsignedInteger")]
    private STgrammarParser.unsignedInteger_return unsignedInteger()
    {
    	EnterRule_unsignedInteger();
        STgrammarParser.unsignedInteger_return retval = new STgrammarParser.unsignedInteger_return();
        retval.Start = input.LT(1);
        object root_0 = null;

        IToken Literal_INTEGER218 = null;

        object Literal_INTEGER218_tree = null;

        try 
    	{
    	    // STgrammar.g:2810:5: ( Literal_INTEGER )
    	    // STgrammar.g:2811:7: Literal_INTEGER
    	    {
    	    	root_0 = (object)adaptor.Nil();

    	    	// Only the bare integer literal is accepted; no sign token is matched by this
    	    	// rule.
    	    	Literal_INTEGER218 = (IToken)Match(input,Literal_INTEGER,Follow._Literal_INTEGER_in_unsignedInteger1799); if (state.failed) return retval;
    	    	if ( state.backtracking == 0 ) 
    	    	{Literal_INTEGER218_tree = (object)adaptor.Create(Literal_INTEGER218);
    	    		adaptor.AddChild(root_0, Literal_INTEGER218_tree);
    	    	}
    	    	if ( (state.backtracking == 0) )
    	    	{
    	    	   // Decimal text goes straight to ParseUlong with no base conversion, then is
    	    	   // widened to decimal like the other integer rules.
    	    	   retval.data=(decimal) NumericConversion.ParseUlong(this, (Literal_INTEGER218 != null ? Literal_INTEGER218.Text : null),(Nullable<ulong>)null); 
    	    	}

    	    }

    	    retval.Stop = input.LT(-1);

    	    if ( (state.backtracking == 0) )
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
        	LeaveRule_unsignedInteger();
        }
        return retval;
    }

    // $ANTLR start "signedInteger"
    // STgrammar.g:2818:1: signedInteger returns [decimal? data] : (a= '+' |b= '-' )? Literal_INTEGER ;
    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_signedInteger() {}
    /// <summary>
    /// Trace hooks for signedInteger, whose grammar line above allows an optional + or - before an
    /// integer literal, as real does for reals.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_signedInteger() {}
}
}
