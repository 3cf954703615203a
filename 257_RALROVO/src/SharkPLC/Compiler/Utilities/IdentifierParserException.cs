/*
 * Exception type for identifier parsing failures; it carries only a message.
 */
using System;

namespace RALROVO.SharkPLC.Compiler.Utilities
{
	/// <summary>
	/// Generic exception raised by parsing the identifier 
	/// </summary>
	public class IdentifierParserException : Exception
	{
		public IdentifierParserException(string message) : base(message)
		{
		}
	}
}
