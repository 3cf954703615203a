/*
 * Recognises long time-of-day, long date-and-time and long date literals, plus hex, octal, binary
 * and decimal/real number literals, and rewrites each token's text into a value string. Each rule
 * first sets ActiveTokenErrorDesc. It then picks a prefix by looking ahead up to three characters,
 * matches '#' or a radix prefix, and calls sub-rules such as mTIME, mDATE or mHEXNUMBER. Those
 * sub-rules fill ref string parts and may raise a containsErrors flag instead of failing. Only
 * when not backtracking does a rule report errors and replace Text, using
 * FrontendHelpers.LTimeConversions for the date and time forms. Each rule writes state.type and
 * state.channel last.
 */
using System;

namespace RALROVO.SharkPLC.Compiler
{
	using Antlr.Runtime;
using Console = System.Console;

using ConditionalAttribute = System.Diagnostics.ConditionalAttribute;

using RALROVO.SharkPLC.Compiler.Resources;


	public partial class STgrammarLexer : Lexer 
	{
		// $ANTLR start "Literal_LTIME_OF_DAY"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_LTIME_OF_DAY() {  }
		/// <summary>
		/// Because of the Conditional attribute, calls to these Enter/Leave hooks are removed at
		/// compile time unless ANTLR_TRACE is defined, so they cost nothing in normal builds.
		/// </summary>
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_LTIME_OF_DAY() {  }

		// $ANTLR start Literal_LTIME_OF_DAY
		[GrammarRule("Literal_LTIME_OF_DAY")]
		private void mLiteral_LTIME_OF_DAY()
		{
			try
			{
				// The token type is held locally and copied to state.type only at the end, so an
				// early return on failure leaves state.type and state.channel unchanged.
				int _type = Literal_LTIME_OF_DAY;
				int _channel = TokenChannels.Default;
				// These defaults remain whenever mTIME does not assign a part, so the tick
				// conversion receives "0" for that part.
				string tod_hours = "0";
				string tod_minutes = "0";
				string tod_seconds = "0";

				ActiveTokenErrorDesc = ErrorMessages.Lexer_TodLit;

				bool containsErrors = false;
				// The alternative is chosen from the first three characters. "lto" selects the
				// short 'ltod' prefix and "lti" selects the keyword sub-rule; any other third
				// character fails with decision 161.
				int alt11 = 2;
				int LA11_1 = input.LA(1);

				if ( (LA11_1 == 'l'))
				{
					int LA11_2 = input.LA(2);

					if ( (LA11_2 == 't'))
					{
						int LA11_3 = input.LA(3);

						if ( (LA11_3 == 'o'))
						{
							alt11 = 1;
						}
						else if ( (LA11_3 == 'i'))
						{
							alt11 = 2;
						}
						else
						{
							// While backtracking, failure is signalled through state.failed and a
							// plain return so the caller can try another path. Outside
							// backtracking a NoViableAltException is thrown, carrying the decision
							// number and the lookahead depth that failed.
							if (state.backtracking > 0) {state.failed = true; return ;}
							NoViableAltException nvae_d11s2 =
								new NoViableAltException("", 161, 2, input);

							throw nvae_d11s2;
						}
					}
					else
					{
						if (state.backtracking > 0) {state.failed = true; return ;}
						NoViableAltException nvae_d11s1 =
							new NoViableAltException("", 161, 1, input);

						throw nvae_d11s1;
					}
				}
				else
				{
					if (state.backtracking > 0) {state.failed = true; return ;}
					NoViableAltException nvae_d11s0 =
						new NoViableAltException("", 161, 0, input);

					throw nvae_d11s0;
				}
				switch (alt11) 
				{
				case 1 :
					// STgrammar.g:3213:2: 'ltod'
					{
					Match("ltod"); if (state.failed) return ;

					}
					break;
				case 2 :
					// STgrammar.g:3213:28: Keyword_LTIME_OF_DAY
					{
					mKeyword_LTIME_OF_DAY(); if (state.failed) return ;

					}
					break;

				}


				// Both prefix forms must be followed by the '#' separator before the time value.
				mSpecial_HASH(); if (state.failed) return ;

				// mTIME signals malformed content through containsErrors rather than state.failed,
				// so a badly formed time still yields a token.
				mTIME(ref tod_hours, ref tod_minutes, ref tod_seconds, ref containsErrors); if (state.failed) return ;

				// Actions run only when backtracking is zero, so speculative matching neither
				// reports errors nor changes Text.
				if (state.backtracking == 0)
				{

					if (containsErrors)
					{
						ReportError(ErrorMessages.Lexer_TodLit_InvalidFormat);
					}

					// Text is replaced even after an error has been reported, so later stages
					// always see a tick string built from whatever parts were collected.
					Text = FrontendHelpers.LTimeConversions.ToTicks(this, tod_hours, tod_minutes, tod_seconds);
				}

				state.type = _type;
				state.channel = _channel;
			}
			finally 
			{
			}
		}
		// $ANTLR end "Literal_LTIME_OF_DAY"

