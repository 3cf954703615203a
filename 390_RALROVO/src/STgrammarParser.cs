/*
 * Recognizes the elementary type-name keywords of the ST grammar as ANTLR 3 parser rules:
 * date/time, string, bit-string, unsigned and signed integer names. integerTypeName delegates to
 * the two integer rules. Each rule peeks at the next token type with input.LA(1) to pick one
 * alternative, matches that single keyword, builds a tree through the shared adaptor and stores a
 * lowercase name in a one-element typename array on its return object. The rules share the
 * parser's input stream and backtracking state. When state.backtracking is above zero they build
 * no tree, run no actions and signal a mismatch through state.failed instead of throwing. Outside
 * backtracking a mismatch raises a RecognitionException, which each rule reports, recovers from
 * and turns into an error node itself.
 */
using Antlr.Runtime;

#pragma warning disable 169

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser
{
// $ANTLR start "datetimeTypeName"
[GrammarRule("datetimeTypeName")]
private STgrammarParser.datetimeTypeName_return datetimeTypeName()
{
	EnterRule_datetimeTypeName();
	// The rule index 31 given here must match the one passed to TraceOut and LeaveRule in the
	// finally block, so that entry and exit notifications pair up.
	EnterRule("datetimeTypeName", 31);
	TraceIn("datetimeTypeName", 31);
	STgrammarParser.datetimeTypeName_return retval = new STgrammarParser.datetimeTypeName_return();
	// Start is captured before any token is consumed. Together with Stop, taken from LT(-1) after
	// matching, it brackets exactly the tokens this rule consumed. The error path also uses it as
	// the first token of the error node.
	retval.Start = input.LT(1);
	// Stays null until an alternative is chosen; each alternative replaces it with a fresh nil
	// root that the matched keyword node is attached to.
	object root_0 = null;

	IToken Keyword_TIME279 = null;
	IToken Keyword_DATE280 = null;
	IToken Keyword_DATE_AND_TIME281 = null;
	IToken Keyword_TIME_OF_DAY282 = null;
	IToken Keyword_LTIME283 = null;
	IToken Keyword_LDATE284 = null;
	IToken Keyword_LDATE_AND_TIME285 = null;
	IToken Keyword_LTIME_OF_DAY286 = null;
	object Keyword_TIME279_tree=null;
	object Keyword_DATE280_tree=null;
	object Keyword_DATE_AND_TIME281_tree=null;
	object Keyword_TIME_OF_DAY282_tree=null;
	object Keyword_LTIME283_tree=null;
	object Keyword_LDATE284_tree=null;
	object Keyword_LDATE_AND_TIME285_tree=null;
	object Keyword_LTIME_OF_DAY286_tree=null;

	// Receives the lowercase name chosen by the alternative's action. It is only assigned when
	// backtracking is zero and only copied into retval under the same condition, so a speculative
	// parse never reports a name.
	string typename = string.Empty;
	try { DebugEnterRule(GrammarFileName, "datetimeTypeName");
	DebugLocation(265, 1);
	try
	{
	    // The initial value 8 is only a placeholder. Every case of the following switch overwrites
	    // it and the default case leaves the method, so the second switch always sees a value
	    // chosen from the token.
	    int alt4 = 8;
	    try { DebugEnterDecision(4, false);
	    // One token of lookahead is enough because each of the eight alternatives begins with a
	    // distinct keyword token; for example a Keyword_LDATE token selects alternative 6.
	    switch ( input.LA(1) ) 
	    {
	    case Keyword_TIME:
	    	{
	        alt4 = 1;
	        }
	        break;
	    case Keyword_DATE:
	    	{
	        alt4 = 2;
	        }
	        break;
	    case Keyword_DATE_AND_TIME:
	    	{
	        alt4 = 3;
	        }
	        break;
	    case Keyword_TIME_OF_DAY:
	    	{
	        alt4 = 4;
	        }
	        break;
	    case Keyword_LTIME:
	    	{
	        alt4 = 5;
	        }
	        break;
	    case Keyword_LDATE:
	    	{
	        alt4 = 6;
	        }
	        break;
	    case Keyword_LDATE_AND_TIME:
	    	{
	        alt4 = 7;
	        }
	        break;
	    case Keyword_LTIME_OF_DAY:
	    	{
	        alt4 = 8;
	        }
	        break;
		// Any other token type means the input at this point is not a date/time type name.
		default:
		    // While backtracking, a failed prediction sets state.failed and returns the incomplete
		    // retval instead of throwing, so the speculating caller can try another path. The
		    // surrounding finally blocks still run TraceOut, LeaveRule and DebugExitRule on this
		    // early return.
		    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
		    NoViableAltException nvae = new NoViableAltException("", 4, 0, input);

		    DebugRecognitionException(nvae);
		    // Thrown only outside backtracking. NoViableAltException is a RecognitionException, so
		    // this method's own handler catches it, reports it and returns an error tree rather
		    // than letting it propagate.
		    throw nvae;
	    }

	    } finally { DebugExitDecision(4); }
	    // Performs the chosen alternative; its cases correspond one-to-one with the prediction
	    // above.
	    switch (alt4) 
	    {
	        case 1:
	            DebugEnterAlt(1);
	            {
	            	// Nil creates an empty list root. RulePostProcessing later collapses a nil
	            	// root holding a single child into that child, so the rule's finished tree is
	            	// just the keyword node.
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(267, 3);
	            	// Match consumes the token when its type is Keyword_TIME, and the follow set
	            	// feeds the library's single-token recovery. state.failed is checked
	            	// immediately because during backtracking a mismatch sets it instead of
	            	// throwing.
	            	Keyword_TIME279=(IToken)Match(input,Keyword_TIME,Follow._Keyword_TIME_in_datetimeTypeName1311); if (state.failed) return retval;
		            	// Tree nodes are only built outside backtracking, since a speculative
		            	// parse is rewound and its work discarded.
		            	if ( state.backtracking == 0 )
		            	{Keyword_TIME279_tree = (object)adaptor.Create(Keyword_TIME279);
		            		adaptor.AddChild(root_0, Keyword_TIME279_tree);
		            	}
	            		DebugLocation(267, 15);
	            		// The action that sets the result name is likewise skipped during
	            		// backtracking.
	            		if ( state.backtracking == 0 )
	            		{typename = "time";}

	            }
	            break;
	        case 2:
	            DebugEnterAlt(2);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(268, 5);
	            	Keyword_DATE280=(IToken)Match(input,Keyword_DATE,Follow._Keyword_DATE_in_datetimeTypeName1316); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_DATE280_tree = (object)adaptor.Create(Keyword_DATE280);
		            		adaptor.AddChild(root_0, Keyword_DATE280_tree);
		            	}
	            		DebugLocation(268, 17);
	            		if ( state.backtracking == 0 )
	            		{typename = "date";}

	            }
	            break;
	        case 3:
	            DebugEnterAlt(3);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(269, 5);
	            	Keyword_DATE_AND_TIME281=(IToken)Match(input,Keyword_DATE_AND_TIME,Follow._Keyword_DATE_AND_TIME_in_datetimeTypeName1321); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_DATE_AND_TIME281_tree = (object)adaptor.Create(Keyword_DATE_AND_TIME281);
		            		adaptor.AddChild(root_0, Keyword_DATE_AND_TIME281_tree);
		            	}
	            		DebugLocation(269, 27);
	            		// This keyword maps to the abbreviated name dt rather than to its own
	            		// spelling.
	            		if ( state.backtracking == 0 )
	            		{typename = "dt";}

	            }
	            break;
	        case 4:
	            DebugEnterAlt(4);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(270, 5);
	            	Keyword_TIME_OF_DAY282=(IToken)Match(input,Keyword_TIME_OF_DAY,Follow._Keyword_TIME_OF_DAY_in_datetimeTypeName1326); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_TIME_OF_DAY282_tree = (object)adaptor.Create(Keyword_TIME_OF_DAY282);
		            		adaptor.AddChild(root_0, Keyword_TIME_OF_DAY282_tree);
		            	}
	            		DebugLocation(270, 25);
	            		// TIME_OF_DAY is likewise abbreviated, to tod.
	            		if ( state.backtracking == 0 )
	            		{typename = "tod";}

	            }
	            break;
	        case 5:
	            DebugEnterAlt(5);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(272, 3);
	            	Keyword_LTIME283=(IToken)Match(input,Keyword_LTIME,Follow._Keyword_LTIME_in_datetimeTypeName1334); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_LTIME283_tree = (object)adaptor.Create(Keyword_LTIME283);
		            		adaptor.AddChild(root_0, Keyword_LTIME283_tree);
		            	}
	            		DebugLocation(272, 16);
	            		if ( state.backtracking == 0 )
	            		{typename = "ltime";}

	            }
	            break;
	        case 6:
	            DebugEnterAlt(6);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(273, 5);
	            	Keyword_LDATE284=(IToken)Match(input,Keyword_LDATE,Follow._Keyword_LDATE_in_datetimeTypeName1339); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_LDATE284_tree = (object)adaptor.Create(Keyword_LDATE284);
		            		adaptor.AddChild(root_0, Keyword_LDATE284_tree);
		            	}
	            		DebugLocation(273, 18);
	            		if ( state.backtracking == 0 )
	            		{typename = "ldate";}

	            }
	            break;
	        case 7:
	            DebugEnterAlt(7);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(274, 5);
	            	Keyword_LDATE_AND_TIME285=(IToken)Match(input,Keyword_LDATE_AND_TIME,Follow._Keyword_LDATE_AND_TIME_in_datetimeTypeName1344); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_LDATE_AND_TIME285_tree = (object)adaptor.Create(Keyword_LDATE_AND_TIME285);
		            		adaptor.AddChild(root_0, Keyword_LDATE_AND_TIME285_tree);
		            	}
	            		DebugLocation(274, 28);
	            		// The long variants follow the same abbreviation scheme: LDATE_AND_TIME
	            		// becomes ldt.
	            		if ( state.backtracking == 0 )
	            		{typename = "ldt";}

	            }
	            break;
	        case 8:
	            DebugEnterAlt(8);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(275, 5);
	            	Keyword_LTIME_OF_DAY286=(IToken)Match(input,Keyword_LTIME_OF_DAY,Follow._Keyword_LTIME_OF_DAY_in_datetimeTypeName1349); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_LTIME_OF_DAY286_tree = (object)adaptor.Create(Keyword_LTIME_OF_DAY286);
		            		adaptor.AddChild(root_0, Keyword_LTIME_OF_DAY286_tree);
		            	}
	            		DebugLocation(275, 26);
	            		// LTIME_OF_DAY becomes ltod, matching the short form used for TIME_OF_DAY.
	            		if ( state.backtracking == 0 )
	            		{typename = "ltod";}

	            }
	            break;
	    
	    }
	    // LT(-1) is the last token consumed, here the single matched keyword, so on success Start
	    // and Stop refer to the same token.
	    retval.Stop = input.LT(-1);


	    	// The name is wrapped in a new one-element array. A rule that forwards a child's
	    	// typename, as integerTypeName does, passes this same array on.
	    	if ( state.backtracking == 0 )
	    	{retval.typename = new string[]{typename};}


	    // Finishing the tree and recording its token boundaries are skipped during backtracking,
	    // so speculative calls leave retval.Tree unset.
	    if ( (state.backtracking==0) )
	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
	}
	catch (RecognitionException e)
	{
	    // ReportError emits the diagnostic and Recover consumes input to resynchronize the stream.
	    // The method then returns normally, so parsing continues in the caller instead of
	    // aborting.
	    ReportError(e);
	    Recover(input,e);
	    // The error node spans from Start to the last token consumed, including any skipped by
	    // Recover. retval.typename is not assigned on this path, because that assignment sits
	    // after the switch inside the try.
	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);    }
	finally
	{
	    // Runs on success, on a recovered error and on the early backtracking returns, keeping the
	    // entry and exit notifications balanced.
	    TraceOut("datetimeTypeName", 31);
	    LeaveRule("datetimeTypeName", 31);
	    LeaveRule_datetimeTypeName();
	}
	DebugLocation(276, 1);
	} finally { DebugExitRule(GrammarFileName, "datetimeTypeName"); }
	// Reached in every case that does not throw. A backtracking failure arrives here without a
	// tree or name, which is why callers test state.failed first, as integerTypeName does.
	return retval;

}

