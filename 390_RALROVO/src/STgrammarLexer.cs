/*
 * Turns raw characters into the values behind Structured Text literals: one character of a string
 * literal, including its dollar escape pairs, and the year-month-day and hour-minute-second parts
 * of date and time literals. Each method looks ahead with input.LA, picks a branch and then
 * matches it. Results go back only through ref parameters, and only when state.backtracking is
 * zero. During speculative matching a failed match sets state.failed and returns instead of
 * throwing, so callers must check state.failed after every call.
 */
using Antlr.Runtime;
using IntStream = Antlr.Runtime.IIntStream;

#pragma warning disable 168, 219
#pragma warning disable 162


namespace RALROVO.SharkPLC.Compiler {
public partial class STgrammarLexer : Antlr.Runtime.Lexer
{
	/// <summary>
	/// Reads one string-literal character into data. If the first lookahead is EXPPRIMARY, the
	/// second lookahead value picks which two-character escape pair is matched. Otherwise any
	/// character in the listed ranges is taken as itself.
	/// </summary>
	[GrammarRuleAttribute("COMMON_CHARACTER_REP")]
	private void mCOMMON_CHARACTER_REP(ref char  data)
	{
		try
		{
			int alt7=7;
			try
			{
				// The decision only peeks at input. Nothing is consumed until the switch on alt7
				// below runs.
				int LA7_0 = input.LA(1);
				if ( (LA7_0 == EXPPRIMARY) )
				{
					switch ( input.LA(2) )
					{
					case 36:
						{
						alt7=1;
						}
						break;
					case 108:
						{
						alt7=2;
						}
						break;
					case 110:
						{
						alt7=3;
						}
						break;
					case 112:
						{
						alt7=4;
						}
						break;
					case 114:
						{
						alt7=5;
						}
						break;
					case 116:
						{
						alt7=6;
						}
						break;
					default:
						// While backtracking, an unknown second character after EXPPRIMARY makes
						// the rule fail quietly. Outside backtracking it throws
						// NoViableAltException with decision 17.
						if (state.backtracking > 0) {state.failed = true; return ;}
						NoViableAltException nvae_d7s1 =
							new NoViableAltException("", 17, 1, input);

						throw nvae_d7s1;
					}
				}
				else if ( ((LA7_0 >= 0 && LA7_0 <= 9) || (LA7_0 >= BINNUMBER && LA7_0 <= EXPPOSTFIX) || LA7_0 == EXPPREFIX || (LA7_0 >= EXPRSTAT && LA7_0 <= EXPXOR) || (LA7_0 >= FIXEDPOINTNUMBER && LA7_0 <= 65535)) )
				{
					alt7 = 7;
				} else 
				{
					// The first lookahead is outside every accepted range, so no alternative can
					// start here.
					if (state.backtracking > 0) {state.failed = true; return ;}
					NoViableAltException nvae_d7s0 =
						new NoViableAltException("", 17, 0, input);

					throw nvae_d7s0;
				}

			}
			finally 
			{
			}
			switch (alt7)
			{
			case 1 :
				// STgrammar.g:425:5: '$$'
				{
				Match("$$"); if (state.failed) return ;
				if (state.backtracking == 0)
				{
				data = '$';
				}

				}
				break;
			case 2 :
				// STgrammar.g:426:13: '$l'
				{
				Match("$l"); if (state.failed) return ;
				if (state.backtracking == 0)
				{
				// $l yields LF and $p yields form feed, alongside $n, $r and $t, which map
				// to LF, CR and TAB.
				data = (char)0x000A;
				}

				}
				break;
			case 3 :
				// STgrammar.g:427:13: '$n'
				{
				Match("$n"); if (state.failed) return ;
				if (state.backtracking == 0)
				{
				data = (char)0x000A;
				}

				}
				break;
			case 4 :
				// STgrammar.g:428:13: '$p'
				{
				Match("$p"); if (state.failed) return ;
				if (state.backtracking == 0)
				{
				data = (char)0x000C;
				}

				}
				break;
			case 5 :
				// STgrammar.g:429:13: '$r'
				{
				Match("$r"); if (state.failed) return ;
				if (state.backtracking == 0)
				{
				data = (char)0x000D;
				}

				}
				break;
			case 6 :
				// STgrammar.g:430:13: '$t'
				{
				Match("$t"); if (state.failed) return ;
				if (state.backtracking == 0)
				{
				data = (char)0x0009;
				}

				}
				break;
			case 7 :
				// STgrammar.g:431:13: ANYThatMatters
				{
				// The ANYThatMatters branch consumes exactly one character and clears any earlier
				// failure flag.
				input.LA(1);
				input.Consume();
				state.failed = false;
				if (state.backtracking == 0)
				{
				 // Text covers the token from its start up to the current position, so its last
				 // character is the one just consumed.
				 data = (char)Text[Text.Length-1]; 
				}

				}
				break;

			}
		}
		finally
		{ }
	}

