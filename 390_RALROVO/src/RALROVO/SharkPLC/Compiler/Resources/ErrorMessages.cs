/*
 * Supplies the human-readable text for errors about literals in source text: a short label naming
 * each literal kind (binary, hex, date, time and so on) and detail messages for bad formats,
 * out-of-range fields and oversized values. Every member is a read-only static property whose body
 * passes a fixed English string to GT._, so nothing is cached and each read returns whatever that
 * call yields at that moment. The class holds no state and needs no setup or call order; callers
 * just read the property for the problem they found.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.Compiler.Resources
{
	/// <summary>
	/// Static, so members are read as ErrorMessages.Name with no instance; a new message should
	/// follow the same expression-bodied shape so its text also goes through GT._.
	/// </summary>
	public static class ErrorMessages
	{
		/// <summary>
		/// Bare label properties like this one name a literal kind, and the detail messages for
		/// that kind share its name as a prefix.
		/// </summary>
		public static string Lexer_BinLit => GT._("Binary literal");
		/// <summary>
		/// In gettext style the English sentence itself is the argument to GT._, so rewording it
		/// changes the string handed over for lookup.
		/// </summary>
		public static string Lexer_BinLit_InvalidFormat => GT._("Binary number can contain only single occurences of '_' and must not end by '_'.");

		public static string Lexer_DateLit => GT._("Date literal");
		public static string Lexer_DateLit_InvalidDate => GT._("Year, Month, and Day parameters describe an un-representable date");
		public static string Lexer_DateLit_InvalidFormat => GT._("date has to be specified in format 'y-m-d'");
		public static string Lexer_DateLit_InvalidRange_Day => GT._("Day has to be in range <1, 31>");
		public static string Lexer_DateLit_InvalidRange_Month => GT._("Month has to be in range <1, 12>");
		/// <summary>
		/// Ranges in these texts use '&lt;' and '&gt;' for inclusive ends and ')' for an exclusive
		/// end, so &lt;1, 3000) means years 1 through 2999.
		/// </summary>
		public static string Lexer_DateLit_InvalidRange_Year => GT._("Year has to be in range <1, 3000)");

		public static string Lexer_DtLit => GT._("Date-time literal");
		public static string Lexer_DtLit_InvalidDt => GT._("Year, Month, Day, Hour, Minute and Seconds parameters describe an un-representable date and time");
		public static string Lexer_DtLit_InvalidFormat => GT._("date and time has to have format  'y-m-d-Nh:Nm:Ns'");

		public static string Lexer_HexLit => GT._("Hex literal");
		public static string Lexer_HexLit_InvalidFormat => GT._("Hexadecimal number can contain only single occurences of '_' and must not end by '_'.");

		public static string Lexer_IntegerLit => GT._("Integer literal");
		public static string Lexer_IntegerLit_InvalidFormat => GT._("Number can contain only single occurences of '_' and must not end by '_'");

		public static string Lexer_OctLit => GT._("Oct literal");
		public static string Lexer_OctLit_InvalidFormat => GT._("Octal number can contain only single occurences of '_' and must not end by '_'.");

		public static string Lexer_RealLit => GT._("Real literal");
		public static string Lexer_RealLit_InvalidFormat => GT._("Invalid format");


		public static string Lexer_StringLit => GT._("String literal");
		public static string Lexer_StringLit_HexCode => GT._("Invalid hexadecimal character specification (should be in form $hhhh or $hh)");
		public static string Lexer_StringLit_HexCodeInvalid => GT._("Provided hexadecimal character specification doesn't map to any character in utf-16");
		public static string Lexer_StringLit_InvalidEscape => GT._("Invalid escape sequence");
		public static string Lexer_StringLit_InvalidCharacter => GT._("Invalid character");
		public static string Lexer_StringLit_NotClosed => GT._("Not closed");


		public static string Lexer_TimeLit => GT._("Time literal");
		public static string Lexer_TimeLit_InvalidFormat => GT._("time has to be specified in format 'Nd-Nh-Nm-Ns-Nms'");
		public static string Lexer_TimeLit_InvalidRange_Day => GT._("Second has to be in range <0,60)");
		public static string Lexer_TimeLit_InvalidRange_Hour => GT._("Hour has to be in range <0,23>");
		public static string Lexer_TimeLit_InvalidRange_Millisecond => GT._("Minute has to be in range <0,60)");
		public static string Lexer_TimeLit_InvalidRange_Minute => GT._("Minute has to be in range <0,60)");
		public static string Lexer_TimeLit_InvalidRange_Second => GT._("Second has to be in range <0,60)");
		/// <summary>
		/// The overlap messages state that when a larger unit is present the smaller one must stay
		/// below one of the larger, so with days given an hour value of 25 falls outside &lt;0,24).
		/// </summary>
		public static string Lexer_TimeLit_Overlap_Hour => GT._("Hours parameter should not overlap range <0,24) when days are specified");
		public static string Lexer_TimeLit_Overlap_Microsecond => GT._("Microseconds parameter should not overlap range <0,1000) when Miliseconds are specified");
		public static string Lexer_TimeLit_Overlap_Millisecond => GT._("Miliseconds parameter should not overlap range <0,1000) when Seconds are specified");
		public static string Lexer_TimeLit_Overlap_Minute => GT._("Minutes parameter should not overlap range <0,60) when Hours are specified");
		public static string Lexer_TimeLit_Overlap_Nanosecond => GT._("Nanoseconds parameter should not overlap range <0,1000) when Microseconds are specified");
		public static string Lexer_TimeLit_Overlap_Second => GT._("Seconds parameter should not overlap range <0,60) when Minutes are specified");

		public static string Lexer_TodLit => GT._("Time-of-day literal");
		public static string Lexer_TodLit_InvalidFormat => GT._("time of day has to specified in format 'Nh:Nm:Ns'");
		public static string Lexer_TodLit_InvalidRange_Hour => GT._("Hour has to be in range <0,23>");
		public static string Lexer_TodLit_InvalidRange_Minute => GT._("Minute has to be in range <0,60)");
		public static string Lexer_TodLit_InvalidRange_Second => GT._("Second has to be in range <0,60)");    


		/// <summary>
		/// 2^64 is 18446744073709551616, one past the largest value that fits in an unsigned 64-bit
		/// integer, which is the bound these four integral messages state.
		/// </summary>
		public static string Parser_Literal_BinValueExceeds => GT._("Provided binary number is greater than 2^64");
    public static string Parser_Literal_HexaValueExceeds => GT._("Provided hexadecimal number is greater than 2^64");
		public static string Parser_Literal_IntegralValueExceeds => GT._("Provided integral number is greater than 2^64");
		public static string Parser_Literal_OctValueExceeds => GT._("Provided octal number is greater than 2^64");
		/// <summary>
		/// Unlike the integral messages above, the real-number text states no numeric limit.
		/// </summary>
		public static string Parser_Literal_RealValueExceeds => GT._("Provided real number is too big");
	}
}