// $ANTLR start "stringTypeName"
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void EnterRule_stringTypeName() {}
/// <summary>
/// These trace hooks carry Conditional("ANTLR_TRACE"), so calls to them are compiled only when that
/// symbol is defined. Being virtual and empty, they let a subclass observe rule entry and exit
/// without changing parse behaviour.
/// </summary>
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void LeaveRule_stringTypeName() {}

// $ANTLR start "stringTypeName"
[GrammarRule("stringTypeName")]
private STgrammarParser.stringTypeName_return stringTypeName()
{
	// Same shape as datetimeTypeName, with rule index 32 used consistently in the enter and leave
	// calls.
	EnterRule_stringTypeName();
	EnterRule("stringTypeName", 32);
	TraceIn("stringTypeName", 32);
	STgrammarParser.stringTypeName_return retval = new STgrammarParser.stringTypeName_return();
	retval.Start = input.LT(1);
	object root_0 = null;

	IToken Keyword_STRING287 = null;
	IToken Keyword_WSTRING288 = null;
	object Keyword_STRING287_tree=null;
	object Keyword_WSTRING288_tree=null;

	string typename = string.Empty;
	try { DebugEnterRule(GrammarFileName, "stringTypeName");
	DebugLocation(280, 1);
	try
	{
	    // Placeholder value; the prediction below always replaces it or leaves the method.
	    int alt5 = 2;
	    try { DebugEnterDecision(5, false);
	    int LA5_0 = input.LA(1);

	    // With only two alternatives, the prediction is an if/else chain on the lookahead token
	    // type rather than a switch.
	    if ( (LA5_0 == Keyword_STRING) )
	    {
	        alt5 = 1;
	    }
	    else if ( (LA5_0 == Keyword_WSTRING) )
	    {
	        alt5 = 2;
	    }
	    else 
	    {
	        // As in the other rules, a backtracking caller sees state.failed rather than an
	        // exception.
	        if ( state.backtracking > 0 ) {state.failed = true; return retval;}
	        NoViableAltException nvae = new NoViableAltException("", 5, 0, input);

	        DebugRecognitionException(nvae);
	        throw nvae;
	    }
	    } finally { DebugExitDecision(5); }
	    switch (alt5) 
	    {
	        case 1:
	            DebugEnterAlt(1);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(283, 3);
	            	Keyword_STRING287=(IToken)Match(input,Keyword_STRING,Follow._Keyword_STRING_in_stringTypeName1378); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_STRING287_tree = (object)adaptor.Create(Keyword_STRING287);
		            		adaptor.AddChild(root_0, Keyword_STRING287_tree);
		            	}
	            		DebugLocation(283, 19);
	            		if ( state.backtracking == 0 )
	            		{typename = "string";}

	            }
	            break;
	        case 2:
	            DebugEnterAlt(2);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(284, 5);
	            	Keyword_WSTRING288=(IToken)Match(input,Keyword_WSTRING,Follow._Keyword_WSTRING_in_stringTypeName1383); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_WSTRING288_tree = (object)adaptor.Create(Keyword_WSTRING288);
		            		adaptor.AddChild(root_0, Keyword_WSTRING288_tree);
		            	}
	            		DebugLocation(284, 21);
	            		// WSTRING yields the same name as STRING, so retval.typename does not
	            		// distinguish the two; only the token type of the tree node does.
	            		if ( state.backtracking == 0 )
	            		{typename = "string";}

	            }
	            break;
	    
	    }
	    retval.Stop = input.LT(-1);


	    	if ( state.backtracking == 0 )
	    	{retval.typename = new string[]{typename};}


	    if ( (state.backtracking==0) )
	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
	}
	catch (RecognitionException e)
	{
	    ReportError(e);
	    Recover(input,e);
	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);    }
	finally
	{
	    TraceOut("stringTypeName", 32);
	    LeaveRule("stringTypeName", 32);
	    LeaveRule_stringTypeName();
	}
	DebugLocation(285, 1);
	} finally { DebugExitRule(GrammarFileName, "stringTypeName"); }
	return retval;

}

