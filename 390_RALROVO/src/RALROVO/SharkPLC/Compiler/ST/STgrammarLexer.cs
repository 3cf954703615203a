using System.Diagnostics;
using Antlr.Runtime;
namespace RALROVO.SharkPLC.Compiler {
#pragma warning disable 162, 219
public partial class STgrammarLexer : Lexer {
	/// <summary>
	/// Matches the four characters of 'this' as one Keyword_THIS token. Unlike the rules after it,
	/// it makes no hook, EnterRule or TraceIn call, so rule-entry bookkeeping and tracing never
	/// record it, and its finally block is empty.
	/// </summary>
	[GrammarRule("Keyword_THIS")]
	private void mKeyword_THIS()
	{
		// _type holds this rule's token-type constant and _channel the default channel; both stay
		// local until the whole literal has matched and are published only at the end.
		try { int _type = Keyword_THIS; int _channel = TokenChannels.Default;
			// ST_V3.g:33:15: ( 'this' ) // ruleBlockSingleAlt
			// ST_V3.g:34:5: 'this' // ruleBlockSingleAlt
			{
				DebugLocation(33, 11);
				// Match walks the literal one character at a time against input.LA(1), consuming
				// each character that agrees. On the first mismatch it sets state.failed and
				// returns while backtracking, or throws otherwise. Characters matched before the
				// mismatch have already been consumed by then. The failed check returns before
				// state.type is written, so a speculative failure never leaves this rule's type
				// behind.
				Match("this"); if (state.failed) return;
				DebugLocation(34, 7);
				// Writing type and channel into the shared state, rather than returning them, is
				// how the result reaches the base Lexer, which builds the emitted token from
				// state.type and state.channel after the rule returns.
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
		}
	}
	// $ANTLR start "Keyword_TIME"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_TIME() {}
	/// <summary>
	/// The Conditional attribute makes the compiler drop every call to this hook unless ANTLR_TRACE
	/// is defined where the call is compiled; because it is virtual, a subclass can override it to
	/// observe rule exits.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_TIME() {}
	// $ANTLR end "Keyword_TIME"
	[GrammarRule("Keyword_TIME")]
	private void mKeyword_TIME()
	{
		// The hook, EnterRule and TraceIn run before the try, so entry is recorded even when the
		// match later fails; the paired calls in finally keep every entry matched by an exit. The
		// 33 passed to both is this rule's index and reappears in the finally calls.
		EnterRule_Keyword_TIME();
		EnterRule("Keyword_TIME", 33);
		TraceIn("Keyword_TIME", 33);
		// Worked example: on input 'timer', Match consumes t, i, m and e and succeeds, leaving 'r'
		// unread. Nothing here looks past the literal, so choosing this token over an identifier
		// or over 'time_of_day' is left to whatever dispatches to the rule methods.
		try { int _type = Keyword_TIME; int _channel = TokenChannels.Default;
			// ST_V3.g:38:14: ( 'time' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:39:5: 'time' // ruleBlockSingleAlt
			{
				DebugLocation(39, 5);
				Match("time"); if (state.failed) return;
				DebugLocation(39, 12);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			// These three calls run on every exit path, including the early return after a failed
			// Match and any exception Match throws.
			TraceOut("Keyword_TIME", 33);
			LeaveRule("Keyword_TIME", 33);
			LeaveRule_Keyword_TIME();
		}
	}
	// $ANTLR start "Keyword_TIME_OF_DAY"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_TIME_OF_DAY() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_TIME_OF_DAY() {}
	// $ANTLR end "Keyword_TIME_OF_DAY"
	[GrammarRule("Keyword_TIME_OF_DAY")]
	private void mKeyword_TIME_OF_DAY()
	{
		EnterRule_Keyword_TIME_OF_DAY();
		EnterRule("Keyword_TIME_OF_DAY", 34);
		TraceIn("Keyword_TIME_OF_DAY", 34);
		try { int _type = Keyword_TIME_OF_DAY; int _channel = TokenChannels.Default;
			// ST_V3.g:43:19: ( 'time_of_day' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:44:5: 'time_of_day' // ruleBlockSingleAlt
			{
				DebugLocation(44, 5);
				// Eleven characters. On 'time_of' followed by end of input, Match consumes seven
				// characters and then finds end of input where 'd' is expected. Outside
				// backtracking that surfaces as an exception, after the finally block has run.
				Match("time_of_day"); if (state.failed) return;
				DebugLocation(44, 18);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_TIME_OF_DAY", 34);
			LeaveRule("Keyword_TIME_OF_DAY", 34);
			LeaveRule_Keyword_TIME_OF_DAY();
		}
	}
	// $ANTLR start "Keyword_TO"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_TO() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_TO() {}
	// $ANTLR end "Keyword_TO"
	[GrammarRule("Keyword_TO")]
	private void mKeyword_TO()
	{
		EnterRule_Keyword_TO();
		EnterRule("Keyword_TO", 35);
		TraceIn("Keyword_TO", 35);
		try { int _type = Keyword_TO; int _channel = TokenChannels.Default;
			// ST_V3.g:47:12: ( 'to' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:48:5: 'to' // ruleBlockSingleAlt
			{
				DebugLocation(48, 5);
				// Only two characters. On 'top' this succeeds after 't' and 'o' and leaves 'p'; on
				// 'tx' it fails at the second character, with 't' already consumed.
				Match("to"); if (state.failed) return;
				DebugLocation(48, 10);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_TO", 35);
			LeaveRule("Keyword_TO", 35);
			LeaveRule_Keyword_TO();
		}
	}
	// $ANTLR start "Keyword_TRUE"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_TRUE() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_TRUE() {}
	// $ANTLR end "Keyword_TRUE"
	[GrammarRule("Keyword_TRUE")]
	private void mKeyword_TRUE()
	{
		EnterRule_Keyword_TRUE();
		EnterRule("Keyword_TRUE", 36);
		TraceIn("Keyword_TRUE", 36);
		try { int _type = Keyword_TRUE; int _channel = TokenChannels.Default;
			// ST_V3.g:51:13: ( 'true' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:52:5: 'true' // ruleBlockSingleAlt
			{
				DebugLocation(52, 5);
				// Worked example: on 'tru' followed by end of input, with state.backtracking at 1,
				// Match consumes three characters, sets state.failed and returns. The check here
				// then returns too, so state.type and state.channel keep whatever they held
				// before.
				Match("true"); if (state.failed) return;
				DebugLocation(52, 13);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_TRUE", 36);
			LeaveRule("Keyword_TRUE", 36);
			LeaveRule_Keyword_TRUE();
		}
	}
	// $ANTLR start "Keyword_TYPE"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_TYPE() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_TYPE() {}
	// $ANTLR end "Keyword_TYPE"
	[GrammarRule("Keyword_TYPE")]
	private void mKeyword_TYPE()
	{
		EnterRule_Keyword_TYPE();
		EnterRule("Keyword_TYPE", 37);
		TraceIn("Keyword_TYPE", 37);
		try { int _type = Keyword_TYPE; int _channel = TokenChannels.Default;
			// ST_V3.g:56:13: ( 'type' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:57:5: 'type' // ruleBlockSingleAlt
			{
				DebugLocation(57, 5);
				// 'type' and 'true' share only their first character. Given 'true', this method
				// consumes 't' and fails on 'r' where 'y' is required.
				Match("type"); if (state.failed) return;
				DebugLocation(57, 14);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_TYPE", 37);
			LeaveRule("Keyword_TYPE", 37);
			LeaveRule_Keyword_TYPE();
		}
	}
	// $ANTLR start "Keyword_UDINT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_UDINT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_UDINT() {}
	// $ANTLR end "Keyword_UDINT"
	[GrammarRule("Keyword_UDINT")]
	private void mKeyword_UDINT()
	{
		EnterRule_Keyword_UDINT();
		EnterRule("Keyword_UDINT", 38);
		TraceIn("Keyword_UDINT", 38);
		try { int _type = Keyword_UDINT; int _channel = TokenChannels.Default;
			// ST_V3.g:61:14: ( 'udint' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:62:5: 'udint' // ruleBlockSingleAlt
			{
				DebugLocation(62, 5);
				// Given 'uint', this matches 'u' and then fails on 'i' where 'd' is required, so
				// one character is consumed before the failure.
				Match("udint"); if (state.failed) return;
				DebugLocation(62, 14);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_UDINT", 38);
			LeaveRule("Keyword_UDINT", 38);
			LeaveRule_Keyword_UDINT();
		}
	}
	// $ANTLR start "Keyword_UINT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_UINT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_UINT() {}
	// $ANTLR end "Keyword_UINT"
	[GrammarRule("Keyword_UINT")]
	private void mKeyword_UINT()
	{
		EnterRule_Keyword_UINT();
		EnterRule("Keyword_UINT", 39);
		TraceIn("Keyword_UINT", 39);
		try { int _type = Keyword_UINT; int _channel = TokenChannels.Default;
			// ST_V3.g:66:13: ( 'uint' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:67:5: 'uint' // ruleBlockSingleAlt
			{
				DebugLocation(67, 5);
				// Four characters. Given 'uint8' it succeeds and leaves '8' for the next token,
				// because no check follows the literal.
				Match("uint"); if (state.failed) return;
				DebugLocation(67, 13);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_UINT", 39);
			LeaveRule("Keyword_UINT", 39);
			LeaveRule_Keyword_UINT();
		}
	}
	// $ANTLR start "Keyword_ULINT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_ULINT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_ULINT() {}
	// $ANTLR end "Keyword_ULINT"
	[GrammarRule("Keyword_ULINT")]
	private void mKeyword_ULINT()
	{
		EnterRule_Keyword_ULINT();
		EnterRule("Keyword_ULINT", 40);
		TraceIn("Keyword_ULINT", 40);
		try { int _type = Keyword_ULINT; int _channel = TokenChannels.Default;
			// ST_V3.g:71:14: ( 'ulint' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:72:5: 'ulint' // ruleBlockSingleAlt
			{
				DebugLocation(72, 5);
				// 'ulint' differs from 'udint' and 'usint' only in its second character, which is
				// exactly where a mismatch against those inputs is detected.
				Match("ulint"); if (state.failed) return;
				DebugLocation(72, 14);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_ULINT", 40);
			LeaveRule("Keyword_ULINT", 40);
			LeaveRule_Keyword_ULINT();
		}
	}
	// $ANTLR start "Keyword_UNTIL"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_UNTIL() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_UNTIL() {}
	// $ANTLR end "Keyword_UNTIL"
	[GrammarRule("Keyword_UNTIL")]
	private void mKeyword_UNTIL()
	{
		EnterRule_Keyword_UNTIL();
		EnterRule("Keyword_UNTIL", 41);
		TraceIn("Keyword_UNTIL", 41);
		try { int _type = Keyword_UNTIL; int _channel = TokenChannels.Default;
			// ST_V3.g:76:14: ( 'until' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:77:5: 'until' // ruleBlockSingleAlt
			{
				DebugLocation(77, 5);
				// Five characters. With 'unti' at end of input, four characters are consumed and
				// the fifth comparison fails.
				Match("until"); if (state.failed) return;
				DebugLocation(77, 15);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_UNTIL", 41);
			LeaveRule("Keyword_UNTIL", 41);
			LeaveRule_Keyword_UNTIL();
		}
	}
	// $ANTLR start "Keyword_USING"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_USING() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_USING() {}
	// $ANTLR end "Keyword_USING"
	[GrammarRule("Keyword_USING")]
	private void mKeyword_USING()
	{
		EnterRule_Keyword_USING();
		EnterRule("Keyword_USING", 42);
		TraceIn("Keyword_USING", 42);
		try { int _type = Keyword_USING; int _channel = TokenChannels.Default;
			// ST_V3.g:81:14: ( 'using' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:82:5: 'using' // ruleBlockSingleAlt
			{
				DebugLocation(82, 5);
				// 'using' and 'usint' agree on u, s, i and n and diverge at the fifth character,
				// 'g' against 't'. On 'usint' this method therefore consumes four characters
				// before failing.
				Match("using"); if (state.failed) return;
				DebugLocation(82, 15);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_USING", 42);
			LeaveRule("Keyword_USING", 42);
			LeaveRule_Keyword_USING();
		}
	}
	// $ANTLR start "Keyword_USINT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_USINT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_USINT() {}
	// $ANTLR end "Keyword_USINT"
	[GrammarRule("Keyword_USINT")]
	private void mKeyword_USINT()
	{
		EnterRule_Keyword_USINT();
		EnterRule("Keyword_USINT", 43);
		TraceIn("Keyword_USINT", 43);
		try { int _type = Keyword_USINT; int _channel = TokenChannels.Default;
			// ST_V3.g:86:14: ( 'usint' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:87:5: 'usint' // ruleBlockSingleAlt
			{
				DebugLocation(87, 5);
				// The mirror case of the rule above: on 'using' it consumes four characters and
				// fails where 't' is expected.
				Match("usint"); if (state.failed) return;
				DebugLocation(87, 14);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_USINT", 43);
			LeaveRule("Keyword_USINT", 43);
			LeaveRule_Keyword_USINT();
		}
	}
	// $ANTLR start "Keyword_VAR"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR() {}
	// $ANTLR end "Keyword_VAR"
	[GrammarRule("Keyword_VAR")]
	private void mKeyword_VAR()
	{
		EnterRule_Keyword_VAR();
		EnterRule("Keyword_VAR", 44);
		TraceIn("Keyword_VAR", 44);
		try { int _type = Keyword_VAR; int _channel = TokenChannels.Default;
			// ST_V3.g:91:13: ( 'var' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:92:5: 'var' // ruleBlockSingleAlt
			{
				DebugLocation(92, 5);
				// 'var' is a prefix of every var_ literal below. On 'var_temp' this succeeds after
				// three characters and leaves '_temp', so a longer var_ keyword is recognised only
				// if its own rule is chosen instead of this one.
				Match("var"); if (state.failed) return;
				DebugLocation(92, 13);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR", 44);
			LeaveRule("Keyword_VAR", 44);
			LeaveRule_Keyword_VAR();
		}
	}
	// $ANTLR start "Keyword_VAR_ACCESS"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_ACCESS() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_ACCESS() {}
	// $ANTLR end "Keyword_VAR_ACCESS"
	[GrammarRule("Keyword_VAR_ACCESS")]
	private void mKeyword_VAR_ACCESS()
	{
		EnterRule_Keyword_VAR_ACCESS();
		EnterRule("Keyword_VAR_ACCESS", 45);
		TraceIn("Keyword_VAR_ACCESS", 45);
		try { int _type = Keyword_VAR_ACCESS; int _channel = TokenChannels.Default;
			// ST_V3.g:96:19: ( 'var_access' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:97:5: 'var_access' // ruleBlockSingleAlt
			{
				DebugLocation(97, 5);
				// Ten characters including the underscore. Because of the shared 'var_' prefix, a
				// mismatch against another var_ keyword is found no earlier than the fifth
				// character.
				Match("var_access"); if (state.failed) return;
				DebugLocation(97, 18);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_ACCESS", 45);
			LeaveRule("Keyword_VAR_ACCESS", 45);
			LeaveRule_Keyword_VAR_ACCESS();
		}
	}
	// $ANTLR start "Keyword_VAR_CONFIG"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_CONFIG() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_CONFIG() {}
	// $ANTLR end "Keyword_VAR_CONFIG"
	[GrammarRule("Keyword_VAR_CONFIG")]
	private void mKeyword_VAR_CONFIG()
	{
		EnterRule_Keyword_VAR_CONFIG();
		EnterRule("Keyword_VAR_CONFIG", 46);
		TraceIn("Keyword_VAR_CONFIG", 46);
		try { int _type = Keyword_VAR_CONFIG; int _channel = TokenChannels.Default;
			// ST_V3.g:101:19: ( 'var_config' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:102:5: 'var_config' // ruleBlockSingleAlt
			{
				DebugLocation(102, 5);
				// Against 'var_const' it consumes 'var_con' and then fails at 'f' against 's',
				// seven characters in.
				Match("var_config"); if (state.failed) return;
				DebugLocation(102, 18);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_CONFIG", 46);
			LeaveRule("Keyword_VAR_CONFIG", 46);
			LeaveRule_Keyword_VAR_CONFIG();
		}
	}
	// $ANTLR start "Keyword_VAR_EXTERNAL"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_EXTERNAL() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_EXTERNAL() {}
	// $ANTLR end "Keyword_VAR_EXTERNAL"
	[GrammarRule("Keyword_VAR_EXTERNAL")]
	private void mKeyword_VAR_EXTERNAL()
	{
		EnterRule_Keyword_VAR_EXTERNAL();
		EnterRule("Keyword_VAR_EXTERNAL", 47);
		TraceIn("Keyword_VAR_EXTERNAL", 47);
		try { int _type = Keyword_VAR_EXTERNAL; int _channel = TokenChannels.Default;
			// ST_V3.g:106:20: ( 'var_external' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:107:5: 'var_external' // ruleBlockSingleAlt
			{
				DebugLocation(107, 5);
				// At twelve characters this is the longest literal among these rules.
				Match("var_external"); if (state.failed) return;
				DebugLocation(107, 19);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_EXTERNAL", 47);
			LeaveRule("Keyword_VAR_EXTERNAL", 47);
			LeaveRule_Keyword_VAR_EXTERNAL();
		}
	}
	// $ANTLR start "Keyword_VAR_GLOBAL"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_GLOBAL() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_GLOBAL() {}
	// $ANTLR end "Keyword_VAR_GLOBAL"
	[GrammarRule("Keyword_VAR_GLOBAL")]
	private void mKeyword_VAR_GLOBAL()
	{
		EnterRule_Keyword_VAR_GLOBAL();
		EnterRule("Keyword_VAR_GLOBAL", 48);
		TraceIn("Keyword_VAR_GLOBAL", 48);
		try { int _type = Keyword_VAR_GLOBAL; int _channel = TokenChannels.Default;
			// ST_V3.g:111:18: ( 'var_global' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:112:5: 'var_global' // ruleBlockSingleAlt
			{
				DebugLocation(112, 5);
				Match("var_global"); if (state.failed) return;
				DebugLocation(112, 18);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_GLOBAL", 48);
			LeaveRule("Keyword_VAR_GLOBAL", 48);
			LeaveRule_Keyword_VAR_GLOBAL();
		}
	}
	// $ANTLR start "Keyword_VAR_INPUT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_INPUT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_INPUT() {}
	// $ANTLR end "Keyword_VAR_INPUT"
	[GrammarRule("Keyword_VAR_INPUT")]
	private void mKeyword_VAR_INPUT()
	{
		EnterRule_Keyword_VAR_INPUT();
		EnterRule("Keyword_VAR_INPUT", 49);
		TraceIn("Keyword_VAR_INPUT", 49);
		try { int _type = Keyword_VAR_INPUT; int _channel = TokenChannels.Default;
			// ST_V3.g:116:17: ( 'var_input' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:117:5: 'var_input' // ruleBlockSingleAlt
			{
				DebugLocation(117, 5);
				// 'var_input' and 'var_in_out' share 'var_in' and split at the seventh character,
				// 'p' against '_'. Feeding 'var_in_out' here consumes six characters before
				// failing.
				Match("var_input"); if (state.failed) return;
				DebugLocation(117, 17);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_INPUT", 49);
			LeaveRule("Keyword_VAR_INPUT", 49);
			LeaveRule_Keyword_VAR_INPUT();
		}
	}
	// $ANTLR start "Keyword_VAR_IN_OUT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_IN_OUT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_IN_OUT() {}
	// $ANTLR end "Keyword_VAR_IN_OUT"
	[GrammarRule("Keyword_VAR_IN_OUT")]
	private void mKeyword_VAR_IN_OUT()
	{
		EnterRule_Keyword_VAR_IN_OUT();
		EnterRule("Keyword_VAR_IN_OUT", 50);
		TraceIn("Keyword_VAR_IN_OUT", 50);
		try { int _type = Keyword_VAR_IN_OUT; int _channel = TokenChannels.Default;
			// ST_V3.g:121:18: ( 'var_in_out' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:122:5: 'var_in_out' // ruleBlockSingleAlt
			{
				DebugLocation(122, 5);
				// The reverse of the case above: on 'var_input' six characters match and the
				// seventh, 'p', fails against '_'.
				Match("var_in_out"); if (state.failed) return;
				DebugLocation(122, 18);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_IN_OUT", 50);
			LeaveRule("Keyword_VAR_IN_OUT", 50);
			LeaveRule_Keyword_VAR_IN_OUT();
		}
	}
	// $ANTLR start "Keyword_VAR_OUTPUT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_OUTPUT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_OUTPUT() {}
	// $ANTLR end "Keyword_VAR_OUTPUT"
	[GrammarRule("Keyword_VAR_OUTPUT")]
	private void mKeyword_VAR_OUTPUT()
	{
		EnterRule_Keyword_VAR_OUTPUT();
		EnterRule("Keyword_VAR_OUTPUT", 51);
		TraceIn("Keyword_VAR_OUTPUT", 51);
		try { int _type = Keyword_VAR_OUTPUT; int _channel = TokenChannels.Default;
			// ST_V3.g:126:18: ( 'var_output' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:127:5: 'var_output' // ruleBlockSingleAlt
			{
				DebugLocation(127, 5);
				// On 'var_out' at end of input, seven characters are consumed and the rule fails
				// where 'p' is expected.
				Match("var_output"); if (state.failed) return;
				DebugLocation(127, 19);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_OUTPUT", 51);
			LeaveRule("Keyword_VAR_OUTPUT", 51);
			LeaveRule_Keyword_VAR_OUTPUT();
		}
	}
	// $ANTLR start "Keyword_VAR_PARAM"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_PARAM() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_PARAM() {}
	// $ANTLR end "Keyword_VAR_PARAM"
	[GrammarRule("Keyword_VAR_PARAM")]
	private void mKeyword_VAR_PARAM()
	{
		EnterRule_Keyword_VAR_PARAM();
		EnterRule("Keyword_VAR_PARAM", 52);
		TraceIn("Keyword_VAR_PARAM", 52);
		try { int _type = Keyword_VAR_PARAM; int _channel = TokenChannels.Default;
			// ST_V3.g:131:17: ( 'var_param' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:132:5: 'var_param' // ruleBlockSingleAlt
			{
				DebugLocation(132, 5);
				// Nine characters. It diverges from 'var_output' at the fifth character, 'p'
				// against 'o'.
				Match("var_param"); if (state.failed) return;
				DebugLocation(132, 17);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_PARAM", 52);
			LeaveRule("Keyword_VAR_PARAM", 52);
			LeaveRule_Keyword_VAR_PARAM();
		}
	}
	// $ANTLR start "Keyword_VAR_TEMP"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VAR_TEMP() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VAR_TEMP() {}
	// $ANTLR end "Keyword_VAR_TEMP"
	[GrammarRule("Keyword_VAR_TEMP")]
	private void mKeyword_VAR_TEMP()
	{
		EnterRule_Keyword_VAR_TEMP();
		EnterRule("Keyword_VAR_TEMP", 53);
		TraceIn("Keyword_VAR_TEMP", 53);
		try { int _type = Keyword_VAR_TEMP; int _channel = TokenChannels.Default;
			// ST_V3.g:136:16: ( 'var_temp' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:137:5: 'var_temp' // ruleBlockSingleAlt
			{
				DebugLocation(137, 5);
				// At eight characters, 'var_temp' is the shortest of the var_ literals.
				Match("var_temp"); if (state.failed) return;
				DebugLocation(137, 16);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VAR_TEMP", 53);
			LeaveRule("Keyword_VAR_TEMP", 53);
			LeaveRule_Keyword_VAR_TEMP();
		}
	}
	// $ANTLR start "Keyword_VIRTUAL"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_VIRTUAL() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_VIRTUAL() {}
	// $ANTLR end "Keyword_VIRTUAL"
	[GrammarRule("Keyword_VIRTUAL")]
	private void mKeyword_VIRTUAL()
	{
		EnterRule_Keyword_VIRTUAL();
		EnterRule("Keyword_VIRTUAL", 54);
		TraceIn("Keyword_VIRTUAL", 54);
		try { int _type = Keyword_VIRTUAL; int _channel = TokenChannels.Default;
			// ST_V3.g:141:16: ( 'virtual' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:142:5: 'virtual' // ruleBlockSingleAlt
			{
				DebugLocation(142, 5);
				// Seven characters. 'virtual' splits from 'var' at the second character, 'i'
				// against 'a'.
				Match("virtual"); if (state.failed) return;
				DebugLocation(142, 16);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_VIRTUAL", 54);
			LeaveRule("Keyword_VIRTUAL", 54);
			LeaveRule_Keyword_VIRTUAL();
		}
	}
	// $ANTLR start "Keyword_WHILE"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_WHILE() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_WHILE() {}
	// $ANTLR end "Keyword_WHILE"
	[GrammarRule("Keyword_WHILE")]
	private void mKeyword_WHILE()
	{
		EnterRule_Keyword_WHILE();
		EnterRule("Keyword_WHILE", 55);
		TraceIn("Keyword_WHILE", 55);
		try { int _type = Keyword_WHILE; int _channel = TokenChannels.Default;
			// ST_V3.g:146:16: ( 'while' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:147:5: 'while' // ruleBlockSingleAlt
			{
				DebugLocation(147, 5);
				// 'while' and 'with' share only 'w'. On 'with' this consumes 'w' and fails at 'i'
				// against 'h'.
				Match("while"); if (state.failed) return;
				DebugLocation(147, 15);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_WHILE", 55);
			LeaveRule("Keyword_WHILE", 55);
			LeaveRule_Keyword_WHILE();
		}
	}
	// $ANTLR start "Keyword_WITH"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_WITH() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_WITH() {}
	// $ANTLR end "Keyword_WITH"
	[GrammarRule("Keyword_WITH")]
	private void mKeyword_WITH()
	{
		EnterRule_Keyword_WITH();
		EnterRule("Keyword_WITH", 56);
		TraceIn("Keyword_WITH", 56);
		try { int _type = Keyword_WITH; int _channel = TokenChannels.Default;
			// ST_V3.g:151:15: ( 'with' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:152:5: 'with' // ruleBlockSingleAlt
			{
				DebugLocation(152, 5);
				Match("with"); if (state.failed) return;
				DebugLocation(152, 13);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_WITH", 56);
			LeaveRule("Keyword_WITH", 56);
			LeaveRule_Keyword_WITH();
		}
	}
	// $ANTLR start "Keyword_WORD"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_WORD() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_WORD() {}
	// $ANTLR end "Keyword_WORD"
	[GrammarRule("Keyword_WORD")]
	private void mKeyword_WORD()
	{
		EnterRule_Keyword_WORD();
		EnterRule("Keyword_WORD", 57);
		TraceIn("Keyword_WORD", 57);
		try { int _type = Keyword_WORD; int _channel = TokenChannels.Default;
			// ST_V3.g:156:14: ( 'word' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:157:5: 'word' // ruleBlockSingleAlt
			{
				DebugLocation(157, 5);
				// 'word' and 'wstring' also share only 'w'. On 'wstring' this fails at the second
				// character.
				Match("word"); if (state.failed) return;
				DebugLocation(157, 14);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_WORD", 57);
			LeaveRule("Keyword_WORD", 57);
			LeaveRule_Keyword_WORD();
		}
	}
	// $ANTLR start "Keyword_WSTRING"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_WSTRING() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_WSTRING() {}
	// $ANTLR end "Keyword_WSTRING"
	[GrammarRule("Keyword_WSTRING")]
	private void mKeyword_WSTRING()
	{
		EnterRule_Keyword_WSTRING();
		EnterRule("Keyword_WSTRING", 58);
		TraceIn("Keyword_WSTRING", 58);
		try { int _type = Keyword_WSTRING; int _channel = TokenChannels.Default;
			// ST_V3.g:161:17: ( 'wstring' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:162:5: 'wstring' // ruleBlockSingleAlt
			{
				DebugLocation(162, 5);
				// Seven characters. On 'wstr' at end of input it consumes four and fails.
				Match("wstring"); if (state.failed) return;
				DebugLocation(162, 17);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_WSTRING", 58);
			LeaveRule("Keyword_WSTRING", 58);
			LeaveRule_Keyword_WSTRING();
		}
	}
	// $ANTLR start "Keyword_XOR"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Keyword_XOR() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Keyword_XOR() {}
	// $ANTLR end "Keyword_XOR"
	[GrammarRule("Keyword_XOR")]
	private void mKeyword_XOR()
	{
		EnterRule_Keyword_XOR();
		EnterRule("Keyword_XOR", 59);
		TraceIn("Keyword_XOR", 59);
		try { int _type = Keyword_XOR; int _channel = TokenChannels.Default;
			// ST_V3.g:166:13: ( 'xor' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:167:5: 'xor' // ruleBlockSingleAlt
			{
				DebugLocation(167, 5);
				// Three characters, and the only literal here that begins with 'x'.
				Match("xor"); if (state.failed) return;
				DebugLocation(167, 12);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Keyword_XOR", 59);
			LeaveRule("Keyword_XOR", 59);
			LeaveRule_Keyword_XOR();
		}
	}
	// $ANTLR start "TEST_LIT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_TEST_LIT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_TEST_LIT() {}
	// $ANTLR end "TEST_LIT"
	[GrammarRule("TEST_LIT")]
	private void mTEST_LIT()
	{
		EnterRule_TEST_LIT();
		EnterRule("TEST_LIT", 60);
		TraceIn("TEST_LIT", 60);
		try { int _type = TEST_LIT; int _channel = TokenChannels.Default;
			// ST_V3.g:172:10: ( 'test_lit' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:173:5: 'test_lit' // ruleBlockSingleAlt
			{
				DebugLocation(173, 5);
				// Matches 'test_lit' the same way as the keyword rules and yields a TEST_LIT token
				// on the default channel. Among the literals beginning with 't', it is the only
				// one whose second character is 'e'.
				Match("test_lit"); if (state.failed) return;
				DebugLocation(173, 16);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("TEST_LIT", 60);
			LeaveRule("TEST_LIT", 60);
			LeaveRule_TEST_LIT();
		}
	}
	// $ANTLR start "WHITESPACE"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_WHITESPACE() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_WHITESPACE() {}
	// $ANTLR end "WHITESPACE"
	[GrammarRule("WHITESPACE")]
	private void mWHITESPACE()
	{
		EnterRule_WHITESPACE();
		EnterRule("WHITESPACE", 61);
		TraceIn("WHITESPACE", 61);
		// Turns one or more characters from a fixed set into a single WHITESPACE token. Set
		// membership is tested by numeric ranges on the lookahead value.
		try { int _type = WHITESPACE; int _channel = TokenChannels.Default;
			DebugEnterAlt(1);
			// ST_V3.g:182:4: ( WS )+
			{
			DebugLocation(182, 4);
			// ST_V3.g:182:4: ( WS )+
			int cnt6 = 0;
			try { DebugEnterSubRule(6);
			while (true)
			{
				// alt6 starts at 2, the exit choice, and only a character in the set switches it
				// to 1. End of input, which LA reports as -1, or any other character ends the
				// loop.
				int alt6 = 2;
				try { DebugEnterDecision(6, decisionCanBacktrack[6]);
				int LA6_0 = input.LA(1);

				// Accepts 9 through BINDIGIT, CASENODE through CASESTAT, or exactly EXPOR. The
				// token constants serve here as character codes compared against LA(1).
				if (((LA6_0 >= 9 && LA6_0 <= BINDIGIT) || (LA6_0 >= CASENODE && LA6_0 <= CASESTAT) || LA6_0 == EXPOR))
				{
					alt6 = 1;
				}


				} finally { DebugExitDecision(6); }
				switch (alt6)
				{
				case 1:
					DebugEnterAlt(1);
					{
					DebugLocation(188, 5);
					// The character is already known to be in the set, so it is consumed directly
					// without a Match call, and state.failed is cleared.
					input.Consume();
					state.failed = false;

					}
					break;

				default:
					// Reaching the exit with cnt6 at 1 or more ends the token normally. With cnt6
					// at 0 nothing has matched, and the rule must fail because the loop requires
					// at least one character.
					if (cnt6 >= 1)
						goto loop6;

					// While speculating, the failure is only flagged and the method returns;
					// otherwise an EarlyExitException is built, reported to the debug hook and
					// thrown.
					if (state.backtracking > 0) {state.failed = true; return;}
					EarlyExitException eee6 = new EarlyExitException( 1, input );
					DebugRecognitionException(eee6);
					throw eee6;
				}
				// Counts consumed characters. For example, three set characters in a row leave
				// cnt6 at 3 before the fourth lookahead exits the loop.
				cnt6++;
			}

			loop6:
				;

			} finally { DebugExitSubRule(6); }

			DebugLocation(191, 5);
			// The channel change is an action and runs only outside backtracking, so a speculative
			// match leaves _channel at TokenChannels.Default.
			if (state.backtracking == 0)
			{
				// The token's channel becomes the value of Keyword_END_REPEAT instead of the
				// default channel. A token stream that serves one channel to the parser keeps such
				// tokens out of its view whenever the two values differ.
				_channel = Keyword_END_REPEAT;
			}
			state.type = _type;
			state.channel = _channel;
			}
		}
		finally {
			TraceOut("WHITESPACE", 61);
			LeaveRule("WHITESPACE", 61);
			LeaveRule_WHITESPACE();
		}
	}
	// $ANTLR start "PRAGMA"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_PRAGMA() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_PRAGMA() {}
	// $ANTLR end "PRAGMA"
	[GrammarRule("PRAGMA")]
	private void mPRAGMA()
	{
		EnterRule_PRAGMA();
		EnterRule("PRAGMA", 62);
		TraceIn("PRAGMA", 62);
		try { int _type = PRAGMA; int _channel = TokenChannels.Default;
			// ST_V3.g:201:9: ( '(*#pragma' ( options {greedy=false; } : . )* '#*)' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:203:4: '(*#pragma' ( options {greedy=false; } : . )* '#*)' // ruleBlockSingleAlt
			{
				DebugLocation(203, 4);
				// Match with an int argument compares a single character against the code
				// Keyword_LINT, so only one character is consumed here.
				Match(Keyword_LINT); if (state.failed) return;
				DebugLocation(203, 16);
				// ST_V3.g:203:16: ( options {greedy=false; } : . )*
				try { DebugEnterSubRule(8);
				while (true)
				{
					int alt8 = 2;
					try { DebugEnterDecision(8, decisionCanBacktrack[8]);
					int LA8_0 = input.LA(1);

					// This is the non-greedy stop: the first Keyword_LTIME character ends the body
					// instead of being absorbed into it.
					if ((LA8_0 == Keyword_LTIME))
					{
						alt8 = 2;
					}
					else if (((LA8_0 >= 0 && LA8_0 <= Keyword_LREAL) || (LA8_0 >= Keyword_LTIME_OF_DAY && LA8_0 <= 65535)))
					{
						// Every other code from 0 to 65535 continues the body. End of input falls
						// outside both branches, leaves alt8 at 2 and exits the loop, after which
						// the closing Match fails.
						alt8 = 1;
					}


					} finally { DebugExitDecision(8); }
					switch ( alt8 )
					{
					case 1:
						DebugEnterAlt(1);
						// ST_V3.g:0:0: .
						{
						DebugLocation(203, 25);
						// MatchAny consumes whatever character comes next, which is why the stop
						// test above must run first on every pass.
						MatchAny(); if (state.failed) return;
						}
						break;

					default:
						goto loop8;
					}
				}

				loop8:
					;

				} finally { DebugExitSubRule(8); }

				DebugLocation(203, 29);
				// Requires the stop character the loop halted on. For example, for a body 'ab'
				// followed by that character, the loop consumes 'a' and 'b' and this call consumes
				// the stop character.
				Match(Keyword_LTIME); if (state.failed) return;
				DebugLocation(205, 4);
				if (state.backtracking == 0)
				{
					_channel = Keyword_END_REPEAT;
				}
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("PRAGMA", 62);
			LeaveRule("PRAGMA", 62);
			LeaveRule_PRAGMA();
		}
	}
	// $ANTLR start "COMMENT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_COMMENT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_COMMENT() {}
	// $ANTLR end "COMMENT"
	[GrammarRule("COMMENT")]
	private void mCOMMENT()
	{
		EnterRule_COMMENT();
		EnterRule("COMMENT", 63);
		TraceIn("COMMENT", 63);
		// Consumes '(*', then the shortest run of characters up to the stop pair tested below,
		// then '*)', and yields one COMMENT token.
		try { int _type = COMMENT; int _channel = TokenChannels.Default;
			// ST_V3.g:210:9: ( '(*' ( options {greedy=false; } : . )* '*)' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:212:4: '(*' ( options {greedy=false; } : . )* '*)' // ruleBlockSingleAlt
			{
				DebugLocation(212, 4);
				Match("(*"); if (state.failed) return;
				DebugLocation(212, 9);
				// ST_V3.g:212:9: ( options {greedy=false; } : . )*
				try { DebugEnterSubRule(9);
				while (true)
				{
					int alt9 = 2;
					try { DebugEnterDecision(9, decisionCanBacktrack[9]);
					int LA9_0 = input.LA(1);

					// Stopping needs two characters of lookahead. A FORINITVAL character alone is
					// ordinary content unless the character after it is FORENDVAL.
					if ((LA9_0 == FORINITVAL))
					{
						// LA(2) looks one character past the current one without consuming either.
						int LA9_2 = input.LA(2);

						if ((LA9_2 == FORENDVAL))
						{
							// FORINITVAL followed by FORENDVAL exits the loop with both characters
							// still unconsumed.
							alt9 = 2;
						}
						else if (((LA9_2 >= 0 && LA9_2 <= FIXEDPOINTNUMBER) || (LA9_2 >= FORINITVAL && LA9_2 <= 65535)))
						{
							// FORINITVAL followed by any other code from 0 to 65535 is consumed as
							// content. If it is followed by end of input, alt9 stays 2 and the
							// loop exits.
							alt9 = 1;
						}


					}
					else if (((LA9_0 >= 0 && LA9_0 <= FORENDVAL) || (LA9_0 >= FORSTAT && LA9_0 <= 65535)))
					{
						// Any code from 0 to FORENDVAL or from FORSTAT to 65535 is content. End of
						// input matches neither range, so an unterminated comment leaves the loop
						// here and fails at the closing Match.
						alt9 = 1;
					}


					} finally { DebugExitDecision(9); }
					switch ( alt9 )
					{
					case 1:
						DebugEnterAlt(1);
						// ST_V3.g:0:0: .
						{
						DebugLocation(212, 19);
						MatchAny(); if (state.failed) return;
						}
						break;

					default:
						goto loop9;
					}
				}

				loop9:
					;

				} finally { DebugExitSubRule(9); }

				DebugLocation(212, 24);
				// The closing literal is checked with Match(string), so like the opening '(*' it
				// consumes two characters or fails.
				Match("*)"); if (state.failed) return;
				DebugLocation(215, 4);
				if (state.backtracking == 0)
				{
					_channel = Keyword_END_REPEAT;
				}
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("COMMENT", 63);
			LeaveRule("COMMENT", 63);
			LeaveRule_COMMENT();
		}
	}
	// $ANTLR start "COMMENT_SINGLELINE"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_COMMENT_SINGLELINE() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_COMMENT_SINGLELINE() {}
	// $ANTLR end "COMMENT_SINGLELINE"
	[GrammarRule("COMMENT_SINGLELINE")]
	private void mCOMMENT_SINGLELINE()
	{
		EnterRule_COMMENT_SINGLELINE();
		EnterRule("COMMENT_SINGLELINE", 64);
		TraceIn("COMMENT_SINGLELINE", 64);
		// Consumes '//', then any characters up to the first BINDIGIT character, then that
		// character, and yields one COMMENT_SINGLELINE token.
		try { int _type = COMMENT_SINGLELINE; int _channel = TokenChannels.Default;
			// ST_V3.g:223:9: ( '//' ( options {greedy=false; } : . )* '\\r' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:225:4: '//' ( options {greedy=false; } : . )* '\\r' // ruleBlockSingleAlt
			{
				DebugLocation(225, 4);
				Match("//"); if (state.failed) return;
				DebugLocation(225, 9);
				// ST_V3.g:225:9: ( options {greedy=false; } : . )*
				try { DebugEnterSubRule(10);
				while (true)
				{
					int alt10 = 2;
					try { DebugEnterDecision(10, decisionCanBacktrack[10]);
					int LA10_0 = input.LA(1);

					// The non-greedy stop for this rule: the first BINDIGIT character ends the
					// body.
					if ((LA10_0 == BINDIGIT))
					{
						alt10 = 2;
					}
					else if (((LA10_0 >= 0 && LA10_0 <= 9) || (LA10_0 >= BINNUMBER && LA10_0 <= 65535)))
					{
						// Codes 0 to 9 and BINNUMBER to 65535 continue the body. End of input
						// leaves alt10 at 2, so a comment that runs to end of input without the
						// terminating character fails at the Match below.
						alt10 = 1;
					}


					} finally { DebugExitDecision(10); }
					switch ( alt10 )
					{
					case 1:
						DebugEnterAlt(1);
						// ST_V3.g:0:0: .
						{
						DebugLocation(225, 19);
						MatchAny(); if (state.failed) return;
						}
						break;

					default:
						goto loop10;
					}
				}

				loop10:
					;

				} finally { DebugExitSubRule(10); }

				DebugLocation(225, 24);
				// Consumes the terminating character into this token rather than leaving it for
				// the next one.
				Match(BINDIGIT); if (state.failed) return;
				DebugLocation(228, 4);
				if (state.backtracking == 0)
				{
					_channel = Keyword_END_REPEAT;
				}
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("COMMENT_SINGLELINE", 64);
			LeaveRule("COMMENT_SINGLELINE", 64);
			LeaveRule_COMMENT_SINGLELINE();
		}
	}
	// $ANTLR start "Special_POWER"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_POWER() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_POWER() {}
	// $ANTLR end "Special_POWER"
	[GrammarRule("Special_POWER")]
	private void mSpecial_POWER()
	{
		EnterRule_Special_POWER();
		EnterRule("Special_POWER", 65);
		TraceIn("Special_POWER", 65);
		try { int _type = Special_POWER; int _channel = TokenChannels.Default;
			// ST_V3.g:235:15: ( '**' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:236:5: '**' // ruleBlockSingleAlt
			{
				DebugLocation(236, 5);
				// Two characters. On '***' this succeeds after two characters and leaves the third
				// '*' for the next token.
				Match("**"); if (state.failed) return;
				DebugLocation(236, 10);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_POWER", 65);
			LeaveRule("Special_POWER", 65);
			LeaveRule_Special_POWER();
		}
	}
	// $ANTLR start "Special_DOUBLE_PERIOD"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_DOUBLE_PERIOD() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_DOUBLE_PERIOD() {}
	// $ANTLR end "Special_DOUBLE_PERIOD"
	[GrammarRule("Special_DOUBLE_PERIOD")]
	private void mSpecial_DOUBLE_PERIOD()
	{
		EnterRule_Special_DOUBLE_PERIOD();
		EnterRule("Special_DOUBLE_PERIOD", 66);
		TraceIn("Special_DOUBLE_PERIOD", 66);
		try { int _type = Special_DOUBLE_PERIOD; int _channel = TokenChannels.Default;
			// ST_V3.g:241:22: ( '..' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:242:5: '..' // ruleBlockSingleAlt
			{
				DebugLocation(242, 5);
				// On '..5' this consumes both periods and leaves '5'; on '.x' it fails after
				// consuming the first period.
				Match(".."); if (state.failed) return;
				DebugLocation(242, 11);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_DOUBLE_PERIOD", 66);
			LeaveRule("Special_DOUBLE_PERIOD", 66);
			LeaveRule_Special_DOUBLE_PERIOD();
		}
	}
	// $ANTLR start "Special_ASSIGN"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_ASSIGN() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_ASSIGN() {}
	// $ANTLR end "Special_ASSIGN"
	[GrammarRule("Special_ASSIGN")]
	private void mSpecial_ASSIGN()
	{
		EnterRule_Special_ASSIGN();
		EnterRule("Special_ASSIGN", 67);
		TraceIn("Special_ASSIGN", 67);
		try { int _type = Special_ASSIGN; int _channel = TokenChannels.Default;
			// ST_V3.g:248:16: ( ':=' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:249:5: ':=' // ruleBlockSingleAlt
			{
				DebugLocation(249, 5);
				// On ':x' this consumes ':' and then fails at 'x' against '='.
				Match(":="); if (state.failed) return;
				DebugLocation(249, 11);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_ASSIGN", 67);
			LeaveRule("Special_ASSIGN", 67);
			LeaveRule_Special_ASSIGN();
		}
	}
	// $ANTLR start "Special_OUTPUT_ASSIGN"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_OUTPUT_ASSIGN() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_OUTPUT_ASSIGN() {}
	// $ANTLR end "Special_OUTPUT_ASSIGN"
	[GrammarRule("Special_OUTPUT_ASSIGN")]
	private void mSpecial_OUTPUT_ASSIGN()
	{
		EnterRule_Special_OUTPUT_ASSIGN();
		EnterRule("Special_OUTPUT_ASSIGN", 68);
		TraceIn("Special_OUTPUT_ASSIGN", 68);
		try { int _type = Special_OUTPUT_ASSIGN; int _channel = TokenChannels.Default;
			// ST_V3.g:254:23: ( '=>' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:255:5: '=>' // ruleBlockSingleAlt
			{
				DebugLocation(255, 5);
				// On '==' this consumes the first '=' and fails where '>' is expected.
				Match("=>"); if (state.failed) return;
				DebugLocation(255, 11);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_OUTPUT_ASSIGN", 68);
			LeaveRule("Special_OUTPUT_ASSIGN", 68);
			LeaveRule_Special_OUTPUT_ASSIGN();
		}
	}
	// $ANTLR start "Special_NOT_EQUAL"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_NOT_EQUAL() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_NOT_EQUAL() {}
	// $ANTLR end "Special_NOT_EQUAL"
	[GrammarRule("Special_NOT_EQUAL")]
	private void mSpecial_NOT_EQUAL()
	{
		EnterRule_Special_NOT_EQUAL();
		EnterRule("Special_NOT_EQUAL", 69);
		TraceIn("Special_NOT_EQUAL", 69);
		try { int _type = Special_NOT_EQUAL; int _channel = TokenChannels.Default;
			// ST_V3.g:260:19: ( '<>' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:261:5: '<>' // ruleBlockSingleAlt
			{
				DebugLocation(261, 5);
				// '<>' and '<=' share '<'. On '<=' this consumes '<' and fails at the second
				// character.
				Match("<>"); if (state.failed) return;
				DebugLocation(261, 11);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_NOT_EQUAL", 69);
			LeaveRule("Special_NOT_EQUAL", 69);
			LeaveRule_Special_NOT_EQUAL();
		}
	}
	// $ANTLR start "Special_LESS_OR_EQUAL"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_LESS_OR_EQUAL() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_LESS_OR_EQUAL() {}
	// $ANTLR end "Special_LESS_OR_EQUAL"
	[GrammarRule("Special_LESS_OR_EQUAL")]
	private void mSpecial_LESS_OR_EQUAL()
	{
		EnterRule_Special_LESS_OR_EQUAL();
		EnterRule("Special_LESS_OR_EQUAL", 70);
		TraceIn("Special_LESS_OR_EQUAL", 70);
		try { int _type = Special_LESS_OR_EQUAL; int _channel = TokenChannels.Default;
			// ST_V3.g:265:21: ( '<=' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:266:5: '<=' // ruleBlockSingleAlt
			{
				DebugLocation(266, 5);
				Match("<="); if (state.failed) return;
				DebugLocation(266, 11);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_LESS_OR_EQUAL", 70);
			LeaveRule("Special_LESS_OR_EQUAL", 70);
			LeaveRule_Special_LESS_OR_EQUAL();
		}
	}
	// $ANTLR start "Special_GREATER_OR_EQUAL"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_GREATER_OR_EQUAL() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_GREATER_OR_EQUAL() {}
	// $ANTLR end "Special_GREATER_OR_EQUAL"
	[GrammarRule("Special_GREATER_OR_EQUAL")]
	private void mSpecial_GREATER_OR_EQUAL()
	{
		EnterRule_Special_GREATER_OR_EQUAL();
		EnterRule("Special_GREATER_OR_EQUAL", 71);
		TraceIn("Special_GREATER_OR_EQUAL", 71);
		try { int _type = Special_GREATER_OR_EQUAL; int _channel = TokenChannels.Default;
			// ST_V3.g:270:24: ( '>=' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:271:5: '>=' // ruleBlockSingleAlt
			{
				DebugLocation(271, 5);
				// Two characters; on '>>' it fails at the second character after consuming '>'.
				Match(">="); if (state.failed) return;
				DebugLocation(271, 11);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_GREATER_OR_EQUAL", 71);
			LeaveRule("Special_GREATER_OR_EQUAL", 71);
			LeaveRule_Special_GREATER_OR_EQUAL();
		}
	}
	// $ANTLR start "Special_SET_ASSIGN"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_SET_ASSIGN() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_SET_ASSIGN() {}
	// $ANTLR end "Special_SET_ASSIGN"
	[GrammarRule("Special_SET_ASSIGN")]
	private void mSpecial_SET_ASSIGN()
	{
		EnterRule_Special_SET_ASSIGN();
		EnterRule("Special_SET_ASSIGN", 72);
		TraceIn("Special_SET_ASSIGN", 72);
		try { int _type = Special_SET_ASSIGN; int _channel = TokenChannels.Default;
			// ST_V3.g:276:19: ( '/=' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:277:5: '/=' // ruleBlockSingleAlt
			{
				DebugLocation(277, 5);
				// '/=' begins with the same '/' as the '//' of single-line comments. On '//' this
				// fails at the second character.
				Match("/="); if (state.failed) return;
				DebugLocation(277, 11);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_SET_ASSIGN", 72);
			LeaveRule("Special_SET_ASSIGN", 72);
			LeaveRule_Special_SET_ASSIGN();
		}
	}
	// $ANTLR start "Special_RESET_ASSIGN"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_Special_RESET_ASSIGN() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_Special_RESET_ASSIGN() {}
	// $ANTLR end "Special_RESET_ASSIGN"
	[GrammarRule("Special_RESET_ASSIGN")]
	private void mSpecial_RESET_ASSIGN()
	{
		EnterRule_Special_RESET_ASSIGN();
		EnterRule("Special_RESET_ASSIGN", 73);
		TraceIn("Special_RESET_ASSIGN", 73);
		try { int _type = Special_RESET_ASSIGN; int _channel = TokenChannels.Default;
			// ST_V3.g:282:21: ( '\\\\=' ) // ruleBlockSingleAlt
			DebugEnterAlt(1);
			// ST_V3.g:283:5: '\\\\=' // ruleBlockSingleAlt
			{
				DebugLocation(283, 5);
				// The C# string escapes the backslash, so Match compares two characters: a
				// backslash, then '='.
				Match("\\="); if (state.failed) return;
				DebugLocation(283, 12);
				state.type = _type;
				state.channel = _channel;
			}
		}
		finally {
			TraceOut("Special_RESET_ASSIGN", 73);
			LeaveRule("Special_RESET_ASSIGN", 73);
			LeaveRule_Special_RESET_ASSIGN();
		}
	}
	// $ANTLR start "ALPHA"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_ALPHA() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_ALPHA() {}
	// $ANTLR end "ALPHA"
	[GrammarRule("ALPHA")]
	private void mALPHA()
	{
		EnterRule_ALPHA();
		EnterRule("ALPHA", 74);
		TraceIn("ALPHA", 74);
		// A single-character set test over Keyword_END_PROGRAM to Keyword_LDATE_AND_TIME
		// inclusive, reading LA(1) twice without consuming. No token type or channel is written,
		// so the rule only advances the input for whichever rule calls it.
		try { if ((input.LA(1) >= Keyword_END_PROGRAM && input.LA(1) <= Keyword_LDATE_AND_TIME))
			{
				input.Consume();
				state.failed = false;
			}
			else
			{
				// While backtracking, a mismatch is only flagged and nothing is consumed.
				if (state.backtracking > 0) {state.failed = true; return;}
				MismatchedSetException mse = new MismatchedSetException(null,input);
				DebugRecognitionException(mse);
				// Recover in the ANTLR 3 lexer consumes the offending character before the
				// exception is thrown, so outside backtracking the input advances by one character
				// on both success and failure.
				Recover(mse);
				throw mse;
			}
		}
		finally {
			TraceOut("ALPHA", 74);
			LeaveRule("ALPHA", 74);
			LeaveRule_ALPHA();
		}
	}
	// $ANTLR start "DIGIT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_DIGIT() {}
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_DIGIT() {}
	// $ANTLR end "DIGIT"
	[GrammarRule("DIGIT")]
	private void mDIGIT()
	{
		EnterRule_DIGIT();
		EnterRule("DIGIT", 75);
		TraceIn("DIGIT", 75);
		// The same shape as ALPHA over the range FUNCTIONBLOCK to INTERFACE. A character whose
		// code equals FUNCTIONBLOCK is consumed and state.failed cleared, while one just below
		// that code takes the failure branch.
		try { if ((input.LA(1) >= FUNCTIONBLOCK && input.LA(1) <= INTERFACE))
			{
				input.Consume();
				state.failed = false;
			}
			else
			{
				if (state.backtracking > 0) {state.failed = true; return;}
				MismatchedSetException mse = new MismatchedSetException(null,input);
				DebugRecognitionException(mse);
				Recover(mse);
				throw mse;
			}
		}
		finally {
			TraceOut("DIGIT", 75);
			LeaveRule("DIGIT", 75);
			LeaveRule_DIGIT();
		}
	}
	// $ANTLR start "BINDIGIT"
	[Conditional("ANTLR_TRACE")]
	protected virtual void EnterRule_BINDIGIT() {}
	/// <summary>
	/// Trace hooks for BINDIGIT, removed at compile time unless ANTLR_TRACE is defined.
	/// </summary>
	[Conditional("ANTLR_TRACE")]
	protected virtual void LeaveRule_BINDIGIT() {}
	// $ANTLR end "BINDIGIT"
}
#pragma warning restore 162, 219
} // namespace
