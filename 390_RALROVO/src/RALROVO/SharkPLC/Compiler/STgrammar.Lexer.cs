/*
 * Recognizes a duration literal: a prefix, a required hash, an optional FUNCINVOCATION marker,
 * then time units in a fixed order from mDAYS down to mNANOSECONDS, each unit optionally preceded
 * by one Keyword_END_METHOD separator. The unit sub-rules share seven string accumulators passed
 * by reference, all starting as "0". At the end the rule hands them, with the function-invocation
 * flag, to TimeConversions.ToTicks, and the result becomes the token text. Alternatives are chosen
 * by one or two symbols of lookahead or by DFA predictors. A bare number, a number after the
 * units, or no units at all is still matched but reported through ReportError.
 */
using Antlr.Runtime;
using Hashtable = System.Collections.Hashtable;




using System.CodeDom.Compiler;
		using Microsoft.Win32;
	using System.Collections;

namespace  RALROVO.SharkPLC.Compiler 
{
using Antlr;
using Antlr.Runtime;

/** Grammar file for IEC 61131-3 structured text.
 */

public partial class STgrammarLexer : Lexer {

    // $ANTLR start "Literal_DURATION"
    [GrammarRule("Literal_DURATION")]
    private void mLiteral_DURATION()
    {
        try
        {
            // The token type this rule produces. It is copied into state.type only at the very
            // end, after every step has matched, so an early return leaves the lexer state without
            // a type from this rule.
            int _type = Literal_DURATION;
    		// Duration tokens are placed on the default channel, so the parser receives them
    		// instead of having them hidden on another channel.
    		int _channel = DefaultTokenChannel;
    		// Becomes true only when the optional FUNCINVOCATION symbol directly follows the hash.
    		// It reaches ToTicks as its second argument and has no other effect on matching.
    		bool isFuncInvoc = false;
    		// d, e, h, i, m, n and o are the accumulators the unit sub-rules fill through ref
    		// parameters. Each starts as "0", so any part the literal leaves out reaches ToTicks
    		// as "0" rather than null. The two number rules receive only d, and only mMICROSECONDS
    		// and mNANOSECONDS also receive n and o.
    		string d = "0";
    		string e = "0";
    		string h = "0";
    		string i = "0";
    		string m = "0";
    		string n = "0";
    		string o = "0";

    		// Assigned before the first symbol is consumed, so it is already in place for the
    		// whole rule, including the early failure exits in the prefix choice below.
    		ActiveTokenErrorDesc = RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_TimeLit;
    		// Marks a literal that matched but has the wrong shape: a number with no unit, a
    		// number left after the units, or no unit at all. It never stops matching. It only
    		// makes the final block call ReportError.
    		bool invalidFormat = false;

    		// Prefix choice. Both alternatives are taken only when the next symbol is
    		// Keyword_IMPLEMENTS, so the first symbol alone cannot decide and the second symbol is
    		// inspected.
    		int alt28 = 2;
    		int LA28_0 = input.LA(1);

    		// Any first symbol other than Keyword_IMPLEMENTS falls through to the else branch and
    		// fails, so no duration literal can start any other way.
    		if ( (LA28_0 == Keyword_IMPLEMENTS) )
    		{
    		    int LA28_1 = input.LA(2);

    		    // Keyword_END_WHILE as the second symbol selects the multi-symbol prefix handled
    		    // by mKeyword_TIME. EXPPREFIX selects matching Keyword_IMPLEMENTS alone. Any other
    		    // second symbol is an error.
    		    if ( (LA28_1 == Keyword_END_WHILE) )
    		    {
    		        alt28 = 2;
    		    }
    		    else if ( (LA28_1 == EXPPREFIX) )
    		    {
    		        alt28 = 1;
    		    }
    		    else
    		    {
    		        // While backtracking, the rule only marks failure and returns, so the calling
    		        // decision can try another path without an exception. Outside backtracking, a
    		        // NoViableAltException is thrown with state 1 for decision EXPAND.
    		        if (state.backtracking > 0) {state.failed = true; return;}
    		        NoViableAltException nvae = new NoViableAltException("", EXPAND, 1, input);
    		        throw nvae;
    		    }
    		}
    		else
    		{
    		    // Same failure handling for a wrong first symbol, here reported with state 0.
    		    if (state.backtracking > 0) {state.failed = true; return;}
    		    NoViableAltException nvae = new NoViableAltException("", EXPAND, 0, input);
    		    throw nvae;
    		}
    		// alt28 can only be 1 or 2 at this point, because every other input has already
    		// returned or thrown above.
    		switch (alt28) 
    		{
    		    case 1:
    		        {
    		        // Consumes only the first symbol. The EXPPREFIX symbol that selected this path
    		        // is left unconsumed for the steps that follow.
    		        Match(Keyword_IMPLEMENTS); if (state.failed) return ;
    		        
    		        }
    		        break;
    		    case 2:
    		        {
    		        // Delegates the longer prefix to mKeyword_TIME. As with every sub-rule call in
    		        // this method, a failure during backtracking is passed up by returning at
    		        // once.
    		        mKeyword_TIME(); if (state.failed) return ;
    		        
    		        }
    		        break;

    		}

    		// The hash is required after either prefix. No path reaches the units without matching
    		// it.
    		mSpecial_HASH(); if (state.failed) return ;

    		// Optional FUNCINVOCATION marker, decided by one symbol of lookahead. alt29 stays 2
    		// and the switch does nothing unless that exact symbol comes next.
    		int alt29 = 2;
    		int LA29_0 = input.LA(1);

    		if ( (LA29_0 == FUNCINVOCATION) )
    		{
    		    alt29 = 1;
    		}
    		switch (alt29) 
    		{
    		    case 1:
    		        {
    		        // The marker is consumed here, so it never reaches the unit sub-rules. Its
    		        // presence survives only through isFuncInvoc.
    		        Match(FUNCINVOCATION); if (state.failed) return ;
    		        // Setting the flag is an action. Like every action in this rule, it runs only
    		        // outside backtracking, when the match is real and not speculative.
    		        if ( state.backtracking == 0 )
    		        {
    		        			isFuncInvoc = true;
    		        		}
    		        
    		        }
    		        break;

    		}

    		// Main choice of the leading unit. Alternatives 1 to 7 begin with mDAYS, mHOURS,
    		// mMINUTES, mSECONDS, mMILLISECONDS, mMICROSECONDS and mNANOSECONDS respectively.
    		// Alternative 8 is a number with no unit, and 9 is nothing after the hash. The initial
    		// value 9 is always overwritten by the predictor.
    		int alt91 = 9;
    		// Predict examines the upcoming symbols through the dfa91 tables without consuming
    		// them. The number it returns alone decides which sub-rule is called first.
    		alt91 = dfa91.Predict(input);
    		switch (alt91) 
    		{
    		    case 1:
    		        {
    		        	// Alternative 1. After the leading unit, each later unit may follow but
    		        	// none may be skipped backwards. So mDAYS, then mHOURS, then mSECONDS is
    		        	// accepted with mMINUTES left out, while a mHOURS after mMINUTES cannot be
    		        	// matched in this branch.
    		        	mDAYS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;

    		        	// This is the first of five optional units after mDAYS. Each one is
    		        	// guarded by its own predictor, dfa31 here, then dfa33, dfa35, dfa37 and
    		        	// dfa39.
    		        	int alt31 = 2;
    		        	alt31 = dfa31.Predict(input);
    		        	switch (alt31) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        // The separator check is nested inside the predicted branch. A
    		        	        // Keyword_END_METHOD symbol is therefore consumed here only once
    		        	        // the predictor has already committed to an mHOURS unit after it.
    		        	        int alt30 = 2;
    		        	        int LA30_0 = input.LA(1);

    		        	        // At most one separator is taken between units. It is matched only
    		        	        // when it is literally the next symbol, so units may also stand
    		        	        // directly next to each other.
    		        	        if ( (LA30_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt30 = 1;
    		        	        }
    		        	        switch (alt30) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // The same accumulators are passed on, so each unit sub-rule works
    		        	        // on the strings that earlier units in this literal have already
    		        	        // written.
    		        	        mHOURS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// The predictor, optional separator, unit pattern repeats for each later
    		        	// unit. Only the predictor table and the unit sub-rule change.
    		        	int alt33 = 2;
    		        	alt33 = dfa33.Predict(input);
    		        	switch (alt33) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt32 = 2;
    		        	        int LA32_0 = input.LA(1);

    		        	        if ( (LA32_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt32 = 1;
    		        	        }
    		        	        switch (alt32) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // Like mHOURS, mMINUTES receives only d, e, h, i and m.
    		        	        mMINUTES(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt35 = 2;
    		        	alt35 = dfa35.Predict(input);
    		        	switch (alt35) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt34 = 2;
    		        	        int LA34_0 = input.LA(1);

    		        	        if ( (LA34_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt34 = 1;
    		        	        }
    		        	        switch (alt34) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // mSECONDS is the last of the units that receive only five
    		        	        // accumulators.
    		        	        mSECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt37 = 2;
    		        	alt37 = dfa37.Predict(input);
    		        	switch (alt37) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt36 = 2;
    		        	        int LA36_0 = input.LA(1);

    		        	        if ( (LA36_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt36 = 1;
    		        	        }
    		        	        switch (alt36) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMILLISECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt39 = 2;
    		        	alt39 = dfa39.Predict(input);
    		        	switch (alt39) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt38 = 2;
    		        	        int LA38_0 = input.LA(1);

    		        	        if ( (LA38_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt38 = 1;
    		        	        }
    		        	        switch (alt38) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // From mMICROSECONDS on, the sub-rules also receive n and o. Those
    		        	        // two strings therefore stay "0" unless one of these two sub-rules
    		        	        // runs.
    		        	        mMICROSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt41 = 2;
    		        	alt41 = dfa41.Predict(input);
    		        	switch (alt41) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt40 = 2;
    		        	        int LA40_0 = input.LA(1);

    		        	        if ( (LA40_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt40 = 1;
    		        	        }
    		        	        switch (alt40) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // mNANOSECONDS is the last unit in every branch. After it only the
    		        	        // trailing-number check can follow.
    		        	        mNANOSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// Trailing-number check after the units. Plain one-symbol lookahead enters
    		        	// it when the next symbol lies in the FUNCTIONBLOCK to INTERFACE range or
    		        	// is the separator.
    		        	int alt44 = 2;
    		        	int LA44_0 = input.LA(1);

    		        	if ( ((LA44_0 >= FUNCTIONBLOCK && LA44_0 <= INTERFACE) || LA44_0 == Keyword_END_METHOD) )
    		        	{
    		        	    alt44 = 1;
    		        	}
    		        	switch (alt44) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        // The separator is optional here as well, so the check catches
    		        	        // both a number directly after the last unit and one after a
    		        	        // Keyword_END_METHOD.
    		        	        int alt42 = 2;
    		        	        int LA42_0 = input.LA(1);

    		        	        if ( (LA42_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt42 = 1;
    		        	        }
    		        	        switch (alt42) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // dfa43 chooses between mFIXEDPOINTNUMBER and mINTEGERNUMBER. Both
    		        	        // receive only d, the same string that every unit sub-rule is also
    		        	        // given.
    		        	        int alt43 = 2;
    		        	        alt43 = dfa43.Predict(input);
    		        	        switch (alt43) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                mFIXEDPOINTNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;
    		        	            case 2:
    		        	                {
    		        	                mINTEGERNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // The leftover number is consumed as part of this token rather
    		        	        // than left to start the next one. The literal is marked
    		        	        // malformed, and that is reported once matching is complete.
    		        	        if ( state.backtracking == 0 ) invalidFormat = true;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	
    		        }
    		        break;
    		    case 2:
    		        {
    		        	// Alternative 2 follows the alternative 1 sequence but starts at mHOURS.
    		        	// mDAYS can no longer appear, which keeps the units in descending order.
    		        	mHOURS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;

    		        	// From here the pattern matches alternative 1, with its own predictors
    		        	// dfa46, dfa48, dfa50 and dfa52 for the optional minutes through
    		        	// microseconds units.
    		        	int alt46 = 2;
    		        	alt46 = dfa46.Predict(input);
    		        	switch (alt46) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt45 = 2;
    		        	        int LA45_0 = input.LA(1);

    		        	        if ( (LA45_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt45 = 1;
    		        	        }
    		        	        switch (alt45) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMINUTES(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt48 = 2;
    		        	alt48 = dfa48.Predict(input);
    		        	switch (alt48) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt47 = 2;
    		        	        int LA47_0 = input.LA(1);

    		        	        if ( (LA47_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt47 = 1;
    		        	        }
    		        	        switch (alt47) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mSECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt50 = 2;
    		        	alt50 = dfa50.Predict(input);
    		        	switch (alt50) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt49 = 2;
    		        	        int LA49_0 = input.LA(1);

    		        	        if ( (LA49_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt49 = 1;
    		        	        }
    		        	        switch (alt49) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMILLISECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt52 = 2;
    		        	alt52 = dfa52.Predict(input);
    		        	switch (alt52) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt51 = 2;
    		        	        int LA51_0 = input.LA(1);

    		        	        if ( (LA51_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt51 = 1;
    		        	        }
    		        	        switch (alt51) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMICROSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// dfa54 guards the optional mNANOSECONDS unit, the last unit this branch
    		        	// allows.
    		        	int alt54 = 2;
    		        	alt54 = dfa54.Predict(input);
    		        	switch (alt54) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt53 = 2;
    		        	        int LA53_0 = input.LA(1);

    		        	        if ( (LA53_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt53 = 1;
    		        	        }
    		        	        switch (alt53) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mNANOSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// Trailing-number check for alternative 2. It behaves exactly like the one
    		        	// in alternative 1, including the optional separator and the malformed
    		        	// flag.
    		        	int alt57 = 2;
    		        	int LA57_0 = input.LA(1);

    		        	if ( ((LA57_0 >= FUNCTIONBLOCK && LA57_0 <= INTERFACE) || LA57_0 == Keyword_END_METHOD) )
    		        	{
    		        	    alt57 = 1;
    		        	}
    		        	switch (alt57) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt55 = 2;
    		        	        int LA55_0 = input.LA(1);

    		        	        if ( (LA55_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt55 = 1;
    		        	        }
    		        	        switch (alt55) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        // dfa56 picks the number form. Either way only d is handed over.
    		        	        int alt56 = 2;
    		        	        alt56 = dfa56.Predict(input);
    		        	        switch (alt56) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                mFIXEDPOINTNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;
    		        	            case 2:
    		        	                {
    		        	                mINTEGERNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        if ( state.backtracking == 0 ) invalidFormat = true; 
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	
    		        }
    		        break;
    		    case 3:
    		        {
    		        	// Alternative 3 starts at mMINUTES. mDAYS and mHOURS are both excluded,
    		        	// and any of the four later units may still follow in order.
    		        	mMINUTES(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;

    		        	int alt59 = 2;
    		        	alt59 = dfa59.Predict(input);
    		        	switch (alt59) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt58 = 2;
    		        	        int LA58_0 = input.LA(1);

    		        	        if ( (LA58_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt58 = 1;
    		        	        }
    		        	        switch (alt58) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mSECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt61 = 2;
    		        	alt61 = dfa61.Predict(input);
    		        	switch (alt61) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt60 = 2;
    		        	        int LA60_0 = input.LA(1);

    		        	        if ( (LA60_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt60 = 1;
    		        	        }
    		        	        switch (alt60) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMILLISECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt63 = 2;
    		        	alt63 = dfa63.Predict(input);
    		        	switch (alt63) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt62 = 2;
    		        	        int LA62_0 = input.LA(1);

    		        	        if ( (LA62_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt62 = 1;
    		        	        }
    		        	        switch (alt62) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMICROSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt65 = 2;
    		        	alt65 = dfa65.Predict(input);
    		        	switch (alt65) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt64 = 2;
    		        	        int LA64_0 = input.LA(1);

    		        	        if ( (LA64_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt64 = 1;
    		        	        }
    		        	        switch (alt64) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mNANOSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// Trailing-number check for alternative 3, with the same entry condition
    		        	// and effect as in the earlier branches.
    		        	int alt68 = 2;
    		        	int LA68_0 = input.LA(1);

    		        	if ( ((LA68_0 >= FUNCTIONBLOCK && LA68_0 <= INTERFACE) || LA68_0 == Keyword_END_METHOD) )
    		        	{
    		        	    alt68 = 1;
    		        	}
    		        	switch (alt68) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt66 = 2;
    		        	        int LA66_0 = input.LA(1);

    		        	        if ( (LA66_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt66 = 1;
    		        	        }
    		        	        switch (alt66) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        int alt67 = 2;
    		        	        alt67 = dfa67.Predict(input);
    		        	        switch (alt67) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                mFIXEDPOINTNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;
    		        	            case 2:
    		        	                {
    		        	                mINTEGERNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        if ( state.backtracking == 0 ) invalidFormat = true; 
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	
    		        }
    		        break;
    		    case 4:
    		        {
    		        	// Alternative 4 starts at mSECONDS. Only mMILLISECONDS, mMICROSECONDS,
    		        	// mNANOSECONDS and a trailing number may follow.
    		        	mSECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;

    		        	int alt70 = 2;
    		        	alt70 = dfa70.Predict(input);
    		        	switch (alt70) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt69 = 2;
    		        	        int LA69_0 = input.LA(1);

    		        	        if ( (LA69_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt69 = 1;
    		        	        }
    		        	        switch (alt69) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMILLISECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt72 = 2;
    		        	alt72 = dfa72.Predict(input);
    		        	switch (alt72) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt71 = 2;
    		        	        int LA71_0 = input.LA(1);

    		        	        if ( (LA71_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt71 = 1;
    		        	        }
    		        	        switch (alt71) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMICROSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt74 = 2;
    		        	alt74 = dfa74.Predict(input);
    		        	switch (alt74) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt73 = 2;
    		        	        int LA73_0 = input.LA(1);

    		        	        if ( (LA73_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt73 = 1;
    		        	        }
    		        	        switch (alt73) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mNANOSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// Trailing-number check for alternative 4. A number after the last
    		        	// seconds-or-smaller unit is consumed and flagged.
    		        	int alt77 = 2;
    		        	int LA77_0 = input.LA(1);

    		        	if ( ((LA77_0 >= FUNCTIONBLOCK && LA77_0 <= INTERFACE) || LA77_0 == Keyword_END_METHOD) )
    		        	{
    		        	    alt77 = 1;
    		        	}
    		        	switch (alt77) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt75 = 2;
    		        	        int LA75_0 = input.LA(1);

    		        	        if ( (LA75_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt75 = 1;
    		        	        }
    		        	        switch (alt75) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        int alt76 = 2;
    		        	        alt76 = dfa76.Predict(input);
    		        	        switch (alt76) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                mFIXEDPOINTNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;
    		        	            case 2:
    		        	                {
    		        	                mINTEGERNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        if ( state.backtracking == 0 ) invalidFormat = true; 
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	
    		        }
    		        break;
    		    case 5:
    		        {
    		        	// Alternative 5 starts at mMILLISECONDS. mMICROSECONDS and mNANOSECONDS
    		        	// remain optional after it.
    		        	mMILLISECONDS(ref d, ref e, ref h, ref i, ref m); if (state.failed) return ;

    		        	int alt79 = 2;
    		        	alt79 = dfa79.Predict(input);
    		        	switch (alt79) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt78 = 2;
    		        	        int LA78_0 = input.LA(1);

    		        	        if ( (LA78_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt78 = 1;
    		        	        }
    		        	        switch (alt78) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mMICROSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	int alt81 = 2;
    		        	alt81 = dfa81.Predict(input);
    		        	switch (alt81) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt80 = 2;
    		        	        int LA80_0 = input.LA(1);

    		        	        if ( (LA80_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt80 = 1;
    		        	        }
    		        	        switch (alt80) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mNANOSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// Trailing-number check for alternative 5.
    		        	int alt84 = 2;
    		        	int LA84_0 = input.LA(1);

    		        	if ( ((LA84_0 >= FUNCTIONBLOCK && LA84_0 <= INTERFACE) || LA84_0 == Keyword_END_METHOD) )
    		        	{
    		        	    alt84 = 1;
    		        	}
    		        	switch (alt84) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt82 = 2;
    		        	        int LA82_0 = input.LA(1);

    		        	        if ( (LA82_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt82 = 1;
    		        	        }
    		        	        switch (alt82) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        int alt83 = 2;
    		        	        alt83 = dfa83.Predict(input);
    		        	        switch (alt83) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                mFIXEDPOINTNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;
    		        	            case 2:
    		        	                {
    		        	                mINTEGERNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        if ( state.backtracking == 0 ) invalidFormat = true; 
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	
    		        }
    		        break;
    		    case 6:
    		        {
    		        	// Alternative 6 starts at mMICROSECONDS, so n and o are passed from the
    		        	// first unit on. Only mNANOSECONDS or a trailing number may follow.
    		        	mMICROSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;

    		        	int alt86 = 2;
    		        	alt86 = dfa86.Predict(input);
    		        	switch (alt86) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt85 = 2;
    		        	        int LA85_0 = input.LA(1);

    		        	        if ( (LA85_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt85 = 1;
    		        	        }
    		        	        switch (alt85) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        mNANOSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	// The trailing-number check still applies after mMICROSECONDS and an
    		        	// optional mNANOSECONDS.
    		        	int alt89 = 2;
    		        	int LA89_0 = input.LA(1);

    		        	if ( ((LA89_0 >= FUNCTIONBLOCK && LA89_0 <= INTERFACE) || LA89_0 == Keyword_END_METHOD) )
    		        	{
    		        	    alt89 = 1;
    		        	}
    		        	switch (alt89) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        int alt87 = 2;
    		        	        int LA87_0 = input.LA(1);

    		        	        if ( (LA87_0 == Keyword_END_METHOD) )
    		        	        {
    		        	            alt87 = 1;
    		        	        }
    		        	        switch (alt87) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                Match(Keyword_END_METHOD); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        int alt88 = 2;
    		        	        alt88 = dfa88.Predict(input);
    		        	        switch (alt88) 
    		        	        {
    		        	            case 1:
    		        	                {
    		        	                mFIXEDPOINTNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;
    		        	            case 2:
    		        	                {
    		        	                mINTEGERNUMBER(ref d); if (state.failed) return ;
    		        	                
    		        	                }
    		        	                break;

    		        	        }

    		        	        if ( state.backtracking == 0 ) invalidFormat = true; 
    		        	        
    		        	        }
    		        	        break;

    		        	}

    		        	
    		        }
    		        break;
    		    case 7:
    		        {
    		        	// Alternative 7. A literal that begins with mNANOSECONDS has nothing after
    		        	// it, not even the trailing-number check, because no smaller unit exists.
    		        	mNANOSECONDS(ref d, ref e, ref h, ref i, ref m, ref n, ref o); if (state.failed) return ;
    		        	
    		        }
    		        break;
    		    case 8:
    		        {
    		        	// Alternative 8: a number straight after the hash with no unit. For
    		        	// example, a prefix, the hash and a plain integer still yield a token and
    		        	// an error report. ToTicks is then called with d as the number rule left
    		        	// it and "0" in the other six strings.
    		        	int alt90 = 2;
    		        	alt90 = dfa90.Predict(input);
    		        	switch (alt90) 
    		        	{
    		        	    case 1:
    		        	        {
    		        	        	mFIXEDPOINTNUMBER(ref d); if (state.failed) return ;
    		        	        	
    		        	        }
    		        	        break;
    		        	    case 2:
    		        	        {
    		        	        	mINTEGERNUMBER(ref d); if (state.failed) return ;
    		        	        	
    		        	        }
    		        	        break;

    		        	}

    		        	if ( state.backtracking == 0 ) invalidFormat = true;
    		        	
    		        }
    		        break;
    		    case 9:
    		        {
    		        	// Alternative 9: nothing follows the prefix, hash and optional marker. All
    		        	// seven strings stay "0", and the literal is flagged but still turned into
    		        	// a token.
    		        	if ( state.backtracking == 0 ) invalidFormat = true;
    		        	
    		        }
    		        break;

    		}

    		// Error reporting and the conversion are actions. They are skipped entirely while
    		// backtracking, so a speculative match reports nothing and leaves Text unchanged.
    		if ( state.backtracking == 0 )
    		{
    		    	// The if governs only the ReportError call. The Text assignment below runs for
    		    	// malformed literals too, giving them text computed from whatever parts were
    		    	// matched.
    		    	if (invalidFormat == true)
    		    	ReportError(RALROVO.SharkPLC.Compiler.Resources.ErrorMessages.Lexer_TimeLit_InvalidFormat);
    		    	// The token text becomes the ToTicks result instead of the characters matched.
    		    	// The lexer instance is passed first, then the flag, then all seven strings in
    		    	// the order d, e, h, i, m, n, o.
    		    	Text = RALROVO.SharkPLC.Compiler.FrontendHelpers.TimeConversions.ToTicks(this, isFuncInvoc, d, e, h, i, m, n, o);
    		    	
    		}

            // Reached only when no step returned early on state.failed, so the type and channel
            // are recorded only for a complete match.
            state.type = _type;
        	state.channel = _channel;
        }
        finally 
    	{
        }
    }
}
}
