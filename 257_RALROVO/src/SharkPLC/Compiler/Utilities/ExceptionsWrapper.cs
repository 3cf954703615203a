/*
 * Throw helpers: each method raises its exception unconditionally and never returns normally.
 * Failures about array index, operator and keyword tokens use IdentifierParserException with the
 * offending token quoted in the message; the rest use standard exception types.
 */
using System;


namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// Bundles all methods for raising exceptions
	/// </summary>
	static class ExceptionsWrapper
	{
		#region Normal exceptions
		/// <summary>
		/// Puts the runtime type's full name in the message, or "&lt;NULL&gt;" when item is null.
		/// </summary>
		public static void ThrowUnsupportedIdentifierPart(Object item) { throw new NotSupportedException($"Type '{item?.GetType().FullName ?? "<NULL>"}' is not supported"); }
		#endregion

		#region Argument
		public static void ThrowNullArgumentException() { throw new ArgumentNullException(); }
		#endregion
		#region Identifier
		internal static void ThrowInvalidArrayIndexToken(string token) { throw new IdentifierParserException($"Failed to convert '{token}' to array index"); }
		internal static void ThrowUnknownOperatorToken(string token) { throw new IdentifierParserException($"Unknown operator '{token}'"); }
		internal static void ThrowUnknownKeywordToken(string token) { throw new IdentifierParserException($"Unknown keyword '{token}'"); }
		#endregion
		#region LocalBuffer
		internal static void ThrowStringInAsList() { throw new InvalidCastException(); }
		#endregion
		#region Other
		internal static void ThrowUnknownTypeOfCompound() { throw new ArgumentException($"Neznamy typ slozeneho identifikatoru - tento pripad az nastane je nutne poresit !!!"); }
		#endregion
	}
}
