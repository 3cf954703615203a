using System;
using System.Diagnostics;
using Antlr.Runtime;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;

namespace RALROVO.SharkPLC.Compiler
{
	#region Message objects

	/// <summary>
	/// Base class for locationable critical messages
	/// </summary>
	[DebuggerDisplay("line = {Line}, file = {File}, col = {Column}")]
	public abstract class CompilerMessageBase : IComparable
	{
		#region Variables
		// This counter is to have a predictible object order. It's used as last resort to sort.
		private static long m_Counter = 0;
		/// <summary>
		/// This instance's sequence number, set once at construction. It breaks ties between
		/// messages at the same place.
		/// </summary>
		private long m_MyCounter;
		#endregion

		#region Properties
		/// <summary>
		/// Line of our message
		/// </summary>
		public abstract int Line { get; }

		/// <summary>
		/// Column of our message
		/// </summary>
		public abstract int Column { get; }

		/// <summary>
		/// File of our message
		/// </summary>
		public abstract string File { get; }

		/// <summary>
		/// Importance of the message
		/// </summary>
		public CompilerMessageImportance Importance { get; private set; }

		/// <summary>
		/// Message code
		/// </summary>
		public CompilerMessageCode Code { get; private set; }

		/// <summary>
		/// Associated <see cref="CompilationUnit"/> (if any)
		/// </summary>
		public CompilationUnit CompilationUnit { get; private set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes <see cref="CompilerMessageBase"/> -instance
		/// </summary>
		/// <param name="unit">Unit to use (null if not available)</param>
		/// <param name="importance">Importance</param>
		/// <param name="code">Code</param>
		internal CompilerMessageBase(CompilationUnit unit, CompilerMessageImportance importance, CompilerMessageCode code)
		{
			// The increment is interlocked because messages are created from pooled results on
			// several threads.
			m_MyCounter = System.Threading.Interlocked.Increment(ref m_Counter);
			CompilationUnit = unit;
			Importance = importance;
			Code = code;
		}
		#endregion

		#region IComparable Member

		/// <summary>
		/// Compare to object
		/// </summary>
		/// <param name="obj">Object to compare to</param>
		/// <returns>1,0 or -1 -depending from file/line/column, whatever 
		/// is defined first in our object.</returns>
		public int CompareTo(object obj)
		{
			// Any object that is not a compiler message compares as -1.
			int rc = -1;
			if (obj is CompilerMessageBase)
			{
				CompilerMessageBase other = (CompilerMessageBase)obj;
				// Compare file
				rc = other.File.CompareTo(File);
				// The order is File, then Line, then Column, then creation order. Comparing other
				// against this and then negating gives ascending order.
				if (rc == 0)
				{
					rc = other.Line.CompareTo(Line);
					if (rc == 0)
					{
						rc = other.Column.CompareTo(Column);
						// Last resort - to have a predictable order.
						if (rc == 0) rc = other.m_MyCounter.CompareTo(m_MyCounter);
					}
				}
				// Will give -1,0 or 1 - we need to change sign
				rc = -rc;
			}
			// File is compared with culture-sensitive string.CompareTo, and File must not be null
			// on the other message.
			return rc;
		}
		#endregion
	}

	/// <summary>
	/// Specific lexer error
	/// </summary>
	public sealed class LexerError : CompilerMessageBase
	{
		#region Properties
		/// <summary>
		/// Exception
		/// </summary>
		public RecognitionException OriginalException { get; private set; }

		/// <summary>
		/// Recognizer
		/// </summary>
		public Lexer Recognizer { get; private set; }

		/// <summary>
		/// Token description
		/// </summary>
		public string TokenDesc { get; private set; }

		/// <summary>
		/// Loop construct
		/// </summary>
		public string LoopRequiredConstruct { get; private set; }

		/// <summary>
		/// Error message
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Token names
		/// </summary>
		public string[] TokenNames { get; private set; }

		/// <summary>
		/// Line of our message
		/// </summary>
		public override int Line
		{
			get
			{
				// Position data comes from the recognition exception, so the exception must never
				// be null.
				return OriginalException.Line;
			}
		}

		/// <summary>
		/// Column of our message
		/// </summary>
		public override int Column
		{
			get
			{
				return OriginalException.CharPositionInLine;
			}
		}

		/// <summary>
		/// File of our message
		/// </summary>
		public override string File
		{
			get
			{
				// For literal and identifier checks the source name is the empty string passed to
				// MakeParserFrom.
				return OriginalException.Input.SourceName;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes <see cref="LexerError"/> -instance
		/// </summary>
		/// <param name="pr">Recognizer for lexing</param>
		/// <param name="unit">Unit to use (may be null if not applicable)</param>
		/// <param name="exc">Exception</param>
		/// <param name="tokDesc">Token description</param>
		/// <param name="loop">Loop being processed</param>
		internal LexerError(Lexer pr, CompilationUnit unit, RecognitionException exc, string tokDesc, string loop)
			: base(unit, CompilerMessageImportance.Error, CompilerMessageCode.SourceLexerError)
		{
			OriginalException = exc;
			Recognizer = pr;
			TokenDesc = tokDesc;
			// Token names are copied from the lexer when the message is created.
			TokenNames = pr.TokenNames;
			LoopRequiredConstruct = loop;
		}

		/// <summary>
		/// Initializes <see cref="LexerError"/> -instance
		/// </summary>
		/// <param name="pr">Recognizer for lexing</param>
		/// <param name="unit">Unit to use (may be null if not applicable)</param>
		/// <param name="exc">Exception</param>
		/// <param name="para">Parameters</param>
		/// <param name="loop">Loop being processed</param>
		/// <param name="message">Optional message</param>
		internal LexerError(Lexer pr, CompilationUnit unit, RecognitionException exc, string para, string loop, string message) : this(pr, unit, exc, para, loop)
		{
			// Message is null when the first constructor is used directly.
			Message = message;
		}
		#endregion
	}
	#endregion
}