// $ANTLR start "bitStringTypeName"
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void EnterRule_bitStringTypeName() {}
/// <summary>
/// Trace hooks for bitStringTypeName; calls to them are compiled only when ANTLR_TRACE is defined.
/// </summary>
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void LeaveRule_bitStringTypeName() {}

// $ANTLR start "bitStringTypeName"
[GrammarRule("bitStringTypeName")]
private STgrammarParser.bitStringTypeName_return bitStringTypeName()
{
	EnterRule_bitStringTypeName();
	EnterRule("bitStringTypeName", 33);
	TraceIn("bitStringTypeName", 33);
	STgrammarParser.bitStringTypeName_return retval = new STgrammarParser.bitStringTypeName_return();
	retval.Start = input.LT(1);
	object root_0 = null;

	IToken Keyword_BYTE289 = null;
	IToken Keyword_WORD290 = null;
	IToken Keyword_DWORD291 = null;
	IToken Keyword_LWORD292 = null;
	IToken Keyword_BOOL293 = null;
	object Keyword_BYTE289_tree=null;
	object Keyword_WORD290_tree=null;
	object Keyword_DWORD291_tree=null;
	object Keyword_LWORD292_tree=null;
	object Keyword_BOOL293_tree=null;

	string typename = string.Empty;
	try { DebugEnterRule(GrammarFileName, "bitStringTypeName");
	DebugLocation(287, 1);
	try
	{
	    int alt6 = 5;
	    try { DebugEnterDecision(6, false);
	    // BYTE, WORD, DWORD, LWORD and BOOL each select their own alternative, with BOOL handled
	    // alongside the bit-string keywords in this rule.
	    switch ( input.LA(1) ) 
	    {
	    case Keyword_BYTE:
	    	{
	        alt6 = 1;
	        }
	        break;
	    case Keyword_WORD:
	    	{
	        alt6 = 2;
	        }
	        break;
	    case Keyword_DWORD:
	    	{
	        alt6 = 3;
	        }
	        break;
	    case Keyword_LWORD:
	    	{
	        alt6 = 4;
	        }
	        break;
	    case Keyword_BOOL:
	    	{
	        alt6 = 5;
	        }
	        break;
		default:
		    // A token outside these five fails the rule, quietly while backtracking and by
		    // exception otherwise.
		    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
		    NoViableAltException nvae = new NoViableAltException("", 6, 0, input);

		    DebugRecognitionException(nvae);
		    throw nvae;
	    }

	    } finally { DebugExitDecision(6); }
	    switch (alt6) 
	    {
	        case 1:
	            DebugEnterAlt(1);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(291, 3);
	            	Keyword_BYTE289=(IToken)Match(input,Keyword_BYTE,Follow._Keyword_BYTE_in_bitStringTypeName1412); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_BYTE289_tree = (object)adaptor.Create(Keyword_BYTE289);
		            		adaptor.AddChild(root_0, Keyword_BYTE289_tree);
		            	}
	            		DebugLocation(291, 17);
	            		if ( state.backtracking == 0 )
	            		{typename = "byte";}

	            }
	            break;
	        case 2:
	            DebugEnterAlt(2);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(292, 5);
	            	Keyword_WORD290=(IToken)Match(input,Keyword_WORD,Follow._Keyword_WORD_in_bitStringTypeName1417); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_WORD290_tree = (object)adaptor.Create(Keyword_WORD290);
		            		adaptor.AddChild(root_0, Keyword_WORD290_tree);
		            	}
	            		DebugLocation(292, 18);
	            		if ( state.backtracking == 0 )
	            		{typename = "word";}

	            }
	            break;
	        case 3:
	            DebugEnterAlt(3);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(293, 5);
	            	Keyword_DWORD291=(IToken)Match(input,Keyword_DWORD,Follow._Keyword_DWORD_in_bitStringTypeName1423); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_DWORD291_tree = (object)adaptor.Create(Keyword_DWORD291);
		            		adaptor.AddChild(root_0, Keyword_DWORD291_tree);
		            	}
	            		DebugLocation(293, 19);
	            		if ( state.backtracking == 0 )
	            		{typename = "dword";}

	            }
	            break;
	        case 4:
	            DebugEnterAlt(4);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(294, 5);
	            	Keyword_LWORD292=(IToken)Match(input,Keyword_LWORD,Follow._Keyword_LWORD_in_bitStringTypeName1428); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_LWORD292_tree = (object)adaptor.Create(Keyword_LWORD292);
		            		adaptor.AddChild(root_0, Keyword_LWORD292_tree);
		            	}
	            		DebugLocation(294, 18);
	            		if ( state.backtracking == 0 )
	            		{typename = "lword";}

	            }
	            break;
	        case 5:
	            DebugEnterAlt(5);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(295, 5);
	            	Keyword_BOOL293=(IToken)Match(input,Keyword_BOOL,Follow._Keyword_BOOL_in_bitStringTypeName1433); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_BOOL293_tree = (object)adaptor.Create(Keyword_BOOL293);
		            		adaptor.AddChild(root_0, Keyword_BOOL293_tree);
		            	}
	            		DebugLocation(295, 18);
	            		if ( state.backtracking == 0 )
	            		{typename = "bool";}

	            }
	            break;
	    
	    }
	    retval.Stop = input.LT(-1);


	    	if ( state.backtracking == 0 )
	    	{retval.typename = new string[]{typename};}


	    if ( (state.backtracking==0) )
	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
	}
	catch (RecognitionException e)
	{
	    ReportError(e);
	    Recover(input,e);
	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);    }
	finally
	{
	    TraceOut("bitStringTypeName", 33);
	    LeaveRule("bitStringTypeName", 33);
	    LeaveRule_bitStringTypeName();
	}
	DebugLocation(296, 1);
	} finally { DebugExitRule(GrammarFileName, "bitStringTypeName"); }
	return retval;

}