		// $ANTLR start "Literal_LDATE_AND_TIME"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_LDATE_AND_TIME() {  }
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_LDATE_AND_TIME() {  }

		// $ANTLR start Literal_LDATE_AND_TIME
		[GrammarRule("Literal_LDATE_AND_TIME")]
		private void mLiteral_LDATE_AND_TIME()
		{
			try
			{
				int _type = Literal_LDATE_AND_TIME;
				int _channel = TokenChannels.Default;
				// Every date and time part defaults to "0" here, whereas mLiteral_LDATE starts its
				// parts at "1".
				string dt_year = "0";
				string dt_month = "0";
				string dt_day = "0";
				string dt_hour = "0";
				string dt_min = "0";
				string dt_sec = "0";

				ActiveTokenErrorDesc = ErrorMessages.Lexer_DtLit;
				bool containsErrors = false;

				// "ldt" selects the short prefix and "lda" selects the keyword sub-rule. Any other
				// third character fails with decision 162.
				int alt13 = 2;
				int LA13_1 = input.LA(1);

				if ( (LA13_1 == 'l'))
				{
					int LA13_2 = input.LA(2);

					if ( (LA13_2 == 'd'))
					{
						int LA13_3 = input.LA(3);

						if ( (LA13_3 == 't'))
						{
							alt13 = 1;
						}
						else if ( (LA13_3 == 'a'))
						{
							alt13 = 2;
						}
						else
						{
							if (state.backtracking > 0) {state.failed = true; return ;}
							NoViableAltException nvae_d13s2 =
								new NoViableAltException("", 162, 2, input);

							throw nvae_d13s2;
						}
					}
					else
					{
						if (state.backtracking > 0) {state.failed = true; return ;}
						NoViableAltException nvae_d13s1 =
							new NoViableAltException("", 162, 1, input);

						throw nvae_d13s1;
					}
				}
				else
				{
					if (state.backtracking > 0) {state.failed = true; return ;}
					NoViableAltException nvae_d13s0 =
						new NoViableAltException("", 162, 0, input);

					throw nvae_d13s0;
				}
				switch (alt13) 
				{
				case 1 :
					// STgrammar.g:3237:3: 'ldt'
					{
					Match("ldt"); if (state.failed) return ;

					}
					break;
				case 2 :
					// STgrammar.g:3237:31: Keyword_LDATE_AND_TIME
					{
					mKeyword_LDATE_AND_TIME(); if (state.failed) return ;

					}
					break;

				}


				mSpecial_HASH(); if (state.failed) return ;

				mDATE(ref dt_year, ref dt_month, ref dt_day, ref containsErrors); if (state.failed) return ;

				// Both of the first two branches choose alternative 1, so the choice depends only
				// on containsErrors. A clean date goes on to look for the time part; a faulty date
				// skips it and leaves the time parts at "0".
				int alt16 = 2;
				int LA16_1 = input.LA(1);

				if ( (LA16_1 == '-') && (!(containsErrors)) )
				{
					alt16 = 1;
				}
				else if ( (!(containsErrors)) )
				{
					alt16 = 1;
				}
				else
				{
					alt16 = 2;
				}
				switch (alt16) 
				{
				case 1 :
					// STgrammar.g:3244:5: {...}? =>
					{
					// Alternative 1 is entered only when containsErrors is false, so this
					// predicate passes on that path.
					if ( !(containsErrors) )
					{
					}
					else
					{
						if (state.backtracking > 0) {state.failed = true; return ;}
						throw new FailedPredicateException(input, "Literal_LDATE_AND_TIME", "!error");
					}

					// alt15 defaults to 2. Unless the next character is '-', no time part is
					// matched.
					int alt15 = 2;
					int LA15_1 = input.LA(1);

					if ( (LA15_1 == '-'))
					{
						alt15 = 1;
					}
					switch (alt15) 
					{
					case 1 :
						// STgrammar.g:3244:35: '-' TIME[ref dt_hour, ref dt_min, ref dt_sec, ref containsErrors]
						{
						Match('-'); if (state.failed) return ;
						mTIME(ref dt_hour, ref dt_min, ref dt_sec, ref containsErrors); if (state.failed) return ;

						}
						break;
					case 2 :
						// STgrammar.g:3244:101: 
						{
						// A missing '-' time part counts as malformed. The flag set here makes the
						// report below fire, while the hour, minute and second parts stay "0".
						if (state.backtracking == 0)
						{ containsErrors = true; }
						}
						break;

					}

					}
					break;

				}


				if (state.backtracking == 0)
				{
					if (containsErrors)
					{
						ReportError(ErrorMessages.Lexer_DtLit_InvalidFormat);
					}

					// All six parts are passed to the tick conversion together, whether they were
					// matched or left at their defaults.
					Text = FrontendHelpers.LTimeConversions.ToTicks(this, dt_year, dt_month, dt_day, dt_hour, dt_min, dt_sec);
				}

				state.type = _type;
				state.channel = _channel;
			}
			finally 
			{
			}
		}
		// $ANTLR end "Literal_LDATE_AND_TIME"

