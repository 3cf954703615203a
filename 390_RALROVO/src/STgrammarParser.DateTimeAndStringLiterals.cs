// $ANTLR 3.4 ..\\src\\RALROVO.SharkPLC.Compiler\\ST.g 2025-05-08 11:42:48

using System;
using System.Diagnostics;
using System.Collections.Generic;
using Antlr.Runtime;
using Stack = System.Collections.Generic.Stack<object>;
using RALROVO.SharkPLC.Compiler.Entities;
using RALROVO.SharkPLC.Compiler.Entities.Variables;
using RALROVO.SharkPLC.Compiler.Entities.Functions;
using RALROVO.SharkPLC.Compiler.Entities.Functions.StandardOs;
using RALROVO.SharkPLC.Compiler.Entities.DataTypes;
using RALROVO.SharkPLC.Compiler.Entities.DataTypes.StandardOs;
using RALROVO.SharkPLC.Compiler.Entities.ProgramOrganizationUnits.FunctionBlocks;
using RALROVO.SharkPLC.Compiler.Entities.ProgramOrganizationUnits.Programs;
using RALROVO.SharkPLC.Compiler.Ast;

using Antlr.Runtime.Tree;


using IANTLR3_UINT32 = System.UInt32;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarParser : Parser
{
    /// <summary>
    /// Parses an optional leading plus or minus followed by an unsigned integer, and returns a tree
    /// plus a decimal value. The value is built as a sign multiplier times the value from
    /// unsignedInteger. For example, "-42" sets data to -1, then multiplies it by 42 to give -42,
    /// while "7" keeps the starting 1 and gives 7. Tree building and value actions run only when
    /// state.backtracking is 0, so during speculative parsing the method only checks that the
    /// tokens match.
    /// </summary>
    [GrammarRule("signedInteger")]
    private STgrammarParser.signedInteger_return signedInteger()
    {
        // The return scope carries Start, Stop, the built Tree and the computed decimal data back
        // to the calling rule.
        STgrammarParser.signedInteger_return retval = new STgrammarParser.signedInteger_return();
        // The first lookahead token is recorded before anything is consumed, so the token
        // boundaries and any error node can span the whole rule.
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken Special_PLUS1 = null;
        IToken Special_MINUS2 = null;
        STgrammarParser.unsignedInteger_return unsignedInteger3 = default(STgrammarParser.unsignedInteger_return);


        object Special_PLUS1_tree=null;
        object Special_MINUS2_tree=null;


        try 
    	{
            // ST.g:56:3: ( ( Special_PLUS | Special_MINUS )? unsignedInteger )
            // ST.g:56:5: ( Special_PLUS | Special_MINUS )? unsignedInteger
            {
            	// A nil root gathers the optional sign token and the integer subtree as a flat
            	// list of siblings; RulePostProcessing later reduces it to a single node when only
            	// one child is present.
            	root_0 = (object)adaptor.Nil();

            	if ( state.backtracking == 0 )
            	{
            	      // Start with a multiplier of +1, so the no-sign and plus-sign cases need no
            	      // further action. Only the minus branch changes it.
            	      retval.data = (Decimal.One);
            	}
            	// ST.g:58:5: ( Special_PLUS | Special_MINUS )?
            	int alt1 = 3;
            	try 
            	{
            	    // One token of lookahead decides the optional part. If the token is neither
            	    // sign, alt1 stays 3 and the switch below matches no case, so no sign is
            	    // consumed.
            	    int LA1_0 = input.LA(1);

            	    if ( (LA1_0 == Special_PLUS) )
            	    {
            	        alt1 = 1;
            	    }
            	    else if ( (LA1_0 == Special_MINUS) )
            	    {
            	        alt1 = 2;
            	    }
            	}
            	finally 
            	{
            	}
            	switch (alt1) 
            	{
            	    case 1 :
            	        // ST.g:60:6: Special_PLUS
            	        {
            	        	// Match consumes the plus token. When a mismatch happens while
            	        	// backtracking, state.failed is set and the partly filled retval is
            	        	// returned at once, so the caller can try another alternative.
            	        	Special_PLUS1=(IToken)Match(input,Special_PLUS,Follow._Special_PLUS_in_signedInteger1819); if (state.failed) return retval;
            	        	if ( state.backtracking == 0 )
            	        	{Special_PLUS1_tree = (object)adaptor.Create(Special_PLUS1);
            	        	adaptor.AddChild(root_0, Special_PLUS1_tree);
            	        	}

            	        }
            	        break;
            	    case 2 :
            	        // ST.g:61:5: Special_MINUS
            	        {
            	        	// The minus token is matched in the same way as the plus. The sign
            	        	// token is consumed before unsignedInteger is called, so that rule
            	        	// only ever sees the digits.
            	        	Special_MINUS2=(IToken)Match(input,Special_MINUS,Follow._Special_MINUS_in_signedInteger1823); if (state.failed) return retval;
            	        	if ( state.backtracking == 0 )
            	        	{Special_MINUS2_tree = (object)adaptor.Create(Special_MINUS2);
            	        	adaptor.AddChild(root_0, Special_MINUS2_tree);
            	        	}
            	        	if ( state.backtracking == 0 )
            	        	{
            	        	      // A minus flips the multiplier to -1. Because the last step
            	        	      // multiplies by it, the sign is applied exactly once.
            	        	      retval.data = (Decimal.MinusOne);
            	        	}

            	        }
            	        break;

            	}

            	// The follow set is pushed so that error recovery inside unsignedInteger knows
            	// which tokens may come after this rule. It is popped right after the call.
            	PushFollow(Follow._unsignedInteger_in_signedInteger1831);
            	unsignedInteger3 = unsignedInteger();
            	PopFollow();
            	// A failed sub-rule during backtracking is passed up without building anything,
            	// which keeps the speculative pass free of side effects.
            	if (state.failed) return retval;
            	if ( state.backtracking == 0 )
            	{
            	  adaptor.AddChild(root_0, unsignedInteger3.Tree);
            	}
            	if ( state.backtracking == 0 )
            	{
            	      // The sign multiplier times the integer value. If unsignedInteger3 were null
            	      // the product would be 0. For example, "+15" gives 1 times 15, which is 15.
            	      retval.data = (retval.data * ((unsignedInteger3 != null) ? unsignedInteger3.data : default(decimal)));
            	}
            }

            // LT(-1) is the last token consumed, so Start through Stop covers exactly the tokens
            // of this rule.
            retval.Stop = input.LT(-1);

            if ( (state.backtracking==0) )
            {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
        }

            catch (RecognitionException re)
            {
            	// A recognition error is reported and the input is resynchronised. The rule then
            	// returns an error node spanning from Start to the last consumed token instead of
            	// throwing, so parsing can go on.
            	ReportError(re);
            	Recover(input,re);
    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

            }

        finally 
    	{
        }
        // On every path, including an early failure while backtracking, the caller gets this scope
        // and has to check state.failed itself.
        return retval;
    }

    // $ANTLR end "signedInteger"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_dateTime() {}
    /// <summary>
    /// Empty virtual hook for leaving the rule. The Conditional attribute drops its call sites from
    /// builds that do not define ANTLR_TRACE, and a subclass may override it to trace parsing.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void  LeaveRule_dateTime() {}
    // $ANTLR start "dateTime"
    // ST.g:66:1: dateTime returns [string[] typename, decimal data] : ( Literal_DATE_AND_TIME | Literal_DATE | Literal_TIME_OF_DAY | Literal_LDATE_AND_TIME | Literal_LDATE | Literal_LTIME_OF_DAY );
    [GrammarRule("dateTime")]
    private STgrammarParser.dateTime_return dateTime()
    {
        // Parses one date or time-of-day literal token of six kinds. It returns a one-element
        // type-name array picked by the token kind, together with the token text parsed as a
        // decimal.
        STgrammarParser.dateTime_return retval = new STgrammarParser.dateTime_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken Literal_DATE_AND_TIME4 = null;
        IToken Literal_DATE5 = null;
        IToken Literal_TIME_OF_DAY6 = null;
        IToken Literal_LDATE_AND_TIME7 = null;
        IToken Literal_LDATE8 = null;
        IToken Literal_LTIME_OF_DAY9 = null;

        object Literal_DATE_AND_TIME4_tree=null;
        object Literal_DATE5_tree=null;
        object Literal_TIME_OF_DAY6_tree=null;
        object Literal_LDATE_AND_TIME7_tree=null;
        object Literal_LDATE8_tree=null;
        object Literal_LTIME_OF_DAY9_tree=null;

         // Each matching branch below overwrites val with the token text before the parse, and a
         // non-matching token throws first, so this starting value is not what gets parsed on the
         // normal path.
         var val = "0";//for first rule 00:00 first hours the first rule is verified. 
        try 
    	{
            // ST.g:69:3: ( Literal_DATE_AND_TIME | Literal_DATE | Literal_TIME_OF_DAY | Literal_LDATE_AND_TIME | Literal_LDATE | Literal_LTIME_OF_DAY )
            int alt2 = 6;
            try 
            {
                // The kind of the next token alone selects the branch. Each of the six literal
                // token types maps to its own alternative number.
                switch ( input.LA(1) )
                {
                case Literal_DATE_AND_TIME:
                    alt2 = 1;
                    break;
                case Literal_DATE:
                    alt2 = 2;
                    break;
                case Literal_TIME_OF_DAY:
                    alt2 = 3;
                    break;
                case Literal_LDATE_AND_TIME:
                    alt2 = 4;
                    break;
                case Literal_LDATE:
                    alt2 = 5;
                    break;
                case Literal_LTIME_OF_DAY:
                    alt2 = 6;
                    break;
                default:
                    {
                        // While backtracking, an unexpected token only marks failure and returns,
                        // so the caller can try another path without any error being reported.
                        if ( state.backtracking > 0 ) {state.failed = true; return retval;}
                        NoViableAltException nvae_d2s0 =
                            new NoViableAltException("", 16, 0, input);

                        // Outside backtracking the exception goes to the RecognitionException
                        // handler below, which reports it and builds an error node.
                        throw nvae_d2s0;
                    }
                }
            }
            finally 
            {
            }
            switch (alt2) 
            {
                case 1 :
                    // ST.g:69:5: Literal_DATE_AND_TIME
                    {
                    	// Each branch makes its own nil root because only one alternative runs,
                    	// and the single token node added to it becomes the rule's tree.
                    	root_0 = (object)adaptor.Nil();

                    	// Match consumes the token. During backtracking a mismatch sets
                    	// state.failed and returns early. Here that cannot happen after a
                    	// successful lookahead, but the check is kept.
                    	Literal_DATE_AND_TIME4=(IToken)Match(input,Literal_DATE_AND_TIME,Follow._Literal_DATE_AND_TIME_in_dateTime1862); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_DATE_AND_TIME4_tree = (object)adaptor.Create(Literal_DATE_AND_TIME4);
                    	adaptor.AddChild(root_0, Literal_DATE_AND_TIME4_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // The type name is a single-element string array, the same shape every
                    	 // branch returns. The raw token text is kept for the numeric parse after
                    	 // the switch.
                    	 retval.typename = (new[]{"dt" }); val = (Literal_DATE_AND_TIME4!=null?Literal_DATE_AND_TIME4.Text:null);
                    	}
                    }
                    break;
                case 2 :
                    // ST.g:70:5: Literal_DATE
                    {
                    	root_0 = (object)adaptor.Nil();

                    	Literal_DATE5=(IToken)Match(input,Literal_DATE,Follow._Literal_DATE_in_dateTime1872); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_DATE5_tree = (object)adaptor.Create(Literal_DATE5);
                    	adaptor.AddChild(root_0, Literal_DATE5_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // The same pattern as the first branch, with a different type-name string
                    	 // and the text of the DATE token.
                    	 retval.typename = (new[]{"date" }); val = (Literal_DATE5!=null?Literal_DATE5.Text:null);
                    	}
                    }
                    break;
                case 3 :
                    // ST.g:71:5: Literal_TIME_OF_DAY
                    {
                    	root_0 = (object)adaptor.Nil();

                    	Literal_TIME_OF_DAY6=(IToken)Match(input,Literal_TIME_OF_DAY,Follow._Literal_TIME_OF_DAY_in_dateTime1883); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_TIME_OF_DAY6_tree = (object)adaptor.Create(Literal_TIME_OF_DAY6);
                    	adaptor.AddChild(root_0, Literal_TIME_OF_DAY6_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // The time-of-day branch records its own type name and keeps the token
                    	 // text for parsing.
                    	 retval.typename = (new[]{"tod" });val = (Literal_TIME_OF_DAY6!=null?Literal_TIME_OF_DAY6.Text:null);
                    	}
                    }
                    break;
                case 4 :
                    // ST.g:72:5: Literal_LDATE_AND_TIME
                    {
                    	root_0 = (object)adaptor.Nil();

                    	Literal_LDATE_AND_TIME7=(IToken)Match(input,Literal_LDATE_AND_TIME,Follow._Literal_LDATE_AND_TIME_in_dateTime1893); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_LDATE_AND_TIME7_tree = (object)adaptor.Create(Literal_LDATE_AND_TIME7);
                    	adaptor.AddChild(root_0, Literal_LDATE_AND_TIME7_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // The long date-and-time variant gets its own type name, and the text is
                    	 // handled the same way as in the other branches.
                    	 retval.typename = (new[]{"ldt" }); val = (Literal_LDATE_AND_TIME7!=null?Literal_LDATE_AND_TIME7.Text:null);
                    	}
                    }
                    break;
                case 5 :
                    // ST.g:73:5: Literal_LDATE
                    {
                    	root_0 = (object)adaptor.Nil();

                    	Literal_LDATE8=(IToken)Match(input,Literal_LDATE,Follow._Literal_LDATE_in_dateTime1903); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_LDATE8_tree = (object)adaptor.Create(Literal_LDATE8);
                    	adaptor.AddChild(root_0, Literal_LDATE8_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // The long date variant follows the same pattern: type name set, token
                    	 // text kept in val.
                    	 retval.typename = (new[]{"ldate"}); val = (Literal_LDATE8!=null?Literal_LDATE8.Text:null);
                    	}
                    }
                    break;
                case 6 :
                    // ST.g:74:5: Literal_LTIME_OF_DAY
                    {
                    	root_0 = (object)adaptor.Nil();

                    	Literal_LTIME_OF_DAY9=(IToken)Match(input,Literal_LTIME_OF_DAY,Follow._Literal_LTIME_OF_DAY_in_dateTime1914); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_LTIME_OF_DAY9_tree = (object)adaptor.Create(Literal_LTIME_OF_DAY9);
                    	adaptor.AddChild(root_0, Literal_LTIME_OF_DAY9_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // The long time-of-day variant also fills val, so all six branches lead
                    	 // to the shared parse below.
                    	 retval.typename = (new[]{"ltod"}); val = (Literal_LTIME_OF_DAY9!=null?Literal_LTIME_OF_DAY9.Text:null);
                    	}

                    }
                    break;

            }
            if ( state.backtracking == 0 )
            {

                  // The token text is parsed with the invariant culture, so "." is always the
                  // decimal separator no matter what locale the machine uses. The text has to be
                  // something decimal.Parse accepts, and a FormatException is not a
                  // RecognitionException, so it leaves this method.
                  retval.data = (decimal.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
                  
            }

            // Stop marks the last consumed token, which is the single literal matched above.
            retval.Stop = input.LT(-1);

            if ( (state.backtracking==0) )
            {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	// Token boundaries are stamped onto the finished tree so that later stages can map
            	// nodes back to source positions.
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
        }

            catch (RecognitionException re)
            {
            	ReportError(re);
            	Recover(input,re);
    // On a recognition error the returned tree is an error node. In that case typename and data
    // stay at whatever was set before the failure.
    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

            }

        finally 
    	{
        }
        return retval;
    }

    // $ANTLR end "dateTime"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_duration() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void  LeaveRule_duration() {}
    // $ANTLR start "duration"
    // ST.g:78:1: duration returns [string[] typename, decimal data] : ( Literal_DURATION | Literal_LDURATION );
    [GrammarRule("duration")]
    private STgrammarParser.duration_return duration()
    {
        // Parses a duration literal, either the normal kind or the long kind. It returns a type
        // name and the token text as a decimal, in the same shape as dateTime.
        STgrammarParser.duration_return retval = new STgrammarParser.duration_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken Literal_DURATION10 = null;
        IToken Literal_LDURATION11 = null;

        object Literal_DURATION10_tree=null;
        object Literal_LDURATION11_tree=null;

        try 
    	{
            // ST.g:79:3: ( Literal_DURATION | Literal_LDURATION )
            int alt3 = 2;
            // A single lookahead token picks the alternative. Anything other than the two duration
            // token types is a no-viable-alternative error.
            int LA3_0 = input.LA(1);

            if ( (LA3_0 == Literal_DURATION) )
            {
                alt3 = 1;
            }
            else if ( (LA3_0 == Literal_LDURATION) )
            {
                alt3 = 2;
            }
            else 
            {
                // While backtracking, failure is signalled through state.failed instead of an
                // exception.
                if ( state.backtracking > 0 ) {state.failed = true; return retval;}
                NoViableAltException nvae_d3s0 =
                    new NoViableAltException("", 17, 0, input);

                throw nvae_d3s0;
            }
            switch (alt3) 
            {
                case 1 :
                    // ST.g:79:5: Literal_DURATION
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// Matching sets Literal_DURATION10, and the other token variable stays
                    	// null. The value parse after the switch relies on that to choose which
                    	// text to read.
                    	Literal_DURATION10=(IToken)Match(input,Literal_DURATION,Follow._Literal_DURATION_in_duration1945); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_DURATION10_tree = (object)adaptor.Create(Literal_DURATION10);
                    	adaptor.AddChild(root_0, Literal_DURATION10_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // Only the type name is set here. Unlike dateTime, the text is taken
                    	 // straight from the matched token later rather than through a shared
                    	 // variable.
                    	 retval.typename = (new[]{"time" });
                    	}

                    }
                    break;
                case 2 :
                    // ST.g:80:5: Literal_LDURATION
                    {
                    	root_0 = (object)adaptor.Nil();

                    	// In the long-duration branch only Literal_LDURATION11 becomes non-null,
                    	// which is what the parse below falls through to.
                    	Literal_LDURATION11=(IToken)Match(input,Literal_LDURATION,Follow._Literal_LDURATION_in_duration1955); if (state.failed) return retval;
                    	if ( state.backtracking == 0 )
                    	{Literal_LDURATION11_tree = (object)adaptor.Create(Literal_LDURATION11);
                    	adaptor.AddChild(root_0, Literal_LDURATION11_tree);
                    	}
                    	if ( state.backtracking == 0 )
                    	{
                    	 // The long-duration type name comes back as a one-element array, like
                    	 // every other literal rule.
                    	 retval.typename = (new[]{"ltime"});
                    	}

                    }
                    break;

            }
            if ( state.backtracking == 0 )
            {
                  // The text of whichever token was matched is parsed with the invariant culture.
                  // The normal-duration token is checked first and the long one is used only when
                  // the first is null. The text must be decimal-parsable, or a FormatException
                  // escapes the rule.
                  retval.data = ((decimal.Parse((Literal_DURATION10!=null?Literal_DURATION10.Text:(Literal_LDURATION11!=null?Literal_LDURATION11.Text:null)), System.Globalization.CultureInfo.InvariantCulture)));
            }

            // Stop is the single duration token consumed, so the rule spans exactly one token.
            retval.Stop = input.LT(-1);

            if ( (state.backtracking==0) )
            {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
        }

            catch (RecognitionException re)
            {
            	ReportError(re);
            	Recover(input,re);
    // On a recognition error the rule returns an error node and does not throw, as the other
    // literal rules do.
    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

            }

        finally 
    	{
        }
        return retval;
    }

    // $ANTLR end "duration"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_characterString() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void  LeaveRule_characterString() {}
    // $ANTLR start "characterString"
    // ST.g:84:1: characterString returns [string[] typename, string data] : Literal_CHARACTER_STRING ;
    [GrammarRule("characterString")]
    private STgrammarParser.characterString_return characterString()
    {
        // Matches exactly one character-string token and returns the type name "string" with the
        // token text as the data, left unparsed.
        STgrammarParser.characterString_return retval = new STgrammarParser.characterString_return();
        retval.Start = input.LT(1);

        object root_0 = null;

        IToken Literal_CHARACTER_STRING12 = null;

        object Literal_CHARACTER_STRING12_tree=null;

        try 
    	{
            // ST.g:85:3: ( Literal_CHARACTER_STRING )
            // ST.g:86:6: Literal_CHARACTER_STRING
            {
            	root_0 = (object)adaptor.Nil();

            	// This is the only alternative, so no lookahead decision is made. A wrong token
            	// type raises a RecognitionException outside backtracking, or sets state.failed
            	// inside it.
            	Literal_CHARACTER_STRING12=(IToken)Match(input,Literal_CHARACTER_STRING,Follow._Literal_CHARACTER_STRING_in_characterString1978); if (state.failed) return retval;
            	if ( state.backtracking == 0 )
            	{Literal_CHARACTER_STRING12_tree = (object)adaptor.Create(Literal_CHARACTER_STRING12);
            	adaptor.AddChild(root_0, Literal_CHARACTER_STRING12_tree);
            	}
            	if ( state.backtracking == 0 )
            	{
            	      retval.typename = (new[]{"string"} );
            		// The data is the token's Text exactly as the lexer produced it. No unescaping
            		// or trimming happens here.
            		retval.data = (Literal_CHARACTER_STRING12!=null?Literal_CHARACTER_STRING12.Text:null);
            	}
            }

            retval.Stop = input.LT(-1);

            if ( (state.backtracking==0) )
            {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	// The finished tree is the single string token node, stamped with its token
            	// boundaries.
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
        }

            catch (RecognitionException re)
            {
            	ReportError(re);
            	Recover(input,re);
    // Errors end in an error node, and in that case data stays null.
    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

            }

        finally 
    	{
        }
        return retval;
    }

    // $ANTLR end "characterString"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_datetimeLiteral() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void  LeaveRule_datetimeLiteral() {}
    // $ANTLR start "datetimeLiteral"
    // ST.g:96:1: datetimeLiteral : ( dateTime ->^( CONSTANT[$dateTime.typename,$dateTime.data] ) | duration ->^( CONSTANT[$duration.typename,$duration.data] ) );
    [GrammarRule("datetimeLiteral")]
    private AstParserRuleReturnScope<object, IToken> datetimeLiteral()
    {
        // Parses a date/time or duration literal and replaces the sub-rule's tree with one
        // constant node that carries the sub-rule's type name and decimal value.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        object root_0 = null;

        STgrammarParser.dateTime_return dateTime13 = default(STgrammarParser.dateTime_return);

        STgrammarParser.duration_return duration14 = default(STgrammarParser.duration_return);

        // These streams collect the sub-rule trees, but the rewrites below never read from them.
        // The resulting tree holds only the new constant node, not the original token node.
        RewriteRuleSubtreeStream stream_duration = new RewriteRuleSubtreeStream(adaptor,"rule duration");
        RewriteRuleSubtreeStream stream_dateTime = new RewriteRuleSubtreeStream(adaptor,"rule dateTime");
        try 
    	{
            // ST.g:97:3: ( dateTime ->^( CONSTANT[$dateTime.typename,$dateTime.data] ) | duration ->^( CONSTANT[$duration.typename,$duration.data] ) )
            int alt4 = 2;
            try 
            {
                int LA4_0 = input.LA(1);

                // The range tests depend on how the token-type constants are numbered. Every token
                // type whose value lies between Literal_DATE and Literal_DATE_AND_TIME, or between
                // Literal_LDATE and Literal_LDATE_AND_TIME, goes to dateTime, so renumbering the
                // tokens changes which ones take this path.
                if ( ((LA4_0 >= Literal_DATE && LA4_0 <= Literal_DATE_AND_TIME) || (LA4_0 >= Literal_LDATE && LA4_0 <= Literal_LDATE_AND_TIME) || LA4_0 == Literal_LTIME_OF_DAY || LA4_0 == Literal_TIME_OF_DAY) )
                {
                    alt4 = 1;
                }
                else if ( (LA4_0 == Literal_DURATION || LA4_0 == Literal_LDURATION) )
                {
                    alt4 = 2;
                }
                else 
                {
                    // An unrecognised token fails quietly while backtracking. Otherwise it throws
                    // and is handled by the recovery code at the end.
                    if ( state.backtracking > 0 ) {state.failed = true; return retval;}
                    NoViableAltException nvae_d4s0 =
                        new NoViableAltException("", 18, 0, input);

                    throw nvae_d4s0;
                }
            }
            finally 
            {
            }
            switch (alt4) 
            {
                case 1 :
                    // ST.g:98:6: dateTime
                    {
                    	PushFollow(Follow._dateTime_in_datetimeLiteral1995);
                    	// dateTime does the matching and the parsing to a decimal. This rule only
                    	// reads typename and data from the scope it returns.
                    	dateTime13 = dateTime();
                    	PopFollow();
                    	// If dateTime failed while backtracking, this rule stops too, so no
                    	// rewrite is attempted on a partial result.
                    	if (state.failed) return retval;
                    	if ( state.backtracking == 0 ) stream_dateTime.Add(dateTime13.Tree);

                    	// AST REWRITE
                    	// elements:          
                    	// token labels:      
                    	// rule labels:       retval
                    	// token list labels: 
                    	// rule list labels:  
                    	// wildcard labels:   
                    	if ( state.backtracking == 0 ) {
                    	// The tree built so far is published before the rewrite, so the retval
                    	// stream can see it. The new root below then replaces it entirely.
                    	retval.Tree = root_0;
                    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? (object)retval.Tree : null);

                    	// A fresh nil root starts the rewritten tree, and the earlier root_0,
                    	// which was still null in this rule, is dropped.
                    	root_0 = (object)adaptor.Nil();

                    	{
                    		// 99:6: ->^( CONSTANT[$dateTime.typename,$dateTime.data] )
                    		{
                    		    // ST.g:100:8: ^( CONSTANT[$dateTime.typename,$dateTime.data] )
                    		    {
                    		    object root_1 = (object)adaptor.Nil();
                    		    // The constant node becomes the root of an otherwise empty
                    		    // subtree. If dateTime13 were null it would get a null type name
                    		    // and a zero value.
                    		    root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT,(dateTime13!=null?dateTime13.typename:null),(dateTime13!=null?dateTime13.data:default(decimal))), root_1);

                    		    adaptor.AddChild(root_0, root_1);
                    		    }

                    		}

                    	    // The rewritten tree is stored. RulePostProcessing below reduces the
                    	    // nil root with its single child to the constant node itself.
                    	    retval.Tree = root_0;
                    	}
                    	}
                    }
                    break;
                case 2 :
                    // ST.g:101:6: duration
                    {
                    	PushFollow(Follow._duration_in_datetimeLiteral2012);
                    	// duration is tried only when the lookahead was a duration token, and the
                    	// decision above already guaranteed that.
                    	duration14 = duration();
                    	PopFollow();
                    	// A failed duration call while backtracking returns at once, in the same
                    	// way as the dateTime branch.
                    	if (state.failed) return retval;
                    	if ( state.backtracking == 0 ) stream_duration.Add(duration14.Tree);

                    	// AST REWRITE
                    	// elements:          
                    	// token labels:      
                    	// rule labels:       retval
                    	// token list labels: 
                    	// rule list labels:  
                    	// wildcard labels:   
                    	if ( state.backtracking == 0 ) {
                    	retval.Tree = root_0;
                    	RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? (object)retval.Tree : null);

                    	// The duration branch builds the same shape of rewrite, on a new nil root.
                    	root_0 = (object)adaptor.Nil();

                    	{
                    		// 102:6: ->^( CONSTANT[$duration.typename,$duration.data] )
                    		{
                    		    // ST.g:103:8: ^( CONSTANT[$duration.typename,$duration.data] )
                    		    {
                    		    object root_1 = (object)adaptor.Nil();
                    		    // The constant node takes the duration's type-name array and its
                    		    // decimal value. The duration token's own node is not kept in the
                    		    // result.
                    		    root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT,(duration14!=null?duration14.typename:null),(duration14!=null?duration14.data:default(decimal))), root_1);

                    		    adaptor.AddChild(root_0, root_1);
                    		    }

                    		}

                    	    // After this assignment the rule's tree is just the constant node. The
                    	    // shared post-processing below runs for both branches.
                    	    retval.Tree = root_0;
                    	}
                    	}
                    }
                    break;

            }
            retval.Stop = input.LT(-1);

            if ( (state.backtracking==0) )
            {	retval.Tree = (object)adaptor.RulePostProcessing(root_0);
            	// Token boundaries come from the literal token that was consumed, so the constant
            	// node still maps back to its place in the source.
            	adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);}
        }

            catch (RecognitionException re)
            {
            	ReportError(re);
            	Recover(input,re);
    // A recognition error gives an error node in place of a constant node, spanning the tokens
    // consumed before the failure.
    retval.Tree = (object)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);

            }

        finally 
    	{
        }
        return retval;
    }

    // $ANTLR end "datetimeLiteral"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_stringLiteral() {}
    [Conditional("ANTLR_TRACE")]
    protected virtual void  LeaveRule_stringLiteral() {}
    // $ANTLR start "stringLiteral"
    // ST.g:108:1: stringLiteral : ( characterString ->^( CONSTANT[$characterString.typename,$characterString.data] ) );
    [GrammarRule("stringLiteral")]
    private AstParserRuleReturnScope<object, IToken> stringLiteral()
    {
        // Wraps a character string in one constant node that carries the type name "string" and
        // the raw text, in the same way datetimeLiteral wraps numeric literals.
        AstParserRuleReturnScope<object, IToken> retval = new AstParserRuleReturnScope<object, IToken>();
        retval.Start = input.LT(1);

        object root_0 = null;

        STgrammarParser.characterString_return characterString15 = default(STgrammarParser.characterString_return);

        RewriteRuleSubtreeStream stream_characterString = new RewriteRuleSubtreeStream(adaptor,"rule characterString");
        try 
    	{
            // ST.g:109:3: ( ( characterString ->^( CONSTANT[$characterString.typename,$characterString.data] ) ) )
            // ST.g:110:6: ( characterString ->^( CONSTANT[$characterString.typename,$characterString.data] ) )
            {
            	// ST.g:110:6: ( characterString ->^( CONSTANT[$characterString.typename,$characterString.data] ) )
            	// ST.g:111:9: characterString
            	{
            		PushFollow(Follow._characterString_in_stringLiteral2036);
            		characterString15 = characterString();
            		PopFollow();
            		// A failed characterString call while backtracking stops this rule before any
            		// tree work is done.
            		if (state.failed) return retval;
            		// The sub-rule tree is collected here, but the rewrite below builds a new node
            		// and does not take it from this stream.
            		if ( state.backtracking == 0 ) stream_characterString.Add(characterString15.Tree);

            		// AST REWRITE
            		// elements:          
            		// token labels:      
            		// rule labels:       retval
            		// token list labels: 
            		// rule list labels:  
            		// wildcard labels:   
            		if ( state.backtracking == 0 ) {
            		retval.Tree = root_0;
            		RewriteRuleSubtreeStream stream_retval = new RewriteRuleSubtreeStream(adaptor, "rule retval", retval!=null ? (object)retval.Tree : null);

            		root_0 = (object)adaptor.Nil();

            		{
            			// 112:9: ->^( CONSTANT[$characterString.typename,$characterString.data] )
            			{
            			    // ST.g:113:11: ^( CONSTANT[$characterString.typename,$characterString.data] )
            			    {
            			    object root_1 = (object)adaptor.Nil();
            			    // This uses the string overload of the constant node, with the text as
            			    // data. If characterString15 were null the data would be null.
            			    root_1 = (object)adaptor.BecomeRoot((object)new ConstantNode(CONSTANT,(characterString15!=null?characterString15.typename:null),(characterString15!=null?characterString15.data:default(string))), root_1);

            			    adaptor.AddChild(root_0, root_1);
            			    }

            			}

            		    // The rule's tree becomes the nil root holding the single constant node,
            		    // which post-processing reduces to that node.
            		    retval.Tree = root_0;
            		}
            		}
            	}
            }

            // Stop is the string token that was consumed, so the tree boundaries cover just that
            // one token.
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
        // The scope is returned on every path. Callers check state.failed to tell a backtracking
        // failure apart from a real result.
        return retval;
    }

    // $ANTLR end "stringLiteral"

    [Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_bitstringLiteral() {}
    /// <summary>
    /// Empty trace hook for leaving the rule. It is removed from call sites unless ANTLR_TRACE is
    /// defined, and it can be overridden in a subclass.
    /// </summary>
    [Conditional("ANTLR_TRACE")]
    protected virtual void  LeaveRule_bitstringLiteral() {}
}
}