// $ANTLR start "unsignedIntegerTypeName"
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void EnterRule_unsignedIntegerTypeName() {}
/// <summary>
/// Trace hooks for unsignedIntegerTypeName, active only under ANTLR_TRACE.
/// </summary>
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void LeaveRule_unsignedIntegerTypeName() {}

// $ANTLR start "unsignedIntegerTypeName"
[GrammarRule("unsignedIntegerTypeName")]
private STgrammarParser.unsignedIntegerTypeName_return unsignedIntegerTypeName()
{
	EnterRule_unsignedIntegerTypeName();
	EnterRule("unsignedIntegerTypeName", 34);
	TraceIn("unsignedIntegerTypeName", 34);
	STgrammarParser.unsignedIntegerTypeName_return retval = new STgrammarParser.unsignedIntegerTypeName_return();
	retval.Start = input.LT(1);
	object root_0 = null;

	IToken Keyword_USINT294 = null;
	IToken Keyword_UINT295 = null;
	IToken Keyword_UDINT296 = null;
	IToken Keyword_ULINT297 = null;
	object Keyword_USINT294_tree=null;
	object Keyword_UINT295_tree=null;
	object Keyword_UDINT296_tree=null;
	object Keyword_ULINT297_tree=null;

	string typename = string.Empty;
	try { DebugEnterRule(GrammarFileName, "unsignedIntegerTypeName");
	DebugLocation(298, 1);
	try
	{
	    int alt7 = 4;
	    try { DebugEnterDecision(7, false);
	    // Each of the four unsigned keywords maps to its own lowercase spelling. For example
	    // Keyword_UDINT selects alternative 3 and produces the name udint.
	    switch ( input.LA(1) ) 
	    {
	    case Keyword_USINT:
	    	{
	        alt7 = 1;
	        }
	        break;
	    case Keyword_UINT:
	    	{
	        alt7 = 2;
	        }
	        break;
	    case Keyword_UDINT:
	    	{
	        alt7 = 3;
	        }
	        break;
	    case Keyword_ULINT:
	    	{
	        alt7 = 4;
	        }
	        break;
		default:
		    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
		    NoViableAltException nvae = new NoViableAltException("", 7, 0, input);

		    DebugRecognitionException(nvae);
		    throw nvae;
	    }

	    } finally { DebugExitDecision(7); }
	    switch (alt7) 
	    {
	        case 1:
	            DebugEnterAlt(1);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(301, 3);
	            	Keyword_USINT294=(IToken)Match(input,Keyword_USINT,Follow._Keyword_USINT_in_unsignedIntegerTypeName1462); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_USINT294_tree = (object)adaptor.Create(Keyword_USINT294);
		            		adaptor.AddChild(root_0, Keyword_USINT294_tree);
		            	}
	            		DebugLocation(301, 18);
	            		if ( state.backtracking == 0 )
	            		{typename = "usint";}

	            }
	            break;
	        case 2:
	            DebugEnterAlt(2);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(302, 5);
	            	Keyword_UINT295=(IToken)Match(input,Keyword_UINT,Follow._Keyword_UINT_in_unsignedIntegerTypeName1467); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_UINT295_tree = (object)adaptor.Create(Keyword_UINT295);
		            		adaptor.AddChild(root_0, Keyword_UINT295_tree);
		            	}
	            		DebugLocation(302, 18);
	            		if ( state.backtracking == 0 )
	            		{typename = "uint";}

	            }
	            break;
	        case 3:
	            DebugEnterAlt(3);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(303, 5);
	            	Keyword_UDINT296=(IToken)Match(input,Keyword_UDINT,Follow._Keyword_UDINT_in_unsignedIntegerTypeName1472); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_UDINT296_tree = (object)adaptor.Create(Keyword_UDINT296);
		            		adaptor.AddChild(root_0, Keyword_UDINT296_tree);
		            	}
	            		DebugLocation(303, 19);
	            		if ( state.backtracking == 0 )
	            		{typename = "udint";}

	            }
	            break;
	        case 4:
	            DebugEnterAlt(4);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(305, 5);
	            	Keyword_ULINT297=(IToken)Match(input,Keyword_ULINT,Follow._Keyword_ULINT_in_unsignedIntegerTypeName1477); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_ULINT297_tree = (object)adaptor.Create(Keyword_ULINT297);
		            		adaptor.AddChild(root_0, Keyword_ULINT297_tree);
		            	}
	            		DebugLocation(305, 19);
	            		if ( state.backtracking == 0 )
	            		{typename = "ulint";}

	            }
	            break;
	    
	    }
	    retval.Stop = input.LT(-1);


	    	if ( state.backtracking == 0 )
	    	{retval.typename = new string[]{typename};}


	    if ( (state.backtracking==0) )
	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
	}
	catch (RecognitionException e)
	{
	    ReportError(e);
	    Recover(input,e);
	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);    }
	finally
	{
	    TraceOut("unsignedIntegerTypeName", 34);
	    LeaveRule("unsignedIntegerTypeName", 34);
	    LeaveRule_unsignedIntegerTypeName();
	}
	DebugLocation(307, 1);
	} finally { DebugExitRule(GrammarFileName, "unsignedIntegerTypeName"); }
	return retval;

}