		// $ANTLR start "Literal_LDATE"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_LDATE() {  }
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_LDATE() {  }

		// $ANTLR start Literal_LDATE
		[GrammarRule("Literal_LDATE")]
		private void mLiteral_LDATE()
		{
			try
			{
				int _type = Literal_LDATE;
				int _channel = TokenChannels.Default;
				// Date parts default to "1", so any part mDATE leaves unassigned becomes 1 rather
				// than 0.
				string date_year = "1";
				string date_month = "1";
				string date_day = "1";

				ActiveTokenErrorDesc = ErrorMessages.Lexer_DateLit;
				bool containsErrors = false;

				int alt18 = 2;
				int LA18_1 = input.LA(1);

				// Here the third character separates the forms. "ld#" selects the short 'ld'
				// prefix and "lda" selects the keyword sub-rule. Input such as "ldt" falls to the
				// error branch with decision 165.
				if ( (LA18_1 == 'l'))
				{
					int LA18_2 = input.LA(2);

					if ( (LA18_2 == 'd'))
					{
						int LA18_3 = input.LA(3);

						if ( (LA18_3 == '#'))
						{
							alt18 = 1;
						}
						else if ( (LA18_3 == 'a'))
						{
							alt18 = 2;
						}
						else
						{
							if (state.backtracking > 0) {state.failed = true; return ;}
							NoViableAltException nvae_d18s2 =
								new NoViableAltException("", 165, 2, input);

							throw nvae_d18s2;
						}
					}
					else
					{
						if (state.backtracking > 0) {state.failed = true; return ;}
						NoViableAltException nvae_d18s1 =
							new NoViableAltException("", 165, 1, input);

						throw nvae_d18s1;
					}
				}
				else
				{
					if (state.backtracking > 0) {state.failed = true; return ;}
					NoViableAltException nvae_d18s0 =
						new NoViableAltException("", 165, 0, input);

					throw nvae_d18s0;
				}
				switch (alt18) 
				{
				case 1 :
					// STgrammar.g:3268:3: 'ld'
					{
					Match("ld"); if (state.failed) return ;

					}
					break;
				case 2 :
					// STgrammar.g:3268:27: Keyword_LDATE
					{
					mKeyword_LDATE(); if (state.failed) return ;

					}
					break;

				}


				mSpecial_HASH(); if (state.failed) return ;

				// Only a date is read; unlike the date-and-time rule, there is no '-' time part
				// here.
				mDATE(ref date_year, ref date_month, ref date_day, ref containsErrors); if (state.failed) return ;

				if (state.backtracking == 0)
				{
					if (containsErrors)
					{
						ReportError(ErrorMessages.Lexer_DateLit_InvalidFormat);
					}

					// ToTicksDate receives only year, month and day.
					Text = FrontendHelpers.LTimeConversions.ToTicksDate(this, date_year, date_month, date_day);
				}

				state.type = _type;
				state.channel = _channel;
			}
			finally 
			{
			}
		}
		// $ANTLR end "Literal_LDATE"

