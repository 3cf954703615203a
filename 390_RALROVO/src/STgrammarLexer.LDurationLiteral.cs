/*
 * Lexes one long-duration literal and replaces the token's text with the value returned by
 * ST_LN.ToTicks. The rule first needs a prefix, either the literal "lt" or the mKeyword_LTIME
 * rule, chosen by up to three symbols of lookahead, then mSpecial_HASH and an optional sign. After
 * that, dfa160 picks which unit sub-rule the body starts with. Unit sub-rules run in a fixed
 * descending chain, and each one fills the seven string locals passed by ref, all of which start
 * as "0". A bare number, or a number left over after the last unit, goes only into dys and marks
 * the literal invalid. The sign, the invalid flag, the error report and the Text assignment only
 * take effect when state.backtracking is zero.
 */
using Antlr.Runtime;

using RALROVO.SharkPLC.Compiler.Resources;

using ST_LN = RALROVO.SharkPLC.Compiler.FrontendHelpers.LTimeConversions;

namespace RALROVO.SharkPLC.Compiler {
	public partial class STgrammarLexer : Lexer {

		// $ANTLR start "Literal_LDURATION"
		[GrammarRule("Literal_LDURATION")]
		private void mLiteral_LDURATION()
		{
    		// The finally block is empty, so an exception thrown by any sub-rule or by the prefix
    		// lookahead leaves this method unchanged and reaches the caller.
    		try
    		{
			// The token type and channel are stored in state at the very end, so a rule that
			// returns early on state.failed never publishes them.
			int _type = Literal_LDURATION;
			// DefaultTokenChannel makes the finished token visible to the parser rather than
			// hidden on another channel.
			int _channel = DefaultTokenChannel;

			// This is set only by the sign branch further down and is otherwise passed to
			// ST_LN.ToTicks as false.
			bool neg = false;
			// The seven strings all start as "0", so a component the input never fills is still
			// handed to ST_LN.ToTicks as "0". With input that has only an mHOURS part, every
			// string except those mHOURS writes stays "0".
			string dys = "0"; string hms = "0"; string hhs = "0"; string hss = "0"; string mis = "0";
			// Only mMICROSECONDS and mNANOSECONDS receive mss and nss by ref. Every other unit
			// rule gets just the first five strings, and the number rules get only dys.
			string mss = "0"; string nss = "0";
		    
		    // ActiveTokenErrorDesc is assigned before any input is matched, so it already holds
		    // this message when the first lookahead or Match call runs.
		    ActiveTokenErrorDesc = ErrorMessages.Lexer_TimeLit;
		    // This flag records a bare or trailing number, or an empty body. Scanning does not
		    // stop when it is set; it only triggers ReportError once the whole literal has been
		    // consumed.
		    bool is_invalid = false;
			
			// parse optional L, LT, LTIME specifier
			int alt2 = 2;
			// The first lookahead symbol must equal Keyword_FALSE. Any other symbol ends the rule
			// here, either as a silent failure while backtracking or as a NoViableAltException.
			if (input.LA(1) == Keyword_FALSE)
			{
			    // Only after the second symbol equals Keyword_IMPLEMENTS does the third symbol
			    // decide between the two prefix forms.
			    if (input.LA(2) == Keyword_IMPLEMENTS)
			    {
			        // If the third symbol is Keyword_END_WHILE, the rule uses mKeyword_LTIME (alt2
			        // = 2). If it is EXPPREFIX, the rule matches the two-character "lt" (alt2 =
			        // 1). Nothing has been consumed yet, because LA only peeks.
			        int LA2_3 = input.LA(3);
			        if (LA2_3 == Keyword_END_WHILE)
			        {
			            alt2 = 2;
			        }
			        else if (LA2_3 == EXPPREFIX)
			        {
			            alt2 = 1;
			        }
			        else
			        {
			            // While backtracking, a mismatch sets state.failed and returns without
			            // throwing, so the enclosing speculative attempt can try something else.
			            if (state.backtracking>0) {state.failed = true; return ;}
			            // The last constructor argument records which lookahead step gave up: 2
			            // means the third symbol matched neither expected value.
			            throw new NoViableAltException("", Keyword_END_PROGRAM, 2, input);
			        }
			    }
			    else
			    {
			        // Here the second symbol was not Keyword_IMPLEMENTS, so the failure is
			        // reported with the value 1.
			        if (state.backtracking>0) {state.failed = true; return ;}
			        throw new NoViableAltException("", Keyword_END_PROGRAM, 1, input);
			    }
			}
			else
			{
			    // Here the very first symbol was not Keyword_FALSE, so the value 0 is reported.
			    if (state.backtracking>0) {state.failed = true; return ;}
			    throw new NoViableAltException("", Keyword_END_PROGRAM, 0, input);
			}

			// alt2 is always 1 or 2 when this line is reached, because every other path above has
			// already returned or thrown.
			switch ( alt2 )
			{
			   	case 1 :
			   	    // Keyword_LT
			   	    {
			   	    // Match consumes the literal string "lt" one character at a time. On a
			   	    // mismatch while backtracking it sets state.failed, which the next line
			   	    // checks.
			   	    Match("lt");
			   	    if (state.failed)  { return ; }
			   	    }
			   	    break;
			   	case 2 :
			   	    // Keyword_LTIME
			   	    {
			   	    // The longer prefix is handled by its own rule. The state.failed check that
			   	    // follows stops this rule if mKeyword_LTIME failed during a speculative match.
			   	    mKeyword_LTIME();
			   	    if (state.failed)  { return ; }
			   	    }
			   	    break;
			}

			// mSpecial_HASH must follow the prefix directly. There is no alternative here, so a
			// failure simply propagates.
			mSpecial_HASH();
			if (state.failed)
			    return ;

		    // parse optional sign
		    int alt3 = 2;
		    // A single FUNCTIONBLOCK-free check on LA(1) decides the sign: only the
		    // FUNCTIONINVOCATION symbol counts, and when it is absent nothing is consumed and neg
		    // stays false.
		    if (input.LA(1) == FUNCINVOCATION)
		    {
		        alt3 = 1;
		    }
			switch ( alt3 )
			{
			   	case 1 :
			   	    {
			   	    // The sign symbol is consumed even while backtracking so that the input
			   	    // position matches a real run. Only the neg assignment below is skipped.
			   	    Match(FUNCINVOCATION);
			   	    if (state.failed) return ;
			   	    
					// Actions are guarded by backtracking == 0, so a speculative pass over the
					// same text leaves neg untouched.
					if (state.backtracking == 0)
					{
						neg = true;
					}
			   	    }
			   	    break;
			}
			
			// parse literal
		    int alt4 = 9;
		    // dfa160 returns one of nine alternatives. Cases 1–7 start with the unit named in
		    // their comment, case 8 is a number with no unit, and case 9 matches nothing more.
		    alt4 = dfa160.Predict(input);
		    switch (alt4)
		    {
		        case 1 :
		            // DAYS
		            {
		            // The body starts with mDAYS, and each following unit is optional but may only
		            // come in the order hours, minutes, seconds, milliseconds, microseconds,
		            // nanoseconds. No branch ever returns to an earlier unit.
		            mDAYS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		            if (state.failed) return ;

		            // optional hours
		            int alt10 = 2;
		            // dfa100 looks ahead far enough to see whether an mHOURS part really follows.
		            // This matters because a separator or number can also start the
		            // trailing-number check further down.
		            alt10 = dfa100.Predict(input);
		            switch (alt10)
		            {
		                case 1 :
		                    {
		                    int alt10s = 2;
		                    // Before each optional unit, one Keyword_END_METHOD symbol is accepted
		                    // if present and skipped otherwise. That lets units appear either run
		                    // together or separated by that symbol.
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt10s = 1;
		                    }
		                    switch (alt10s)
		                    {
		                        case 1 :
		                            // This Match consumes the separator. Its state.failed check is
		                            // there for the case where it fails during backtracking.
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    // mHOURS receives the same five strings by ref as mDAYS, so it can
		                    // overwrite values the earlier unit left behind, not just add its own.
		                    mHOURS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional minutes
		            int alt11 = 2;
		            // Each optional-unit block repeats the same pattern: a DFA prediction, an
		            // optional separator, then the unit rule. Only the predicting DFA and the unit
		            // rule change from one block to the next.
		            alt11 = dfa102.Predict(input);
		            switch (alt11)
		            {
		                case 1 :
		                    {
		                    int alt11s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt11s = 1;
		                    }
		                    switch (alt11s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMINUTES(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional seconds
		            int alt12 = 2;
		            // The seconds block follows the same pattern. dfa104 is consulted only after
		            // the minutes decision is finished, so the order of these blocks is what
		            // enforces the unit order.
		            alt12 = dfa104.Predict(input);
		            switch (alt12)
		            {
		                case 1 :
		                    {
		                    int alt12s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt12s = 1;
		                    }
		                    switch (alt12s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional milliseconds
		            int alt13 = 2;
		            // Milliseconds are still filled through the five-string signature. Only the
		            // two finer units below also get mss and nss.
		            alt13 = dfa106.Predict(input);
		            switch (alt13)
		            {
		                case 1 :
		                    {
		                    int alt13s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt13s = 1;
		                    }
		                    switch (alt13s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMILLISECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional microseconds
		            int alt14 = 2;
		            // The microseconds decision uses dfa108. After this block the only unit left
		            // in the days chain is nanoseconds.
		            alt14 = dfa108.Predict(input);
		            switch (alt14)
		            {
		                case 1 :
		                    {
		                    int alt14s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt14s = 1;
		                    }
		                    switch (alt14s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    // mMICROSECONDS is the first rule in this chain that also receives mss
		                    // and nss, so it can write to all seven components.
		                    mMICROSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional nanoseconds
		            int alt15 = 2;
		            // The nanoseconds block is the last optional unit. Anything still numeric
		            // after it is handled by the trailing-number check below.
		            alt15 = dfa110.Predict(input);
		            switch (alt15)
		            {
		                case 1 :
		                    {
		                    int alt15s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt15s = 1;
		                    }
		                    switch (alt15s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mNANOSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // trailing number after the last unit
		            int alt16 = 2;
		            // This is a plain one-symbol peek rather than a DFA prediction, because any
		            // digit-range symbol or separator left at this point can only be a leftover
		            // number.
		            int LA16_1 = input.LA(1);
		            // The test treats FUNCTIONBLOCK and INTERFACE as the inclusive ends of a
		            // numeric range of symbol codes, and also accepts Keyword_END_METHOD. That way
		            // a separator followed by a number is caught too.
		            if ((LA16_1 >= FUNCTIONBLOCK && LA16_1 <= INTERFACE) || LA16_1 == Keyword_END_METHOD)
		            {
		                alt16 = 1;
		            }
		            switch (alt16)
		            {
		                case 1 :
		                    {
		                    // The separator in front of the leftover number is optional, just as
		                    // it is before the units.
		                    int alt16s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt16s = 1;
		                    }
		                    switch (alt16s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    int alt16n = 2;
		                    // dfa112 decides between a fixed-point number and an integer before
		                    // either is consumed, since both share the same leading symbols.
		                    alt16n = dfa112.Predict(input);
		                    switch (alt16n)
		                    {
		                        case 1 :
		                            // Both number rules write only into dys. For a days-led
		                            // literal, this replaces the value mDAYS stored there.
		                            mFIXEDPOINTNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                        case 2 :
		                            // The integer form takes the same single ref as the
		                            // fixed-point form, so the two branches leave the other six
		                            // strings untouched.
		                            mINTEGERNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    // A leftover number with no unit after it is still consumed, so the
		                    // token ends after it, but the literal is marked invalid for the
		                    // report below.
		                    if (state.backtracking == 0)
		                    {
		                     	is_invalid = true;
		                    }
		                    }
		                    break;
		            }
		            }
		            break;
		        case 2 :
		            // HOURS
		            {
		            // The body starts with mHOURS, so dys keeps its initial "0" unless mHOURS or
		            // the trailing-number check writes to it.
		            mHOURS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		            if (state.failed) return ;

		            // optional minutes
		            int alt20 = 2;
		            // From here the hours-led branch repeats the days-led chain minus the days
		            // step. Its decisions use dfa115 through dfa125 instead of dfa100 through
		            // dfa112.
		            alt20 = dfa115.Predict(input);
		            switch (alt20)
		            {
		                case 1 :
		                    {
		                    int alt20s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt20s = 1;
		                    }
		                    switch (alt20s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMINUTES(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional seconds
		            int alt21 = 2;
		            alt21 = dfa117.Predict(input);
		            switch (alt21)
		            {
		                case 1 :
		                    {
		                    int alt21s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt21s = 1;
		                    }
		                    switch (alt21s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional milliseconds
		            int alt22 = 2;
		            alt22 = dfa119.Predict(input);
		            switch (alt22)
		            {
		                case 1 :
		                    {
		                    int alt22s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt22s = 1;
		                    }
		                    switch (alt22s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMILLISECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional microseconds
		            int alt23 = 2;
		            alt23 = dfa121.Predict(input);
		            switch (alt23)
		            {
		                case 1 :
		                    {
		                    int alt23s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt23s = 1;
		                    }
		                    switch (alt23s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMICROSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional nanoseconds
		            int alt24 = 2;
		            alt24 = dfa123.Predict(input);
		            switch (alt24)
		            {
		                case 1 :
		                    {
		                    int alt24s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt24s = 1;
		                    }
		                    switch (alt24s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mNANOSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // trailing number after the last unit
		            int alt25 = 2;
		            int LA25_1 = input.LA(1);
		            // The same range-and-separator test as in the days branch detects a number
		            // left over after the last unit of an hours-led literal.
		            if ((LA25_1 >= FUNCTIONBLOCK && LA25_1 <= INTERFACE) || LA25_1 == Keyword_END_METHOD)
		            {
		                alt25 = 1;
		            }
		            switch (alt25)
		            {
		                case 1 :
		                    {
		                    int alt25s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt25s = 1;
		                    }
		                    switch (alt25s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    int alt25n = 2;
		                    alt25n = dfa125.Predict(input);
		                    switch (alt25n)
		                    {
		                        case 1 :
		                            mFIXEDPOINTNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                        case 2 :
		                            mINTEGERNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    if (state.backtracking == 0)
		                    {
		                     	is_invalid = true;
		                    }
		                    }
		                    break;
		            }
		            }
		            break;
		        case 3 :
		            // MINUTES
		            {
		            // A minutes-led literal can still be followed by seconds down to nanoseconds,
		            // each preceded by an optional separator.
		            mMINUTES(ref dys, ref hms, ref hhs, ref hss, ref mis);
		            if (state.failed) return ;

		            // optional seconds
		            int alt30 = 2;
		            alt30 = dfa128.Predict(input);
		            switch (alt30)
		            {
		                case 1 :
		                    {
		                    int alt30s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt30s = 1;
		                    }
		                    switch (alt30s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional milliseconds
		            int alt31 = 2;
		            alt31 = dfa130.Predict(input);
		            switch (alt31)
		            {
		                case 1 :
		                    {
		                    int alt31s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt31s = 1;
		                    }
		                    switch (alt31s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMILLISECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional microseconds
		            int alt32 = 2;
		            alt32 = dfa132.Predict(input);
		            switch (alt32)
		            {
		                case 1 :
		                    {
		                    int alt32s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt32s = 1;
		                    }
		                    switch (alt32s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMICROSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional nanoseconds
		            int alt33 = 2;
		            alt33 = dfa134.Predict(input);
		            switch (alt33)
		            {
		                case 1 :
		                    {
		                    int alt33s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt33s = 1;
		                    }
		                    switch (alt33s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mNANOSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // trailing number after the last unit
		            int alt34 = 2;
		            int LA34_1 = input.LA(1);
		            if ((LA34_1 >= FUNCTIONBLOCK && LA34_1 <= INTERFACE) || LA34_1 == Keyword_END_METHOD)
		            {
		                alt34 = 1;
		            }
		            switch (alt34)
		            {
		                case 1 :
		                    {
		                    int alt34s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt34s = 1;
		                    }
		                    switch (alt34s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    int alt34n = 2;
		                    alt34n = dfa136.Predict(input);
		                    switch (alt34n)
		                    {
		                        case 1 :
		                            mFIXEDPOINTNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                        case 2 :
		                            mINTEGERNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    if (state.backtracking == 0)
		                    {
		                     	is_invalid = true;
		                    }
		                    }
		                    break;
		            }
		            }
		            break;
		        case 4 :
		            // SECONDS
		            {
		            // A seconds-led literal allows only milliseconds, microseconds and nanoseconds
		            // after it, followed by the same leftover-number check.
		            mSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		            if (state.failed) return ;

		            // optional milliseconds
		            int alt40 = 2;
		            alt40 = dfa139.Predict(input);
		            switch (alt40)
		            {
		                case 1 :
		                    {
		                    int alt40s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt40s = 1;
		                    }
		                    switch (alt40s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMILLISECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional microseconds
		            int alt41 = 2;
		            alt41 = dfa141.Predict(input);
		            switch (alt41)
		            {
		                case 1 :
		                    {
		                    int alt41s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt41s = 1;
		                    }
		                    switch (alt41s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMICROSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional nanoseconds
		            int alt42 = 2;
		            alt42 = dfa143.Predict(input);
		            switch (alt42)
		            {
		                case 1 :
		                    {
		                    int alt42s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt42s = 1;
		                    }
		                    switch (alt42s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mNANOSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // trailing number after the last unit
		            int alt43 = 2;
		            int LA43_1 = input.LA(1);
		            if ((LA43_1 >= FUNCTIONBLOCK && LA43_1 <= INTERFACE) || LA43_1 == Keyword_END_METHOD)
		            {
		                alt43 = 1;
		            }
		            switch (alt43)
		            {
		                case 1 :
		                    {
		                    int alt43s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt43s = 1;
		                    }
		                    switch (alt43s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    int alt43n = 2;
		                    alt43n = dfa145.Predict(input);
		                    switch (alt43n)
		                    {
		                        case 1 :
		                            mFIXEDPOINTNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                        case 2 :
		                            mINTEGERNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    if (state.backtracking == 0)
		                    {
		                     	is_invalid = true;
		                    }
		                    }
		                    break;
		            }
		            }
		            break;
		        case 5 :
		            // MILLISECONDS
		            {
		            // A milliseconds-led literal continues only with microseconds and nanoseconds.
		            // Its leftover-number prediction uses dfa152.
		            mMILLISECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis);
		            if (state.failed) return ;

		            // optional microseconds
		            int alt50 = 2;
		            alt50 = dfa148.Predict(input);
		            switch (alt50)
		            {
		                case 1 :
		                    {
		                    int alt50s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt50s = 1;
		                    }
		                    switch (alt50s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mMICROSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // optional nanoseconds
		            int alt51 = 2;
		            alt51 = dfa150.Predict(input);
		            switch (alt51)
		            {
		                case 1 :
		                    {
		                    int alt51s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt51s = 1;
		                    }
		                    switch (alt51s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mNANOSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // trailing number after the last unit
		            int alt52 = 2;
		            int LA52_1 = input.LA(1);
		            if ((LA52_1 >= FUNCTIONBLOCK && LA52_1 <= INTERFACE) || LA52_1 == Keyword_END_METHOD)
		            {
		                alt52 = 1;
		            }
		            switch (alt52)
		            {
		                case 1 :
		                    {
		                    int alt52s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt52s = 1;
		                    }
		                    switch (alt52s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    int alt52n = 2;
		                    alt52n = dfa152.Predict(input);
		                    switch (alt52n)
		                    {
		                        case 1 :
		                            mFIXEDPOINTNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                        case 2 :
		                            mINTEGERNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    if (state.backtracking == 0)
		                    {
		                     	is_invalid = true;
		                    }
		                    }
		                    break;
		            }
		            }
		            break;
		        case 6 :
		            // MICROSECONDS
		            {
		            // This branch starts directly with mMICROSECONDS and its seven-string
		            // signature. The only optional unit after it is nanoseconds.
		            mMICROSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		            if (state.failed) return ;

		            // optional nanoseconds
		            int alt60 = 2;
		            alt60 = dfa155.Predict(input);
		            switch (alt60)
		            {
		                case 1 :
		                    {
		                    int alt60s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt60s = 1;
		                    }
		                    switch (alt60s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    mNANOSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		                    if (state.failed) return ;
		                    }
		                    break;
		            }

		            // trailing number after the last unit
		            int alt61 = 2;
		            int LA61_1 = input.LA(1);
		            if ((LA61_1 >= FUNCTIONBLOCK && LA61_1 <= INTERFACE) || LA61_1 == Keyword_END_METHOD)
		            {
		                alt61 = 1;
		            }
		            switch (alt61)
		            {
		                case 1 :
		                    {
		                    int alt61s = 2;
		                    if ((input.LA(1) == Keyword_END_METHOD))
		                    {
		                        alt61s = 1;
		                    }
		                    switch (alt61s)
		                    {
		                        case 1 :
		                            Match(Keyword_END_METHOD);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    int alt61n = 2;
		                    alt61n = dfa157.Predict(input);
		                    switch (alt61n)
		                    {
		                        case 1 :
		                            mFIXEDPOINTNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                        case 2 :
		                            mINTEGERNUMBER(ref dys);
		                            if (state.failed) return ;
		                            break;
		                    }
		                    if (state.backtracking == 0)
		                    {
		                     	is_invalid = true;
		                    }
		                    }
		                    break;
		            }
		            }
		            break;
		        case 7 :
		            // NANOSECONDS
		            {
		            // A nanoseconds-led literal has no optional units and, unlike cases 1–6, no
		            // leftover-number check. Whatever follows belongs to the next token.
		            mNANOSECONDS(ref dys, ref hms, ref hhs, ref hss, ref mis, ref mss, ref nss);
		            if (state.failed) return ;
		            }
		            break;
		        case 8 :
		            // plain number without unit
		            {
		            // A number with no unit goes into dys through the same fixed-point-or-integer
		            // choice used for leftover numbers, here decided by dfa159.
		            int alt80 = 2;
		            alt80 = dfa159.Predict(input);
		            switch (alt80)
		            {
		                case 1 :
		                    mFIXEDPOINTNUMBER(ref dys);
		                    if (state.failed) return ;
		                    break;
		                case 2 :
		                    mINTEGERNUMBER(ref dys);
		                    if (state.failed) return ;
		                    break;
		            }
		            // The number is accepted so that the token covers it, but a unitless body is
		            // always flagged invalid.
		            if (state.backtracking == 0)
		            {
		             	is_invalid = true;
		            }
		            }
		            break;
		        case 9 :
		            {
		            // Case 9 consumes nothing after the prefix, mSpecial_HASH and sign. All seven
		            // strings therefore stay "0", and only neg can differ from its initial value
		            // when ST_LN.ToTicks is called.
		            if (state.backtracking == 0)
		            {
		             	is_invalid = true;
		            }
		            }
		            break;
		    } // end switch

		    // Error reporting and the Text conversion run only outside backtracking, so a
		    // speculative match that gets this far neither reports nor builds text.
		    if (state.backtracking==0)
		    {

		    	// ReportError does not stop the token. The Text line below still runs, so an
		    	// invalid literal yields both an error and a converted value.
		    	if (is_invalid)
		    	    ReportError(ErrorMessages.Lexer_TimeLit_InvalidFormat);
		    	
		        // The lexer itself, the sign flag and all seven strings are passed to
		        // ST_LN.ToTicks, and its result replaces the matched text as the token's Text.
		        Text = ST_LN.ToTicks(this, neg, dys, hms, hhs, hss, mis, mss, nss);
		        	
			}
		    // These two assignments run even while backtracking, giving the token the
		    // Literal_LDURATION type and default channel once every sub-rule above has succeeded.
		    state.type = _type;
		    state.channel = _channel;
		    }
		    finally
		    {
		    	
		    }
		}
	}
}
