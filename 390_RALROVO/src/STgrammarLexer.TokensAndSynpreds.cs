/*
 * Holds the lexer's token dispatch and the support for its one predicated decision. mTokens asks
 * dfa184 for an alternative number and calls the single token rule that number maps to, returning
 * early when that rule sets state.failed. The synpred fragments are fixed match sequences that
 * EvaluatePredicate runs in backtracking mode. It marks the input, runs the fragment, records
 * whether state.failed was set, then rewinds and clears the flag, so a predicate never consumes
 * input. SpecialStateTransition174 is handed to dfa174 in InitDFAs and uses two of those
 * predicates where a lookahead value alone does not settle the next state. The shared contract is
 * the state object: its backtracking counter tells the shown loops to set failed and return rather
 * than throw.
 */
using System;
using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarLexer : Antlr.Runtime.Lexer {

	// $ANTLR start "Special_NOT_USED"
	[GrammarRule("Special_NOT_USED")]
	private void mSpecial_NOT_USED()
	{
		try
		{
			// The type and channel are kept in locals and copied into state only after the match
			// below succeeds, so a failed MatchAny leaves state.type and state.channel as they
			// were.
			int _type = Special_NOT_USED;
			int _channel = TokenChannels.Default;
			{
			// MatchAny consumes exactly one character, whatever it is, which is why this rule can
			// serve as the last alternative in mTokens; if it sets state.failed the rule returns
			// before tagging anything.
			MatchAny(); if (state.failed) return;

			}

			// Writing state.type and state.channel last tags the token built from this
			// one-character match as Special_NOT_USED on the default channel.
			state.type = _type;
			state.channel = _channel;
		}
		finally 
		{
		}
	}
	// $ANTLR end "Special_NOT_USED"

	// $ANTLR start synpred5_STgrammar_fragment
	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_synpred5_STgrammar_fragment() { }
	/// <summary>
	/// The Conditional attribute makes the compiler drop every call to these empty hooks unless
	/// ANTLR_TRACE is defined; being virtual, they can be overridden to trace entry and exit of the
	/// fragment.
	/// </summary>
	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_synpred5_STgrammar_fragment() { }
	/// <summary>
	/// Matches one DIGIT, then zero or more values that are in the FUNCTIONBLOCK..INTERFACE range
	/// or equal to Keyword_END_METHOD, then Keyword_END_SET_PROP. It is meant to run under
	/// EvaluatePredicate, where a mismatch shows up as state.failed rather than an exception.
	/// </summary>
	public void synpred5_STgrammar_fragment()
	{
		// A leading DIGIT is required; if it fails, the fragment stops at once and leaves
		// state.failed set for EvaluatePredicate to read.
		mDIGIT(); if (state.failed) return ;
		for (;;)
		{
			// alt17 starts at 2, meaning leave the loop, and becomes 1 only when LA(1) is in the
			// range or is Keyword_END_METHOD. For example, three such values followed by
			// Keyword_END_SET_PROP give three passes, and the loop exits when it sees the fourth
			// value.
			int alt17 = 2;
			int LA17_0 = input.LA(1);

			if ( ((LA17_0 >= FUNCTIONBLOCK && LA17_0 <= INTERFACE) || LA17_0 == Keyword_END_METHOD) )
			{
			    alt17 = 1;
			}

			// Breaking here, before any consumption, is what lets the loop match zero repetitions:
			// a DIGIT followed directly by Keyword_END_SET_PROP still reaches the final Match.
			if (alt17 != 1)
			    break;

			// The test is made again against the same LA(1) that set alt17, since nothing has been
			// consumed in between. Consume then advances one position, and state.failed is reset
			// to record the set match as a success.
			if ( (input.LA(1) >= FUNCTIONBLOCK && input.LA(1) <= INTERFACE) || input.LA(1) == Keyword_END_METHOD ) 
			{
			    input.Consume();
			    state.failed = false;
			}
			else 
			{
			    // While backtracking is above zero, a mismatch is reported by setting state.failed
			    // and returning, so the predicate simply evaluates to false. Outside backtracking,
			    // a MismatchedSetException is built, Recover is given a chance to resynchronise,
			    // and the exception is then thrown.
			    if (state.backtracking > 0) {state.failed = true; return ;}
			    MismatchedSetException mse = new MismatchedSetException(null, input);
			    Recover(mse);
			    throw mse;
			}
		}

		// The fragment succeeds only if the value after the loop is Keyword_END_SET_PROP. This
		// final token is what separates synpred5 from synpred6 in SpecialStateTransition174, where
		// each is tried only after that exact value was seen.
		Match(Keyword_END_SET_PROP); if (state.failed) return ;
	}
	// $ANTLR end synpred5_STgrammar_fragment

	// $ANTLR start synpred6_STgrammar_fragment
	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_synpred6_STgrammar_fragment() { }
	/// <summary>
	/// As with synpred5, these trace hooks are compiled out unless ANTLR_TRACE is defined.
	/// </summary>
	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_synpred6_STgrammar_fragment() { }
	/// <summary>
	/// Same prefix as synpred5: a DIGIT, then zero or more values in FUNCTIONBLOCK..INTERFACE or
	/// equal to Keyword_END_METHOD. Instead of Keyword_END_SET_PROP, it then requires
	/// FUNCINVOCATIONSTAT followed by another DIGIT.
	/// </summary>
	public void synpred6_STgrammar_fragment()
	{
		mDIGIT(); if (state.failed) return ;
		for (;;)
		{
			// alt18 plays the same role as alt17: 2 exits the loop, 1 consumes one more repeated
			// value.
			int alt18 = 2;
			int LA18_0 = input.LA(1);

			if ( ((LA18_0 >= FUNCTIONBLOCK && LA18_0 <= INTERFACE) || LA18_0 == Keyword_END_METHOD) )
			{
			    alt18 = 1;
			}

			if (alt18 != 1)
			    break;

			if ( (input.LA(1) >= FUNCTIONBLOCK && input.LA(1) <= INTERFACE) || input.LA(1) == Keyword_END_METHOD ) 
			{
			    input.Consume();
			    state.failed = false;
			}
			else 
			{
			    // The same backtracking rule applies: under EvaluatePredicate the mismatch becomes
			    // state.failed and a return, never a thrown MismatchedSetException.
			    if (state.backtracking > 0) {state.failed = true; return ;}
			    MismatchedSetException mse = new MismatchedSetException(null, input);
			    Recover(mse);
			    throw mse;
			}
		}

		// After the loop, FUNCINVOCATIONSTAT must follow; any other value makes the fragment fail
		// here.
		Match(FUNCINVOCATIONSTAT); if (state.failed) return ;
		// A second DIGIT is required after FUNCINVOCATIONSTAT. So a DIGIT, one in-range value,
		// FUNCINVOCATIONSTAT and a DIGIT match, while the same input without the last DIGIT fails.
		mDIGIT(); if (state.failed) return ;
	}
	// $ANTLR end synpred6_STgrammar_fragment

    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_synpred1_STgrammar_fragment() { }
    /// <summary>
    /// Trace hooks for synpred1, compiled out unless ANTLR_TRACE is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_synpred1_STgrammar_fragment() { }

	/// <summary>
	/// synpred1 to synpred4 share one shape: Keyword_END_METHOD followed by one digit rule. Here
	/// that rule is DIGIT.
	/// </summary>
	public void synpred1_STgrammar_fragment()
	{
		{
		// A mismatch on the first element returns with state.failed set, so the digit rule is
		// never attempted.
		Match(Keyword_END_METHOD); if (state.failed) return ;
		mDIGIT(); if (state.failed) return ;

		}
	}

	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_synpred2_STgrammar_fragment() { }
	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_synpred2_STgrammar_fragment() { }

	/// <summary>
	/// Keyword_END_METHOD followed by a HEXDIGIT; otherwise identical to synpred1.
	/// </summary>
	public void synpred2_STgrammar_fragment()
	{
		{
		Match(Keyword_END_METHOD); if (state.failed) return ;
		mHEXDIGIT(); if (state.failed) return ;

		}
	}

	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_synpred3_STgrammar_fragment() { }
	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_synpred3_STgrammar_fragment() { }

	/// <summary>
	/// Keyword_END_METHOD followed by an OCTDIGIT; otherwise identical to synpred1.
	/// </summary>
	public void synpred3_STgrammar_fragment()
	{
		{
		Match(Keyword_END_METHOD); if (state.failed) return ;
		mOCTDIGIT(); if (state.failed) return ;

		}
	}

	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_synpred4_STgrammar_fragment() { }
	[System.Diagnostics.Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_synpred4_STgrammar_fragment() { }

	/// <summary>
	/// Keyword_END_METHOD followed by a BINDIGIT; otherwise identical to synpred1.
	/// </summary>
	public void synpred4_STgrammar_fragment()
	{
		{
		Match(Keyword_END_METHOD); if (state.failed) return ;
		mBINDIGIT(); if (state.failed) return ;

		}
	}

	/// <summary>
	/// Runs a fragment as a syntactic predicate and reports whether it matched, leaving the input
	/// position and failure flag as they were before the call. For example, if synpred5 fails at
	/// its final Match, state.failed is true, the result is false, and the input is back at the
	/// mark taken here.
	/// </summary>
	private bool EvaluatePredicate(Action fragment)
	{
		bool success = false;
		// Raising backtracking before the fragment runs is what makes the fragment's mismatches
		// set state.failed and return instead of throwing.
		state.backtracking++;
		// The marker returned by Mark is the position that Rewind(start) restores. The fragment is
		// free to consume as far as it gets, because everything it reads is undone.
		int start = input.Mark();
		try
		{
			// The fragment can return early at any step; the only result it leaves behind is the
			// value of state.failed.
			fragment();
		}
		catch (RecognitionException re)
		{
			// A RecognitionException that escapes the fragment despite backtracking is written to
			// standard error and not rethrown. The result is still decided by state.failed alone.
			Console.Error.WriteLine("impossible: " + re);
		}
		// The result is read before the flag is cleared below; reversing these two lines would
		// make every predicate report success.
		success = !state.failed;
		// Restores the input to the mark taken before the fragment, so the caller continues from
		// the position at which it asked.
		input.Rewind(start);
		state.backtracking--;
		// Clearing state.failed keeps the fragment's mismatch from being mistaken for a failure of
		// the rule or decision that asked for the predicate.
		state.failed = false;
		return success;
	}

    /// <summary>
    /// Produces one token per call. The predicted alternative selects exactly one token rule, and
    /// that rule both consumes the text and sets state.type and state.channel for the token built
    /// from it.
    /// </summary>
    public override void mTokens()
    {
        // Predict tries the rules (PredictByTrial), but it restores the input position before the
        // chosen rule consumes anything.
        int alt184 = dfa184.Predict((IIntStream)input);switch (alt184) 
        {
            case 1 :
                {
                	// Every case follows the same pattern: call one token rule, then return at
                	// once if it set state.failed, so no later code runs after a failed match.
                	mKeyword_ADR(); if (state.failed) return ;

                }
                break;
            case 2 :
                {
                	mKeyword_AND(); if (state.failed) return ;

                }
                break;
            case 3 :
                {
                	mKeyword_ARRAY(); if (state.failed) return ;

                }
                break;
            case 4 :
                {
                	mKeyword_AT(); if (state.failed) return ;

                }
                break;
            case 5 :
                {
                	mKeyword_BOOL(); if (state.failed) return ;

                }
                break;
            case 6 :
                {
                	mKeyword_BY(); if (state.failed) return ;

                }
                break;
            case 7 :
                {
                	mKeyword_BYTE(); if (state.failed) return ;

                }
                break;
            case 8 :
                {
                	mKeyword_CASE(); if (state.failed) return ;

                }
                break;
            case 9 :
                {
                	mKeyword_CONFIGURATION(); if (state.failed) return ;

                }
                break;
            case 10 :
                {
                	mKeyword_CONSTANT(); if (state.failed) return ;

                }
                break;
            case 11 :
                {
                	mKeyword_DATE(); if (state.failed) return ;

                }
                break;
            case 12 :
                {
                	mKeyword_DATE_AND_TIME(); if (state.failed) return ;

                }
                break;
            case 13 :
                {
                	mKeyword_DINT(); if (state.failed) return ;

                }
                break;
            case 14 :
                {
                	mKeyword_DO(); if (state.failed) return ;

                }
                break;
            case 15 :
                {
                	mKeyword_DWORD(); if (state.failed) return ;

                }
                break;
            case 16 :
                {
                	mKeyword_ELSE(); if (state.failed) return ;

                }
                break;
            case 17 :
                {
                	mKeyword_ELSIF(); if (state.failed) return ;

                }
                break;
            case 18 :
                {
                	mKeyword_END_CASE(); if (state.failed) return ;

                }
                break;
            case 19 :
                {
                	mKeyword_END_CONFIGURATION(); if (state.failed) return ;

                }
                break;
            case 20 :
                {
                	mKeyword_END_FINISH(); if (state.failed) return ;

                }
                break;
            case 21 :
                {
                	mKeyword_END_FOR(); if (state.failed) return ;

                }
                break;
            case 22 :
                {
                	mKeyword_END_FUNCTION(); if (state.failed) return ;

                }
                break;
            case 23 :
                {
                	mKeyword_END_FUNCTION_BLOCK(); if (state.failed) return ;

                }
                break;
            case 24 :
                {
                	mKeyword_END_IF(); if (state.failed) return ;

                }
                break;
            case 25 :
                {
                	mKeyword_END_INIT(); if (state.failed) return ;

                }
                break;
            case 26 :
                {
                	mKeyword_END_INTERFACE(); if (state.failed) return ;

                }
                break;
            case 27 :
                {
                	mKeyword_END_METHOD(); if (state.failed) return ;

                }
                break;
            case 28 :
                {
                	mKeyword_END_NAMESPACE(); if (state.failed) return ;

                }
                break;
            case 29 :
                {
                	mKeyword_END_PROGRAM(); if (state.failed) return ;

                }
                break;
            case 30 :
                {
                	mKeyword_END_REPEAT(); if (state.failed) return ;

                }
                break;
            case 31 :
                {
                	mKeyword_END_STRUCT(); if (state.failed) return ;

                }
                break;
            case 32 :
                {
                	mKeyword_END_TYPE(); if (state.failed) return ;

                }
                break;
            case 33 :
                {
                	mKeyword_END_VAR(); if (state.failed) return ;

                }
                break;
            case 34 :
                {
                	mKeyword_END_WHILE(); if (state.failed) return ;

                }
                break;
            case 35 :
                {
                	mKeyword_EXIT(); if (state.failed) return ;

                }
                break;
            case 36 :
                {
                	mKeyword_EXTENDS(); if (state.failed) return ;

                }
                break;
            case 37 :
                {
                	mKeyword_FALSE(); if (state.failed) return ;

                }
                break;
            case 38 :
                {
                	mKeyword_FINISH(); if (state.failed) return ;

                }
                break;
            case 39 :
                {
                	mKeyword_FOR(); if (state.failed) return ;

                }
                break;
            case 40 :
                {
                	mKeyword_FUNCTION(); if (state.failed) return ;

                }
                break;
            case 41 :
                {
                	mKeyword_FUNCTION_BLOCK(); if (state.failed) return ;

                }
                break;
            case 42 :
                {
                	mKeyword_F_EDGE(); if (state.failed) return ;

                }
                break;
            case 43 :
                {
                	mKeyword_IF(); if (state.failed) return ;

                }
                break;
            case 44 :
                {
                	mKeyword_IMPLEMENTS(); if (state.failed) return ;

                }
                break;
            case 45 :
                {
                	mKeyword_INIT(); if (state.failed) return ;

                }
                break;
            case 46 :
                {
                	mKeyword_INT(); if (state.failed) return ;

                }
                break;
            case 47 :
                {
                	mKeyword_INTERFACE(); if (state.failed) return ;

                }
                break;
            case 48 :
                {
                	mKeyword_LDATE(); if (state.failed) return ;

                }
                break;
            case 49 :
                {
                	mKeyword_LDATE_AND_TIME(); if (state.failed) return ;

                }
                break;
            case 50 :
                {
                	mKeyword_LINT(); if (state.failed) return ;

                }
                break;
            case 51 :
                {
                	mKeyword_LREAL(); if (state.failed) return ;

                }
                break;
            case 52 :
                {
                	mKeyword_LTIME(); if (state.failed) return ;

                }
                break;
            case 53 :
                {
                	mKeyword_LTIME_OF_DAY(); if (state.failed) return ;

                }
                break;
            case 54 :
                {
                	mKeyword_LWORD(); if (state.failed) return ;

                }
                break;
            case 55 :
                {
                	mKeyword_METHOD(); if (state.failed) return ;

                }
                break;
            case 56 :
                {
                	mKeyword_MOD(); if (state.failed) return ;

                }
                break;
            case 57 :
                {
                	mKeyword_NAMESPACE(); if (state.failed) return ;

                }
                break;
            case 58 :
                {
                	mKeyword_NON_RETAIN(); if (state.failed) return ;

                }
                break;
            case 59 :
                {
                	mKeyword_NOT(); if (state.failed) return ;

                }
                break;
            case 60 :
                {
                	mKeyword_OF(); if (state.failed) return ;

                }
                break;
            case 61 :
                {
                	mKeyword_OR(); if (state.failed) return ;

                }
                break;
            case 62 :
                {
                	mKeyword_POINTER(); if (state.failed) return ;

                }
                break;
            case 63 :
                {
                	mKeyword_PROGRAM(); if (state.failed) return ;

                }
                break;
            case 64 :
                {
                	mKeyword_REAL(); if (state.failed) return ;

                }
                break;
            case 65 :
                {
                	mKeyword_REFERENCE(); if (state.failed) return ;

                }
                break;
            case 66 :
                {
                	mKeyword_REPEAT(); if (state.failed) return ;

                }
                break;
            case 67 :
                {
                	mKeyword_RETAIN(); if (state.failed) return ;

                }
                break;
            case 68 :
                {
                	mKeyword_RETURN(); if (state.failed) return ;

                }
                break;
            case 69 :
                {
                	mKeyword_R_EDGE(); if (state.failed) return ;

                }
                break;
            case 70 :
                {
                	mKeyword_SINT(); if (state.failed) return ;

                }
                break;
            case 71 :
                {
                	mKeyword_STRING(); if (state.failed) return ;

                }
                break;
            case 72 :
                {
                	mKeyword_STRUCT(); if (state.failed) return ;

                }
                break;
            case 73 :
                {
                	mKeyword_SUPER(); if (state.failed) return ;

                }
                break;
            case 74 :
                {
                	mKeyword_THEN(); if (state.failed) return ;

                }
                break;
            case 75 :
                {
                	mKeyword_THIS(); if (state.failed) return ;

                }
                break;
            case 76 :
                {
                	mKeyword_TIME(); if (state.failed) return ;

                }
                break;
            case 77 :
                {
                	mKeyword_TIME_OF_DAY(); if (state.failed) return ;

                }
                break;
            case 78 :
                {
                	mKeyword_TO(); if (state.failed) return ;

                }
                break;
            case 79 :
                {
                	mKeyword_TRUE(); if (state.failed) return ;

                }
                break;
            case 80 :
                {
                	mKeyword_TYPE(); if (state.failed) return ;

                }
                break;
            case 81 :
                {
                	mKeyword_UDINT(); if (state.failed) return ;

                }
                break;
            case 82 :
                {
                	mKeyword_UINT(); if (state.failed) return ;

                }
                break;
            case 83 :
                {
                	mKeyword_ULINT(); if (state.failed) return ;

                }
                break;
            case 84 :
                {
                	mKeyword_UNTIL(); if (state.failed) return ;

                }
                break;
            case 85 :
                {
                	mKeyword_USING(); if (state.failed) return ;

                }
                break;
            case 86 :
                {
                	mKeyword_USINT(); if (state.failed) return ;

                }
                break;
            case 87 :
                {
                	mKeyword_VAR(); if (state.failed) return ;

                }
                break;
            case 88 :
                {
                	mKeyword_VAR_ACCESS(); if (state.failed) return ;

                }
                break;
            case 89 :
                {
                	mKeyword_VAR_CONFIG(); if (state.failed) return ;

                }
                break;
            case 90 :
                {
                	mKeyword_VAR_EXTERNAL(); if (state.failed) return ;

                }
                break;
            case 91 :
                {
                	mKeyword_VAR_GLOBAL(); if (state.failed) return ;

                }
                break;
            case 92 :
                {
                	mKeyword_VAR_INPUT(); if (state.failed) return ;

                }
                break;
            case 93 :
                {
                	mKeyword_VAR_IN_OUT(); if (state.failed) return ;

                }
                break;
            case 94 :
                {
                	mKeyword_VAR_OUTPUT(); if (state.failed) return ;

                }
                break;
            case 95 :
                {
                	mKeyword_VAR_PARAM(); if (state.failed) return ;

                }
                break;
            case 96 :
                {
                	mKeyword_VAR_TEMP(); if (state.failed) return ;

                }
                break;
            case 97 :
                {
                	mKeyword_VIRTUAL(); if (state.failed) return ;

                }
                break;
            case 98 :
                {
                	mKeyword_WHILE(); if (state.failed) return ;

                }
                break;
            case 99 :
                {
                	mKeyword_WITH(); if (state.failed) return ;

                }
                break;
            case 100 :
                {
                	mKeyword_WORD(); if (state.failed) return ;

                }
                break;
            case 101 :
                {
                	mKeyword_WSTRING(); if (state.failed) return ;

                }
                break;
            case 102 :
                {
                	mKeyword_XOR(); if (state.failed) return ;

                }
                break;
            case 103 :
                {
                	// Alternative 103 dispatches to the TEST_LIT rule; like every other case, it
                	// returns early if that rule fails.
                	mTEST_LIT(); if (state.failed) return ;

                }
                break;
            case 104 :
                {
                	mWHITESPACE(); if (state.failed) return ;

                }
                break;
            case 105 :
                {
                	mPRAGMA(); if (state.failed) return ;

                }
                break;
            case 106 :
                {
                	mCOMMENT(); if (state.failed) return ;

                }
                break;
            case 107 :
                {
                	mCOMMENT_SINGLELINE(); if (state.failed) return ;

                }
                break;
            case 108 :
                {
                	mSpecial_POWER(); if (state.failed) return ;

                }
                break;
            case 109 :
                {
                	mSpecial_DOUBLE_PERIOD(); if (state.failed) return ;

                }
                break;
            case 110 :
                {
                	mSpecial_ASSIGN(); if (state.failed) return ;

                }
                break;
            case 111 :
                {
                	mSpecial_OUTPUT_ASSIGN(); if (state.failed) return ;

                }
                break;
            case 112 :
                {
                	mSpecial_NOT_EQUAL(); if (state.failed) return ;

                }
                break;
            case 113 :
                {
                	mSpecial_LESS_OR_EQUAL(); if (state.failed) return ;

                }
                break;
            case 114 :
                {
                	mSpecial_GREATER_OR_EQUAL(); if (state.failed) return ;

                }
                break;
            case 115 :
                {
                	mSpecial_SET_ASSIGN(); if (state.failed) return ;

                }
                break;
            case 116 :
                {
                	mSpecial_RESET_ASSIGN(); if (state.failed) return ;

                }
                break;
            case 117 :
                {
                	mLiteral_DURATION(); if (state.failed) return ;

                }
                break;
            case 118 :
                {
                	mLiteral_TIME_OF_DAY(); if (state.failed) return ;

                }
                break;
            case 119 :
                {
                	mLiteral_DATE_AND_TIME(); if (state.failed) return ;

                }
                break;
            case 120 :
                {
                	mLiteral_DATE(); if (state.failed) return ;

                }
                break;
            case 121 :
                {
                	mLiteral_LDURATION(); if (state.failed) return ;

                }
                break;
            case 122 :
                {
                	mLiteral_LTIME_OF_DAY(); if (state.failed) return ;

                }
                break;
            case 123 :
                {
                	mLiteral_LDATE_AND_TIME(); if (state.failed) return ;

                }
                break;
            case 124 :
                {
                	mLiteral_LDATE(); if (state.failed) return ;

                }
                break;
            case 125 :
                {
                	mLiteral_HEXINTEGER(); if (state.failed) return ;

                }
                break;
            case 126 :
                {
                	mLiteral_OCTINTEGER(); if (state.failed) return ;

                }
                break;
            case 127 :
                {
                	mLiteral_BININTEGER(); if (state.failed) return ;

                }
                break;
            case 128 :
                {
                	mLiteral_NUMBER(); if (state.failed) return ;

                }
                break;
            case 129 :
                {
                	mLiteral_CHARACTER_STRING(); if (state.failed) return ;

                }
                break;
            case 130 :
                {
                	mIDENTIFIER(); if (state.failed) return ;

                }
                break;
            case 131 :
                {
                	mSpecial_DEREF(); if (state.failed) return ;

                }
                break;
            case 132 :
                {
                	mSpecial_COMMA(); if (state.failed) return ;

                }
                break;
            case 133 :
                {
                	mSpecial_SEMICOLON(); if (state.failed) return ;

                }
                break;
            case 134 :
                {
                	mSpecial_COLON(); if (state.failed) return ;

                }
                break;
            case 135 :
                {
                	mSpecial_L_PAREN(); if (state.failed) return ;

                }
                break;
            case 136 :
                {
                	mSpecial_R_PAREN(); if (state.failed) return ;

                }
                break;
            case 137 :
                {
                	mSpecial_L_BRACKET(); if (state.failed) return ;

                }
                break;
            case 138 :
                {
                	mSpecial_R_BRACKET(); if (state.failed) return ;

                }
                break;
            case 139 :
                {
                	mSpecial_PLUS(); if (state.failed) return ;

                }
                break;
            case 140 :
                {
                	mSpecial_MINUS(); if (state.failed) return ;

                }
                break;
            case 141 :
                {
                	mSpecial_DIVIDE(); if (state.failed) return ;

                }
                break;
            case 142 :
                {
                	mSpecial_MULTIPLY(); if (state.failed) return ;

                }
                break;
            case 143 :
                {
                	mSpecial_AND(); if (state.failed) return ;

                }
                break;
            case 144 :
                {
                	mSpecial_PERIOD(); if (state.failed) return ;

                }
                break;
            case 145 :
                {
                	mSpecial_HASH(); if (state.failed) return ;

                }
                break;
            case 146 :
                {
                	mSpecial_EQUAL(); if (state.failed) return ;

                }
                break;
            case 147 :
                {
                	mSpecial_LESS(); if (state.failed) return ;

                }
                break;
            case 148 :
                {
                	mSpecial_GREATER(); if (state.failed) return ;

                }
                break;
            case 149 :
                {
                	// The last alternative calls mSpecial_NOT_USED, which consumes any single
                	// character and tags it Special_NOT_USED.
                	mSpecial_NOT_USED(); if (state.failed) return ;

                }
                break;

        }

    }


    #region DFA

    /// <summary>
    /// Builds every decision DFA once per lexer. Only DFA174 and DFA184 get special-state handlers,
    /// as the generated code builds them; DFA174 decides from its tables and predicates, the others
    /// (DFA184 too) by trying their alternatives (PredictByTrial).
    /// </summary>
    protected override void InitDFAs()
    {
    	// The base initialisation runs first, so that every DFA built below is created after the
    	// base lexer has finished its own set-up.
    	base.InitDFAs();
    	// Each DFA object is built with this lexer as its recognizer and stored in a field.
    	// mTokens reads dfa184, so this method must have run before the first token is requested.
    	dfa10 = new DFA10(this);
    	dfa11 = new DFA11(this);
    	dfa12 = new DFA12(this);
    	dfa13 = new DFA13(this);
    	dfa14 = new DFA14(this);
    	dfa15 = new DFA15(this);
    	dfa16 = new DFA16(this);
    	dfa23 = new DFA23(this);
    	dfa91 = new DFA91(this);
    	dfa31 = new DFA31(this);
    	dfa33 = new DFA33(this);
    	dfa35 = new DFA35(this);
    	dfa37 = new DFA37(this);
    	dfa39 = new DFA39(this);
    	dfa41 = new DFA41(this);
    	dfa43 = new DFA43(this);
    	dfa46 = new DFA46(this);
    	dfa48 = new DFA48(this);
    	dfa50 = new DFA50(this);
    	dfa52 = new DFA52(this);
    	dfa54 = new DFA54(this);
    	dfa56 = new DFA56(this);
    	dfa59 = new DFA59(this);
    	dfa61 = new DFA61(this);
    	dfa63 = new DFA63(this);
    	dfa65 = new DFA65(this);
    	dfa67 = new DFA67(this);
    	dfa70 = new DFA70(this);
    	dfa72 = new DFA72(this);
    	dfa74 = new DFA74(this);
    	dfa76 = new DFA76(this);
    	dfa79 = new DFA79(this);
    	dfa81 = new DFA81(this);
    	dfa83 = new DFA83(this);
    	dfa86 = new DFA86(this);
    	dfa88 = new DFA88(this);
    	dfa90 = new DFA90(this);
    	dfa160 = new DFA160(this);
    	dfa100 = new DFA100(this);
    	dfa102 = new DFA102(this);
    	dfa104 = new DFA104(this);
    	dfa106 = new DFA106(this);
    	dfa108 = new DFA108(this);
    	dfa110 = new DFA110(this);
    	dfa112 = new DFA112(this);
    	dfa115 = new DFA115(this);
    	dfa117 = new DFA117(this);
    	dfa119 = new DFA119(this);
    	dfa121 = new DFA121(this);
    	dfa123 = new DFA123(this);
    	dfa125 = new DFA125(this);
    	dfa128 = new DFA128(this);
    	dfa130 = new DFA130(this);
    	dfa132 = new DFA132(this);
    	dfa134 = new DFA134(this);
    	dfa136 = new DFA136(this);
    	dfa139 = new DFA139(this);
    	dfa141 = new DFA141(this);
    	dfa143 = new DFA143(this);
    	dfa145 = new DFA145(this);
    	dfa148 = new DFA148(this);
    	dfa150 = new DFA150(this);
    	dfa152 = new DFA152(this);
    	dfa155 = new DFA155(this);
    	dfa157 = new DFA157(this);
    	dfa159 = new DFA159(this);
        // dfa174 is given SpecialStateTransition174 as its handler, which means its special states
        // are resolved by the predicated logic below.
        dfa174 = new DFA174(this, new SpecialStateTransitionHandler(SpecialStateTransition174));
        // dfa184 is wired to SpecialStateTransition184 in the same way; that handler is defined
        // elsewhere in the class.
        dfa184 = new DFA184(this, new SpecialStateTransitionHandler(SpecialStateTransition184));
    }

    /// <summary>
    /// Resolves special states 0 to 3 of decision 174. For each state, it reads one lookahead value
    /// and picks a target state, running synpred5 or synpred6 only when that value is
    /// Keyword_END_SET_PROP or FUNCINVOCATIONSTAT. Any other incoming state drops to the error path
    /// at the bottom.
    /// </summary>
    private int SpecialStateTransition174(DFA dfa, int s, IIntStream _input)
    {
    	// The local input shadows the lexer's field, so LA, Index, Rewind and Seek here act on the
    	// stream the DFA passed in. EvaluatePredicate, however, reads the lexer's own input field.
    	IIntStream input = _input;
    	// _s keeps the incoming state number, because s is overwritten below and the exception
    	// must still report where the decision stopped.
    	int _s = s;
        switch ( s )
        {
               	case 0 : 
                   	// The lookahead value is read before the rewind, so the tests below use the
                   	// value at the DFA's current position.
                   	int LA174_2 = input.LA(1);
                   	 
                   	// The current index is saved so that Seek can put the stream back after Rewind
                   	// and any predicate have moved it.
                   	int index174_2 = input.Index;
                   	// Rewind with no argument returns to the most recent mark. Any predicate run
                   	// below therefore starts from that marked position, not from where LA(1) was
                   	// read.
                   	input.Rewind();
                   	s = -1;
                   	// Tests are tried in order and the first one that holds wins. For example,
                   	// Keyword_END_METHOD gives state 4 without running a predicate;
                   	// Keyword_END_SET_PROP gives 5 if synpred5 succeeds from the marked position
                   	// and 2 if it fails; an unlisted value gives 2.
                   	if ( ((LA174_2 >= FUNCTIONBLOCK && LA174_2 <= INTERFACE)) ) { s = 3; }
                   	else if ( (LA174_2 == Keyword_END_METHOD) ) { s = 4; }
                   	else if ( (LA174_2 == Keyword_END_SET_PROP) && (EvaluatePredicate(synpred5_STgrammar_fragment)) ) { s = 5; }
                   	else if ( (LA174_2 == FUNCINVOCATIONSTAT) && (EvaluatePredicate(synpred6_STgrammar_fragment)) ) { s = 6; }
                   	else s = 2;

                   	// Seeking back to the saved index restores the position the DFA expects,
                   	// whatever the rewind and any predicate did to the stream.
                   	input.Seek(index174_2);
                   	// Each case ends with s set to at least 2 through the final else, so it always
                   	// returns here; the break is not reached from states 0 to 3.
                   	if ( s >= 0 ) return s;
                   	break;
               	case 1 : 
                   	int LA174_3 = input.LA(1);
                   	 
                   	int index174_3 = input.Index;
                   	input.Rewind();
                   	s = -1;
                   	// State 1 tries the synpred5 test before the range test, while state 0 tries
                   	// the range first. The order only matters for a value that would pass more
                   	// than one test, where the earlier test wins.
                   	if ( (LA174_3 == Keyword_END_SET_PROP) && (EvaluatePredicate(synpred5_STgrammar_fragment)) ) { s = 5; }
                   	else if ( ((LA174_3 >= FUNCTIONBLOCK && LA174_3 <= INTERFACE)) ) { s = 3; }
                   	else if ( (LA174_3 == Keyword_END_METHOD) ) { s = 4; }
                   	else if ( (LA174_3 == FUNCINVOCATIONSTAT) && (EvaluatePredicate(synpred6_STgrammar_fragment)) ) { s = 6; }
                   	else s = 2;

                   	input.Seek(index174_3);
                   	if ( s >= 0 ) return s;
                   	break;
               	case 2 : 
                   	int LA174_4 = input.LA(1);
                   	 
                   	int index174_4 = input.Index;
                   	input.Rewind();
                   	s = -1;
                   	// State 2 uses the same tests and targets, in the same order, as state 1.
                   	if ( (LA174_4 == Keyword_END_SET_PROP) && (EvaluatePredicate(synpred5_STgrammar_fragment)) ) { s = 5; }
                   	else if ( ((LA174_4 >= FUNCTIONBLOCK && LA174_4 <= INTERFACE)) ) { s = 3; }
                   	else if ( (LA174_4 == Keyword_END_METHOD) ) { s = 4; }
                   	else if ( (LA174_4 == FUNCINVOCATIONSTAT) && (EvaluatePredicate(synpred6_STgrammar_fragment)) ) { s = 6; }
                   	else s = 2;

                   	input.Seek(index174_4);
                   	if ( s >= 0 ) return s;
                   	break;
               	case 3 : 
                   	int LA174_5 = input.LA(1);
                   	 
                   	int index174_5 = input.Index;
                   	input.Rewind();
                   	s = -1;
                   	// State 3 differs from the others: a value in the FUNCTIONBLOCK..INTERFACE
                   	// range leads to state 7 instead of 3. The remaining tests keep the same
                   	// targets.
                   	if ( ((LA174_5 >= FUNCTIONBLOCK && LA174_5 <= INTERFACE)) ) { s = 7; }
                   	else if ( (LA174_5 == Keyword_END_SET_PROP) && (EvaluatePredicate(synpred5_STgrammar_fragment)) ) { s = 5; }
                   	else if ( (LA174_5 == Keyword_END_METHOD) ) { s = 4; }
                   	else if ( (LA174_5 == FUNCINVOCATIONSTAT) && (EvaluatePredicate(synpred6_STgrammar_fragment)) ) { s = 6; }
                   	else s = 2;

                   	input.Seek(index174_5);
                   	if ( s >= 0 ) return s;
                   	break;
        }
        // Inside a backtracking attempt, an unresolved state is reported through state.failed and
        // a return value of -1, so an enclosing EvaluatePredicate sees a failure rather than an
        // exception.
        if (state.backtracking > 0) {state.failed = true; return -1;}
        // The exception is built from the DFA's description, the incoming state _s and the stream.
        // The value passed as the decision number is Keyword_VAR_GLOBAL.
        NoViableAltException nvae174 =
            new NoViableAltException(dfa.Description, Keyword_VAR_GLOBAL, _s, input);
        // dfa.Error is given the exception before it is thrown, so the DFA can report the failed
        // decision first.
        dfa.Error(nvae174);
        throw nvae174;
    }
    #endregion
}
}