		// $ANTLR start "Literal_HEXINTEGER"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_HEXINTEGER() {  }
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_HEXINTEGER() {  }

		// $ANTLR start Literal_HEXINTEGER
		[GrammarRule("Literal_HEXINTEGER")]
		private void mLiteral_HEXINTEGER()
		{
			try
			{
				int _type = Literal_HEXINTEGER;
				int _channel = TokenChannels.Default;

				ActiveTokenErrorDesc = ErrorMessages.Lexer_HexLit;
				string hex_num = "0";

				// The whole "16#" prefix must match before any digit is examined.
				Match("16#"); if (state.failed) return ;

				int alt26 = 2;
				int LA26_1 = input.LA(1);

				// Only 0-9 and lowercase a-f are accepted as the first digit. For "16#g" no digit
				// is consumed, an error is reported, Text becomes "0", and 'g' is left for the
				// next token.
				if ( ((LA26_1 >= '0' && LA26_1 <= '9') || (LA26_1 >= 'a' && LA26_1 <= 'f')) )
				{
					alt26 = 1;
				}
				switch (alt26) 
				{
				case 1 :
					// STgrammar.g:3288:3: HEXNUMBER[ref hex_num]
					{
					// On success the token text becomes the string mHEXNUMBER built, not the raw
					// "16#..." input.
					mHEXNUMBER(ref hex_num); if (state.failed) return ;

					if (state.backtracking == 0)
					{
						Text = hex_num;
					}

					}
					break;
				case 2 :
					// STgrammar.g:3288:54: 
					{
					if (state.backtracking == 0)
					{
						ReportError(ErrorMessages.Lexer_HexLit_InvalidFormat);
									  Text = "0";
					}

					}
					break;

				}

				state.type = _type;
				state.channel = _channel;
			}
			finally 
			{
			}
		}
		// $ANTLR end "Literal_HEXINTEGER"

		// $ANTLR start "Literal_OCTINTEGER"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_OCTINTEGER() {  }
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_OCTINTEGER() {  }

		// $ANTLR start Literal_OCTINTEGER
		[GrammarRule("Literal_OCTINTEGER")]
		private void mLiteral_OCTINTEGER()
		{
			try
			{
				int _type = Literal_OCTINTEGER;
				int _channel = TokenChannels.Default;

				ActiveTokenErrorDesc = ErrorMessages.Lexer_OctLit;
				string oct_num = "0";

				Match("8#"); if (state.failed) return ;

				int alt27 = 2;
				int LA27_1 = input.LA(1);

				// Only 0-7 can start the octal digits. Otherwise the "8#" token is kept with Text
				// "0" and an error.
				if ( ((LA27_1 >= '0' && LA27_1 <= '7')) )
				{
					alt27 = 1;
				}
				switch (alt27) 
				{
				case 1 :
					// STgrammar.g:3302:3: OCTNUMBER[ref oct_num]
					{
					mOCTNUMBER(ref oct_num); if (state.failed) return ;

					if (state.backtracking == 0)
					{
						Text = oct_num;
					}

					}
					break;
				case 2 :
					// STgrammar.g:3302:54: 
					{
					if (state.backtracking == 0)
					{
						ReportError(ErrorMessages.Lexer_OctLit_InvalidFormat);
									  Text = "0";
					}

					}
					break;

				}

				state.type = _type;
				state.channel = _channel;
			}
			finally 
			{
			}
		}
		// $ANTLR end "Literal_OCTINTEGER"

		// $ANTLR start "Literal_BININTEGER"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_BININTEGER() {  }
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_BININTEGER() {  }

