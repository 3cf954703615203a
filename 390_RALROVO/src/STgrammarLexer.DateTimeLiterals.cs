/*
 * Lexes three date/time literal tokens: time of day, date and time, and date. Each lexer method
 * first picks its prefix (a short form through Match or a keyword rule) from the next two input
 * characters. It then requires mSpecial_HASH and fills string fields through mTIME and/or mDATE by
 * ref. The error flag is shared with those helpers, and a missing date/time separator also sets
 * it. Outside backtracking, the method reports that flag and replaces the token Text with the
 * result of a TimeConversions call.
 */
#pragma warning disable 168, 219
#pragma warning disable 162

using System;
using System.Collections.Generic;
using Antlr.Runtime;
using Hashtable = System.Collections.Generic.Dictionary<object, object>;



using System.Diagnostics;
using RALROVO.SharkPLC.Compiler.Resources;
using RALROVO.SharkPLC.Compiler.FrontendHelpers;

using RALROVO.SharkPLC.Compiler.Code;
using RALROVO.SharkPLC.Compiler.Frontend;


namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarLexer : Lexer 
{

    /// <summary>
    /// Calls to this hook and its Leave counterpart are dropped by the C# compiler unless the
    /// ANTLR_TRACE symbol is defined, so by default the trace hooks cost nothing.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Literal_TIME_OF_DAY() {}

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Literal_TIME_OF_DAY() {}

    // $ANTLR start "Literal_TIME_OF_DAY"
    [GrammarRule("Literal_TIME_OF_DAY")]
    private void mLiteral_TIME_OF_DAY()
    {
        // The Enter calls here are paired with TraceOut, LeaveRule and the Leave hook in the
        // finally block, so they stay balanced on every early return or thrown exception.
        try { EnterRule_Literal_TIME_OF_DAY();
            EnterRule("Literal_TIME_OF_DAY", 15);
            TraceIn("Literal_TIME_OF_DAY", 15);
            { int _type = Literal_TIME_OF_DAY;
            int _channel = DefaultTokenChannel;


            // The fields start at "0" and are passed by ref to mTIME, so whatever mTIME leaves in
            // them reaches TimeConversions.ToTicks.
            string hval="0";
            string mval="0";
            string sval="0";

            // Assigned before any input is consumed, so it already holds this literal's
            // description while the prefix, hash and time parts are matched.
            ActiveTokenErrorDesc = ErrorMessages.Lexer_TodLit;

            // Shared with mTIME through ref. It can only be raised here, and it is read once after
            // matching to decide whether to report an invalid format.
            bool error = false;



            {
            {
            // alt8 is chosen by two characters of lookahead: the first must match one value, then
            // the second selects the short Match("tod") form (alt 1) or the keyword rule (alt 2).
            int alt8 = 2;
            int LA8_0 = input.LA(1);

            if ( (LA8_0 == 116) )
            {
                int LA8_1 = input.LA(2);

                if ( (LA8_1 == 111) )
                {
                    alt8 = 1;
                }
                else if ( (LA8_1 == 105) )
                {
                    alt8 = 2;
                }
                else 
                {
                    // During backtracking, a failure only sets state.failed and returns, so the
                    // caller can try another path. Outside backtracking it throws.
                    if (state.backtracking > 0) {state.failed = true; return ;}
                    NoViableAltException nvae =
                        new NoViableAltException("", 92, 1, input);

                    throw nvae;
                }
            }
            else
            {
                if (state.backtracking > 0) {state.failed = true; return ;}
                NoViableAltException nvae =
                    new NoViableAltException("", 92, 0, input);

                throw nvae;
            }
            // Both branches consume only the prefix. The hash and the time fields follow for
            // either one.
            switch (alt8) 
            {
                case 1 :
                    {
                    Match("tod"); if (state.failed) return ;

                    }
                    break;
                case 2 :
                    {
                    mKeyword_TIME_OF_DAY(); if (state.failed) return ;

                    }
                    break;

            }


            }

            // Every mX call is followed by a state.failed check, so a speculative failure unwinds
            // at once without running later steps.
            mSpecial_HASH(); if (state.failed) return ;
            mTIME(ref hval, ref mval, ref sval, ref error); if (state.failed) return ;

            }

            // The action runs only when not backtracking, so trial matches never report errors or
            // change Text.
            if ( state.backtracking == 0 )
            {

                              // The error is reported, but the token is still produced, and Text
                              // is still set from whatever hval, mval and sval hold.
                              if (error) ReportError(ErrorMessages.Lexer_TodLit_InvalidFormat);
                              // Text is overwritten with the converted value, so later stages see
                              // the TimeConversions result and not the source characters.
                              Text = TimeConversions.ToTicks(this, hval, mval, sval);
                              
            }

            // Copying the type and channel into state makes this rule's token type the one that is
            // emitted.
            state.type = _type;
            state.channel = _channel;
            }
        }
        finally { TraceOut("Literal_TIME_OF_DAY", 15);
            LeaveRule("Literal_TIME_OF_DAY", 15);
            LeaveRule_Literal_TIME_OF_DAY(); }
    }
    // $ANTLR end "Literal_TIME_OF_DAY"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Literal_DATE_AND_TIME() {}

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Literal_DATE_AND_TIME() {}

    // $ANTLR start "Literal_DATE_AND_TIME"
    [GrammarRule("Literal_DATE_AND_TIME")]
    private void mLiteral_DATE_AND_TIME()
    {
        // Rule index 16 is passed to both EnterRule and LeaveRule. These two must stay equal, as
        // 15 does for the time-of-day rule.
        try { EnterRule_Literal_DATE_AND_TIME();
            EnterRule("Literal_DATE_AND_TIME", 16);
            TraceIn("Literal_DATE_AND_TIME", 16);
            { int _type = Literal_DATE_AND_TIME;
            int _channel = DefaultTokenChannel;

            // There are six fields, all defaulting to "0". mDATE fills yval, mval and dval, and
            // mTIME fills hval, mnval and sval. The minutes field is mnval, to keep it apart from
            // the month field mval.
            string yval="0";
            string mval="0";
            string dval="0";
            string hval="0";
            string mnval="0";
            string sval="0";



            ActiveTokenErrorDesc = ErrorMessages.Lexer_DtLit;
            bool error = false;


            {
            {
            // Same two-character decision as the time-of-day rule: the first character must match,
            // and the second picks the short Match("dt") form or the keyword rule.
            int alt9 = 2;
            int LA9_0 = input.LA(1);

            if ( (LA9_0 == 100) )
            {
                int LA9_1 = input.LA(2);

                if ( (LA9_1 == 116) )
                {
                    alt9 = 1;
                }
                else if ( (LA9_1 == 97) )
                {
                    alt9 = 2;
                }
                else 
                {
                    if (state.backtracking > 0) {state.failed = true; return ;}
                    NoViableAltException nvae =
                        new NoViableAltException("", 93, 1, input);

                    throw nvae;
                }
            }
            else
            {
                if (state.backtracking > 0) {state.failed = true; return ;}
                NoViableAltException nvae =
                    new NoViableAltException("", 93, 0, input);

                throw nvae;
            }
            switch (alt9) 
            {
                case 1 :
                    {
                    Match("dt"); if (state.failed) return ;

                    }
                    break;
                case 2 :
                    {
                    mKeyword_DATE_AND_TIME(); if (state.failed) return ;

                    }
                    break;

            }


            }

            mSpecial_HASH(); if (state.failed) return ;
            // mDATE may set error. That value then steers whether the time part is attempted at
            // all.
            mDATE(ref yval, ref mval, ref dval, ref error); if (state.failed) return ;
            // When error is false, both branches pick alt 1, so a FUNCINVOCATION lookahead makes
            // no difference here. Only a true error gives alt 2, which skips the time part
            // entirely.
            int alt10 = 2;
            int LA10_0 = input.LA(1);

            if ( (LA10_0 == FUNCINVOCATION) && (!error) )
            {
                alt10 = 1;
            }
            else if ( (!error) )
            {
                alt10 = 1;
            }
            else 
            {
                alt10 = 2;
            }
            switch (alt10) 
            {
                case 1 :
                    {
                    // This re-checks the same predicate that chose alt 1. It fails only if error
                    // somehow changed, and then it fails quietly during backtracking or throws
                    // otherwise.
                    if ( !((!error)) ) 
                    {
                        if (state.backtracking > 0) {state.failed = true; return ;}
                        throw new FailedPredicateException(input, "Literal_DATE_AND_TIME", "!error");
                    }
                    int altTimePart = 2;
                    int LATimePart_0 = input.LA(1);

                    // The time part is entered only when the next character equals FUNCINVOCATION.
                    // Anything else leads to alt 2 below.
                    if ( (LATimePart_0 == FUNCINVOCATION) )
                    {
                        altTimePart = 1;
                    }
                    switch (altTimePart) 
                    {
                        case 1 :
                            {
                            // The separator is consumed before mTIME, which then fills hval, mnval
                            // and sval and may set error.
                            Match(FUNCINVOCATION); if (state.failed) return ;
                            mTIME(ref hval, ref mnval, ref sval, ref error); if (state.failed) return ;

                            }
                            break;
                        case 2 :
                            {
                            // A date with no separator is still accepted as a token, but error is
                            // raised so the invalid-format message is reported. This happens only
                            // outside backtracking.
                            if ( state.backtracking == 0 )
                            {
                               error = true; 
                            }

                            }
                            break;

                    }

                    }
                    break;
                case 2 :
                    break;

            }


            }

            if ( state.backtracking == 0 )
            {

                             if (error) ReportError(ErrorMessages.Lexer_DtLit_InvalidFormat);
                             // All six fields go to ToTicks. Any part that was never parsed keeps
                             // its "0" default, for example the time fields after a date error.
                             Text = TimeConversions.ToTicks(this, yval, mval, dval, hval, mnval, sval);
                             
            }

            state.type = _type;
            state.channel = _channel;
            }
        }
        finally { TraceOut("Literal_DATE_AND_TIME", 16);
            LeaveRule("Literal_DATE_AND_TIME", 16);
            LeaveRule_Literal_DATE_AND_TIME(); }
    }
    // $ANTLR end "Literal_DATE_AND_TIME"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Literal_DATE() {}

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Literal_DATE() {}

    // $ANTLR start "Literal_DATE"
    [GrammarRule("Literal_DATE")]
    private void mLiteral_DATE()
    {
        try { EnterRule_Literal_DATE();
            EnterRule("Literal_DATE", 17);
            TraceIn("Literal_DATE", 17);
            { int _type = Literal_DATE;
            int _channel = DefaultTokenChannel;

            // The date fields start at "1", unlike the other rules' "0". ToTicksDate therefore
            // receives "1" for any field mDATE leaves unchanged.
            string yval = "1";
            string mval = "1";
            string dval = "1";



            ActiveTokenErrorDesc = ErrorMessages.Lexer_DateLit;
            bool error = false;


            {
            {
            // Here alt 1 is the single-character Match(100) form, picked when the second character
            // is the one tested against 35. Alt 2, the keyword rule, is picked by the other tested
            // value.
            int alt11 = 2;
            int LA11_0 = input.LA(1);

            if ( (LA11_0 == 100) )
            {
                int LA11_1 = input.LA(2);

                if ( (LA11_1 == 97) )
                {
                    alt11 = 2;
                }
                else if ( (LA11_1 == 35) )
                {
                    alt11 = 1;
                }
                else 
                {
                    if (state.backtracking > 0) {state.failed = true; return ;}
                    NoViableAltException nvae =
                        new NoViableAltException("", 96, 1, input);

                    throw nvae;
                }
            }
            else
            {
                if (state.backtracking > 0) {state.failed = true; return ;}
                NoViableAltException nvae =
                    new NoViableAltException("", 96, 0, input);

                throw nvae;
            }
            switch (alt11) 
            {
                case 1 :
                    {
                    Match(100); if (state.failed) return ;

                    }
                    break;
                case 2 :
                    {
                    mKeyword_DATE(); if (state.failed) return ;

                    }
                    break;

            }


            }

            mSpecial_HASH(); if (state.failed) return ;
            // No time part follows. The rule ends after the date fields.
            mDATE(ref yval, ref mval, ref dval, ref error); if (state.failed) return ;

            }

            if ( state.backtracking == 0 )
            {

                             if (error) ReportError(ErrorMessages.Lexer_DateLit_InvalidFormat);
                             // ToTicksDate takes only year, month and day, unlike the six-argument
                             // ToTicks.
                             Text = TimeConversions.ToTicksDate(this, yval, mval, dval);
                             
            }

            state.type = _type;
            state.channel = _channel;
            }
        }
        finally { TraceOut("Literal_DATE", 17);
            LeaveRule("Literal_DATE", 17);
            LeaveRule_Literal_DATE(); }
    }
    // $ANTLR end "Literal_DATE"

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Literal_LDURATION() {}

    /// <summary>
    /// Only the trace hooks for the long-duration rule appear in this part of the class.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Literal_LDURATION() {}
}
}