// $ANTLR start "signedIntegerTypeName"
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void EnterRule_signedIntegerTypeName() {}
/// <summary>
/// Trace hooks for signedIntegerTypeName, active only under ANTLR_TRACE.
/// </summary>
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void LeaveRule_signedIntegerTypeName() {}

// $ANTLR start "signedIntegerTypeName"
[GrammarRule("signedIntegerTypeName")]
private STgrammarParser.signedIntegerTypeName_return signedIntegerTypeName()
{
	EnterRule_signedIntegerTypeName();
	EnterRule("signedIntegerTypeName", 35);
	TraceIn("signedIntegerTypeName", 35);
	STgrammarParser.signedIntegerTypeName_return retval = new STgrammarParser.signedIntegerTypeName_return();
	retval.Start = input.LT(1);
	object root_0 = null;

	IToken Keyword_SINT298 = null;
	IToken Keyword_INT299 = null;
	IToken Keyword_DINT300 = null;
	IToken Keyword_LINT301 = null;
	object Keyword_SINT298_tree=null;
	object Keyword_INT299_tree=null;
	object Keyword_DINT300_tree=null;
	object Keyword_LINT301_tree=null;

	string typename = string.Empty;
	try { DebugEnterRule(GrammarFileName, "signedIntegerTypeName");
	DebugLocation(309, 1);
	try
	{
	    int alt8 = 4;
	    try { DebugEnterDecision(8, false);
	    // The signed keywords SINT, INT, DINT and LINT are handled the same way. For example
	    // Keyword_LINT selects alternative 4 and yields lint.
	    switch ( input.LA(1) ) 
	    {
	    case Keyword_SINT:
	    	{
	        alt8 = 1;
	        }
	        break;
	    case Keyword_INT:
	    	{
	        alt8 = 2;
	        }
	        break;
	    case Keyword_DINT:
	    	{
	        alt8 = 3;
	        }
	        break;
	    case Keyword_LINT:
	    	{
	        alt8 = 4;
	        }
	        break;
		default:
		    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
		    NoViableAltException nvae = new NoViableAltException("", 8, 0, input);

		    DebugRecognitionException(nvae);
		    throw nvae;
	    }

	    } finally { DebugExitDecision(8); }
	    switch (alt8) 
	    {
	        case 1:
	            DebugEnterAlt(1);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(312, 3);
	            	Keyword_SINT298=(IToken)Match(input,Keyword_SINT,Follow._Keyword_SINT_in_signedIntegerTypeName1504); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_SINT298_tree = (object)adaptor.Create(Keyword_SINT298);
		            		adaptor.AddChild(root_0, Keyword_SINT298_tree);
		            	}
	            		DebugLocation(312, 17);
	            		if ( state.backtracking == 0 )
	            		{typename = "sint";}

	            }
	            break;
	        case 2:
	            DebugEnterAlt(2);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(313, 5);
	            	Keyword_INT299=(IToken)Match(input,Keyword_INT,Follow._Keyword_INT_in_signedIntegerTypeName1509); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_INT299_tree = (object)adaptor.Create(Keyword_INT299);
		            		adaptor.AddChild(root_0, Keyword_INT299_tree);
		            	}
	            		DebugLocation(313, 18);
	            		if ( state.backtracking == 0 )
	            		{typename = "int";}

	            }
	            break;
	        case 3:
	            DebugEnterAlt(3);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(314, 5);
	            	Keyword_DINT300=(IToken)Match(input,Keyword_DINT,Follow._Keyword_DINT_in_signedIntegerTypeName1514); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_DINT300_tree = (object)adaptor.Create(Keyword_DINT300);
		            		adaptor.AddChild(root_0, Keyword_DINT300_tree);
		            	}
	            		DebugLocation(314, 19);
	            		if ( state.backtracking == 0 )
	            		{typename = "dint";}

	            }
	            break;
	        case 4:
	            DebugEnterAlt(4);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(316, 5);
	            	Keyword_LINT301=(IToken)Match(input,Keyword_LINT,Follow._Keyword_LINT_in_signedIntegerTypeName1519); if (state.failed) return retval;
		            	if ( state.backtracking == 0 )
		            	{Keyword_LINT301_tree = (object)adaptor.Create(Keyword_LINT301);
		            		adaptor.AddChild(root_0, Keyword_LINT301_tree);
		            	}
	            		DebugLocation(316, 19);
	            		if ( state.backtracking == 0 )
	            		{typename = "lint";}

	            }
	            break;
	    
	    }
	    retval.Stop = input.LT(-1);


	    	if ( state.backtracking == 0 )
	    	{retval.typename = new string[]{typename};}


	    if ( (state.backtracking==0) )
	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
	}
	catch (RecognitionException e)
	{
	    ReportError(e);
	    Recover(input,e);
	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);    }
	finally
	{
	    TraceOut("signedIntegerTypeName", 35);
	    LeaveRule("signedIntegerTypeName", 35);
	    LeaveRule_signedIntegerTypeName();
	}
	DebugLocation(318, 1);
	} finally { DebugExitRule(GrammarFileName, "signedIntegerTypeName"); }
	return retval;

}