		// $ANTLR start Literal_BININTEGER
		[GrammarRule("Literal_BININTEGER")]
		private void mLiteral_BININTEGER()
		{
			try
			{
				int _type = Literal_BININTEGER;
				int _channel = TokenChannels.Default;

				ActiveTokenErrorDesc = ErrorMessages.Lexer_BinLit;
				string bin_num = "0";

				Match("2#"); if (state.failed) return ;

				int alt28 = 2;
				int LA28_1 = input.LA(1);

				// Only 0 or 1 can start the binary digits. "2#" followed by anything else yields
				// Text "0" plus an error.
				if ( ((LA28_1 >= '0' && LA28_1 <= '1')) )
				{
					alt28 = 1;
				}
				switch (alt28) 
				{
				case 1 :
					// STgrammar.g:3316:3: BINNUMBER[ref bin_num]
					{
					mBINNUMBER(ref bin_num); if (state.failed) return ;

					if (state.backtracking == 0)
					{
						Text = bin_num;
					}

					}
					break;
				case 2 :
					// STgrammar.g:3316:54: 
					{
					if (state.backtracking == 0)
					{
						ReportError(ErrorMessages.Lexer_BinLit_InvalidFormat);
									  Text = "0";
					}

					}
					break;

				}

				state.type = _type;
				state.channel = _channel;
			}
			finally 
			{
			}
		}
		// $ANTLR end "Literal_BININTEGER"

		// $ANTLR start "Literal_NUMBER"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_NUMBER() {  }
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_NUMBER() {  }