    // $ANTLR start "DATE"
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_DATE() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_DATE() {}

	/// <summary>
	/// Parses a date as INTEGERNUMBER, FUNCINVOCATION, INTEGERNUMBER, FUNCINVOCATION, INTEGERNUMBER
	/// into y, mo and d. Each part is tried only if the one before it matched. The first missing
	/// part sets error and stops parsing without consuming more.
	/// </summary>
	[GrammarRuleAttribute("DATE")]
	private void mDATE(ref string y, ref string mo, ref string d, ref bool error)
	{
		try
		{
			int alt23=2;
			try
			{
				int LA23_0 = input.LA(1);
				// A number must start with a lookahead between FUNCTIONBLOCK and INTERFACE.
				// Anything else here means the year is missing.
				if ( ((LA23_0 >= FUNCTIONBLOCK && LA23_0 <= INTERFACE)) )
				{
					alt23 = 1;
				}
				else
				{
					alt23 = 2;
				}

			}
			finally 
			{
			}
			switch (alt23)
			{
			case 1 :
				{
				// Writes the year text into y. The later parts follow only if a FUNCINVOCATION
				// separator comes next.
				mINTEGERNUMBER(ref y);
				if (state.failed) return ;
				int alt20=2;
				try
				{
					int LA20_0 = input.LA(1);
					if ( (LA20_0 == FUNCINVOCATION) )
					{
						alt20 = 1;
					}
					else
					{
						alt20 = 2;
					}

				}
				finally 
				{
				}
				switch (alt20)
				{
				case 1 :
					{
					Match(FUNCINVOCATION); if (state.failed) return ;
					int alt19=2;
					try
					{
						int LA19_0 = input.LA(1);
						if ( ((LA19_0 >= FUNCTIONBLOCK && LA19_0 <= INTERFACE)) )
						{
							alt19 = 1;
						}
						else
						{
							alt19 = 2;
						}

					}
					finally 
					{
					}
					switch (alt19)
					{
					case 1 :
						{
						mINTEGERNUMBER(ref mo);
						if (state.failed) return ;
						int alt17=2;
						try
						{
							int LA17_0 = input.LA(1);
							if ( (LA17_0 == FUNCINVOCATION) )
							{
								alt17 = 1;
							}
							else
							{
								alt17 = 2;
							}

						}
						finally 
						{
						}
						switch (alt17)
						{
						case 1 :
							{
							Match(FUNCINVOCATION); if (state.failed) return ;
							int alt15=2;
							try
							{
								int LA15_0 = input.LA(1);
								if ( ((LA15_0 >= FUNCTIONBLOCK && LA15_0 <= INTERFACE)) )
								{
									alt15 = 1;
								}
								else
								{
									alt15 = 2;
								}

							}
							finally 
							{
							}
							switch (alt15)
							{
							case 1 :
								// STgrammar.g:466:66: INTEGERNUMBER
								{
								mINTEGERNUMBER(ref d);
								if (state.failed) return ;

								}
								break;
							case 2 :
								{
								if (state.backtracking == 0)
								{
								// Reaching any error branch leaves the parts read so far in place.
								// The reset after the switch then overwrites them.
								error = true;
								}

								}
								break;

							}

							}
							break;
						case 2 :
							{
							if (state.backtracking == 0)
							{
							error = true;
							}

							}
							break;

						}

						}
						break;
					case 2 :
						{
						if (state.backtracking == 0)
						{
						error = true;
						}

						}
						break;

					}

					}
					break;
				case 2 :
					{
					if (state.backtracking == 0)
					{
					error = true;
					}

					}
					break;

				}

				}
				break;
			case 2 :
				{
				if (state.backtracking == 0)
				{
				error = true;
				}

				}
				break;

			}
			if (state.backtracking == 0)
			{
			 // On any error, all three parts become "1". For example, if the year and month match
			 // but the day is missing, the year and month are also replaced, giving 1-1-1. The
			 // reset also fires if the caller passed error in already set to true.
			 if (error) { y = "1"; mo = "1"; d = "1"; } 
			}
		}
		finally
		{ }
	}

    // $ANTLR end "DATE"

    // $ANTLR start "TIME"
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_TIME() {}
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_TIME() {}