// $ANTLR start "integerTypeName"
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void EnterRule_integerTypeName() {}
/// <summary>
/// Trace hooks for integerTypeName, active only under ANTLR_TRACE.
/// </summary>
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void LeaveRule_integerTypeName() {}

// $ANTLR start "integerTypeName"
[GrammarRule("integerTypeName")]
private STgrammarParser.integerTypeName_return integerTypeName()
{
	// integerTypeName matches no token itself. It predicts the sub-rule from one lookahead token,
	// then passes the sub-rule's tree and name upward.
	EnterRule_integerTypeName();
	EnterRule("integerTypeName", 36);
	TraceIn("integerTypeName", 36);
	STgrammarParser.integerTypeName_return retval = new STgrammarParser.integerTypeName_return();
	retval.Start = input.LT(1);
	object root_0 = null;

	// Hold the sub-rule results; only the one for the chosen alternative is ever assigned.
	STgrammarParser.unsignedIntegerTypeName_return unsignedIntegerTypeName302 = default(STgrammarParser.unsignedIntegerTypeName_return);
	STgrammarParser.signedIntegerTypeName_return signedIntegerTypeName303 = default(STgrammarParser.signedIntegerTypeName_return);


	try { DebugEnterRule(GrammarFileName, "integerTypeName");
	DebugLocation(320, 1);
	try
	{
	    // Placeholder value; the if/else chain below always replaces it or leaves the method.
	    int alt9 = 2;
	    try { DebugEnterDecision(9, false);
	    int LA9_0 = input.LA(1);

	    // This test mixes equality checks with a numeric range over token type values. Besides
	    // UDINT and USINT, it accepts every token type from Keyword_UINT to Keyword_ULINT
	    // inclusive. It is correct only while every token numbered in that range is one that
	    // unsignedIntegerTypeName accepts; any other token there would be predicted as unsigned
	    // and then fail inside the sub-rule.
	    if ( (LA9_0 == Keyword_UDINT || (LA9_0 >= Keyword_UINT && LA9_0 <= Keyword_ULINT) || LA9_0 == Keyword_USINT) )
	    {
	        alt9 = 1;
	    }
	    else if ( (LA9_0 == Keyword_DINT || LA9_0 == Keyword_INT || LA9_0 == Keyword_LINT || LA9_0 == Keyword_SINT) )
	    {
	        // The signed test lists all four keywords individually, matching the alternatives of
	        // signedIntegerTypeName.
	        alt9 = 2;
	    }
	    else 
	    {
	        // Neither set matched: fail quietly while backtracking, otherwise throw to this rule's
	        // handler.
	        if ( state.backtracking > 0 ) {state.failed = true; return retval;}
	        NoViableAltException nvae = new NoViableAltException("", 9, 0, input);

	        DebugRecognitionException(nvae);
	        throw nvae;
	    }
	    } finally { DebugExitDecision(9); }
	    switch (alt9) 
	    {
	        case 1:
	            DebugEnterAlt(1);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(323, 3);
	            	// PushFollow records the follow set for the sub-rule call, so recovery inside
	            	// unsignedIntegerTypeName knows which tokens may come next. PopFollow runs
	            	// before the state.failed check so the follow stack stays balanced on a
	            	// speculative failure.
	            	PushFollow(Follow._unsignedIntegerTypeName_in_integerTypeName1548);
	            	unsignedIntegerTypeName302 = unsignedIntegerTypeName();
	            	PopFollow();
	            	if (state.failed) return retval;
	            	// Outside backtracking, the child's already finished tree becomes the only
	            	// child of this rule's nil root, and post-processing later collapses it to
	            	// that tree.
	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, unsignedIntegerTypeName302.Tree);
	            		DebugLocation(323, 27);
	            		// The child's typename array is forwarded by reference, not copied. If the
	            		// sub-rule recovered from an error, it returned normally with an error
	            		// tree and no name, and that missing name is forwarded here as well.
	            		if ( state.backtracking == 0 )
	            		{retval.typename = unsignedIntegerTypeName302 != null ? unsignedIntegerTypeName302.typename : null;}

	            }
	            break;
	        case 2:
	            DebugEnterAlt(2);
	            {
	            	root_0 = (object)adaptor.Nil();

	            	DebugLocation(325, 5);
	            	// Same call protocol as the unsigned branch, here using the follow set for
	            	// signedIntegerTypeName.
	            	PushFollow(Follow._signedIntegerTypeName_in_integerTypeName1557);
	            	signedIntegerTypeName303 = signedIntegerTypeName();
	            	PopFollow();
	            	if (state.failed) return retval;
	            	if ( state.backtracking == 0 ) adaptor.AddChild(root_0, signedIntegerTypeName303.Tree);
	            		DebugLocation(325, 25);
	            		if ( state.backtracking == 0 )
	            		{retval.typename = signedIntegerTypeName303 != null ? signedIntegerTypeName303.typename : null;}

	            }
	            break;
	    
	    }
	    // Stop again ends at the last token consumed, which is the keyword the sub-rule matched.
	    retval.Stop = input.LT(-1);


	    // Unlike the keyword rules, this rule builds no typename array of its own; the value
	    // assigned in the chosen alternative is its result.
	    if ( (state.backtracking==0) )
	    {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
	    	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
	}
	catch (RecognitionException e)
	{
	    ReportError(e);
	    Recover(input,e);
	    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), e);    }
	finally
	{
	    TraceOut("integerTypeName", 36);
	    LeaveRule("integerTypeName", 36);
	    LeaveRule_integerTypeName();
	}
	DebugLocation(327, 1);
	} finally { DebugExitRule(GrammarFileName, "integerTypeName"); }
	return retval;

}

// $ANTLR start "realTypeName"
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void EnterRule_realTypeName() {}
/// <summary>
/// Trace hooks for realTypeName; they do nothing unless a subclass overrides them and ANTLR_TRACE
/// is defined at the call site.
/// </summary>
[System.Diagnostics.Conditional("ANTLR_TRACE")]
protected virtual void LeaveRule_realTypeName() {}
}
}