		// $ANTLR start Literal_NUMBER
		[GrammarRule("Literal_NUMBER")]
		private void mLiteral_NUMBER()
		{
			try
			{
				int _type = Literal_NUMBER;
				int _channel = TokenChannels.Default;
				string integerPart = "0";
				string exponentDigits = "0";

				// The real-literal error description is set for every branch, including the plain
				// integer case.
				ActiveTokenErrorDesc = ErrorMessages.Lexer_RealLit;

				// dfa174 predicts one of three forms: an integer with a required exponent, a
				// fixed-point number with an optional exponent, or a plain integer.
				int alt32 = 3;
				alt32 = dfa174.Predict(input);
				switch (alt32) 
				{
				case 1 :
					// STgrammar.g:3332:3: INTEGERNUMBER[ref integerPart] 'e' ('+'|'-')? INTEGERNUMBER[ref exponentDigits]
					{
					mINTEGERNUMBER(ref integerPart); if (state.failed) return ;
					Match('e'); if (state.failed) return ;
					// integerPart builds a normalised text: 'e' and a '-' sign are appended, while
					// '+' is consumed but dropped. "12e+3" becomes "12e3", and "12e-3" stays
					// "12e-3".
					if ( state.backtracking == 0 )
					{integerPart += 'e'; }
					int alt29 = 3;
					int LA29_1 = input.LA(1);

					if ( (LA29_1 == '+'))
					{
						alt29 = 1;
					}
					else if ( (LA29_1 == '-'))
					{
						alt29 = 2;
					}
					switch (alt29) 
					{
					case 1 :
						// STgrammar.g:3332:52: '+'
						{
						Match('+'); if (state.failed) return ;

						}
						break;
					case 2 :
						// STgrammar.g:3332:60: '-'
						{
						Match('-'); if (state.failed) return ;
						if ( state.backtracking == 0 )
						{integerPart += '-'; }
						}
						break;

					}

					// If no digit follows the 'e' and optional sign, the exponent is missing.
					int alt31 = 2;
					int LA31_1 = input.LA(1);

					if ( ((LA31_1 >= '0' && LA31_1 <= '9')) )
					{
						alt31 = 1;
					}
					switch (alt31) 
					{
					case 1 :
						// STgrammar.g:3332:86: INTEGERNUMBER[ref exponentDigits]
						{
						mINTEGERNUMBER(ref exponentDigits); if (state.failed) return ;

						if (state.backtracking == 0)
						{
							integerPart += exponentDigits;
						}

						}
						break;
					case 2 :
						// STgrammar.g:3336:72: 
						{
						if (state.backtracking == 0)
						{
							ReportError(ErrorMessages.Lexer_RealLit_InvalidFormat);
												  // The whole literal text collapses to "0", but the
												  // token is still typed Literal_REAL below.
												  integerPart = "0";
						}

						}
						break;

					}

					// The token type is switched from Literal_NUMBER to Literal_REAL, so
					// state.type at the end differs from the rule's own type.
					if ( state.backtracking == 0 )
					{Text = integerPart; _type = Literal_REAL; }
					}
					break;
				case 2 :
					// STgrammar.g:3337:5: FIXEDPOINTNUMBER[ref integerPart] ('e' ('+'|'-')? INTEGERNUMBER[ref exponentDigits])?
					{
					// The fixed-point text from mFIXEDPOINTNUMBER starts integerPart, and an
					// exponent is optional here. Without an 'e', the text is used as is.
					mFIXEDPOINTNUMBER(ref integerPart); if (state.failed) return ;
					int alt35 = 2;
					int LA35_1 = input.LA(1);

					if ( (LA35_1 == 'e'))
					{
						alt35 = 1;
					}
					switch (alt35) 
					{
					case 1 :
						// STgrammar.g:3338:9: 'e' ('+'|'-')? INTEGERNUMBER[ref exponentDigits]
						{
						// This is the same exponent handling as the first alternative: '+' is
						// dropped, '-' is kept, and missing digits reset the text to "0".
						Match('e'); if (state.failed) return ;
						if ( state.backtracking == 0 )
						{integerPart += 'e'; }
						int alt33 = 3;
						int LA33_1 = input.LA(1);

						if ( (LA33_1 == '+'))
						{
							alt33 = 1;
						}
						else if ( (LA33_1 == '-'))
						{
							alt33 = 2;
						}
						switch (alt33) 
						{
						case 1 :
							// STgrammar.g:3338:56: '+'
							{
							Match('+'); if (state.failed) return ;

							}
							break;
						case 2 :
							// STgrammar.g:3338:64: '-'
							{
							Match('-'); if (state.failed) return ;
							if ( state.backtracking == 0 )
							{integerPart += '-'; }
							}
							break;

						}

						int alt34 = 2;
						int LA34_1 = input.LA(1);

						if ( ((LA34_1 >= '0' && LA34_1 <= '9')) )
						{
							alt34 = 1;
						}
						switch (alt34) 
						{
						case 1 :
							// STgrammar.g:3338:90: INTEGERNUMBER[ref exponentDigits]
							{
							mINTEGERNUMBER(ref exponentDigits); if (state.failed) return ;

							if (state.backtracking == 0)
							{
								integerPart += exponentDigits;
							}

							}
							break;
						case 2 :
							// STgrammar.g:3342:76: 
							{
							if (state.backtracking == 0)
							{
								ReportError(ErrorMessages.Lexer_RealLit_InvalidFormat);
															  integerPart = "0";
							}

							}
							break;

						}

						}
						break;

					}


					if ( state.backtracking == 0 )
					{Text = integerPart; _type = Literal_REAL; }
					}
					break;
				case 3 :
					// STgrammar.g:3345:5: INTEGERNUMBER[ref integerPart]
					{
					// A bare integer keeps its digit text and is retyped as Literal_INTEGER.
					mINTEGERNUMBER(ref integerPart); if (state.failed) return ;

					if (state.backtracking == 0)
					{
						Text = integerPart;
									  _type = Literal_INTEGER;
					}

					}
					break;

				}
				// state.type receives whichever of Literal_REAL or Literal_INTEGER the chosen
				// branch set. Literal_NUMBER itself stays only if no action ran during
				// backtracking.
				state.type = _type;
				state.channel = _channel;
			}
			finally 
			{
			}
		}
		// $ANTLR end "Literal_NUMBER"

		// $ANTLR start "Literal_CHARACTER_STRING"
		[Conditional("ANTLR_TRACE")]
		protected virtual void EnterRule_Literal_CHARACTER_STRING() {  }
		/// <summary>
		/// The character-string rule's trace hooks follow the same ANTLR_TRACE pattern as every
		/// rule above.
		/// </summary>
		[Conditional("ANTLR_TRACE")]
		protected virtual void LeaveRule_Literal_CHARACTER_STRING() {  }
	}
}