	/// <summary>
	/// Mirrors mDATE for hours, minutes and seconds, with Keyword_ADR as the separator between
	/// parts. The seconds may be an integer or a fixed-point number.
	/// </summary>
	[GrammarRuleAttribute("TIME")]
	private void mTIME(ref string h, ref string m, ref string s, ref bool error)
	{
		try
		{
			int alt22=2;
			try
			{
				int LA22_0 = input.LA(1);
				if ( ((LA22_0 >= FUNCTIONBLOCK && LA22_0 <= INTERFACE)) )
				{
					alt22 = 1;
				}
				else
				{
					alt22 = 2;
				}

			}
			finally 
			{
			}
			switch (alt22)
			{
			case 1 :
				{
				mINTEGERNUMBER(ref h);
				if (state.failed) return ;
				int alt18=2;
				try
				{
					int LA18_0 = input.LA(1);
					// Only Keyword_ADR after the hour leads on to minutes. Anything else sets
					// error.
					if ( (LA18_0 == Keyword_ADR) )
					{
						alt18 = 1;
					}
					else
					{
						alt18 = 2;
					}

				}
				finally 
				{
				}
				switch (alt18)
				{
				case 1 :
					{
					Match(Keyword_ADR); if (state.failed) return ;
					int alt17=2;
					try
					{
						int LA17_0 = input.LA(1);
						if ( ((LA17_0 >= FUNCTIONBLOCK && LA17_0 <= INTERFACE)) )
						{
							alt17 = 1;
						}
						else
						{
							alt17 = 2;
						}

					}
					finally 
					{
					}
					switch (alt17)
					{
					case 1 :
						// STgrammar.g:470:37: INTEGERNUMBER
						{
						mINTEGERNUMBER(ref m);
						if (state.failed) return ;
						int alt15=2;
						try
						{
							int LA15_0 = input.LA(1);
							if ( (LA15_0 == Keyword_ADR) )
							{
								alt15 = 1;
							}
							else
							{
								alt15 = 2;
							}

						}
						finally 
						{
						}
						switch (alt15)
						{
						case 1 :
							{
							Match(Keyword_ADR); if (state.failed) return ;
							int alt13=3;
							try
							{
								// The seconds choice needs more than one character of lookahead to
								// tell an integer from a fixed-point number, so it is made by the
								// dfa23 prediction table. Alternative 3 covers input that is
								// neither.
								alt13 = dfa23.Predict(input);
							}
							catch (NoViableAltException nvae) {
								// A failed prediction is passed up unchanged. Unlike the other
								// decisions, this one is not turned into error = true.
								throw;
							}
							finally
							{
							}
							switch (alt13)
							{
							case 1 :
								// STgrammar.g:470:62: INTEGERNUMBER
								{
								mINTEGERNUMBER(ref s);
								if (state.failed) return ;

								}
								break;
							case 2 :
								// STgrammar.g:470:78: FIXEDPOINTNUMBER
								{
								// A fixed-point value is stored as text in s, the same way an
								// integer would be.
								mFIXEDPOINTNUMBER(ref s);
								if (state.failed) return ;

								}
								break;
							case 3 :
								{
								if (state.backtracking == 0)
								{
								error = true;
								}

								}
								break;

							}

							}
							break;
						case 2 :
							{
							if (state.backtracking == 0)
							{
							error = true;
							}

							}
							break;

						}

						}
						break;
					case 2 :
						{
						if (state.backtracking == 0)
						{
						error = true;
						}

						}
						break;

					}

					}
					break;
				case 2 :
					{
					if (state.backtracking == 0)
					{
					error = true;
					}

					}
					break;

				}

				}
				break;
			case 2 :
				{
				if (state.backtracking == 0)
				{
				error = true;
				}

				}
				break;

			}
			if (state.backtracking == 0)
			{
			 // On error, h, m and s all become "0", so a partly parsed time such as hours and
			 // minutes without seconds yields 0:0:0.
			 if (error) { h = "0"; m = "0"; s = "0"; } 
			}
		}
		finally
		{ }
	}

    // $ANTLR end "TIME"

    // $ANTLR start "Literal_DURATION"
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void EnterRule_Literal_DURATION() {}
    /// <summary>
    /// These trace hooks carry the Conditional attribute, so calls to them are compiled only when
    /// the ANTLR_TRACE symbol is defined. Subclasses can still override them.
    /// </summary>
    [System.Diagnostics.Conditional("ANTLR_TRACE")]
    protected virtual void LeaveRule_Literal_DURATION() {}
}
}
