using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Semantics;
using RALROVO.SharkPLC.Compiler.ImageGenerator;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.Core.Nt;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Gettext;
using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler
{
	/// <summary>
	/// A syntax error found while parsing the user program
	/// </summary>
	public sealed class ParserError : CompilerMessageBase
	{
		/// <summary>References the Antlr exception that describes the error</summary>
		public RecognitionException OriginalException { get; private set; }

		/// <summary>References the Antlr recognizer that found the error</summary>
		public Parser Recognizer { get; private set; }

		/// <summary>References the token names that are in use by the recognizer</summary>
		public string[] TokenNames { get; private set; }

		/// <see cref="CompilerMessageBase.Line"/>
		public override int Line
		{
			get
			{
				// Position, file and text all come from the stored exception, so a ParserError
				// must never be built with a null exception.
				return OriginalException.Line;
			}
		}

		/// <see cref="CompilerMessageBase.Column"/>
		public override int Column
		{
			get
			{
				// Zero-based column as ANTLR reports it, while Line is one-based.
				return OriginalException.CharPositionInLine;
			}
		}

		/// <see cref="CompilerMessageBase.File"/>
		public override string File
		{
			get
			{
				// Read through the exception's input stream, so this is the name of the stream
				// that was being parsed when the error was found.
				return OriginalException.Input.SourceName;
			}
		}

		/// <summary>A textual message that describes the problem</summary>
		public string Paraphrase { get; private set; }

		/// <summary>
		/// Derived from the specific FailedPredicateException, if that information was given by
		/// the parser. Identifies the loop that is required by the parsing rules, but which need
		/// not be defined in the source.
		/// </summary>
		public string LoopRequiredConstruct { get; private set; }

		/// <summary>
		/// Valid if this is a UnwantedTokenException
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// TokenNames is copied from the recognizer at construction, so later changes to the
		/// parser's token names do not alter this message.
		/// </summary>
		internal ParserError(Parser pr, CompilationUnit unit, RecognitionException exc, string para, string loop)
			: base(unit, CompilerMessageImportance.Error, CompilerMessageCode.SourceParserError)
		{
			OriginalException = exc;
			Recognizer = pr;
			Paraphrase = para;
			TokenNames = pr.TokenNames;
			LoopRequiredConstruct = loop;
		}

		internal ParserError(Parser pr, CompilationUnit unit, RecognitionException exc, string para, string loop, string message)
			: this(pr, unit, exc, para, loop)
		{
			// Message stays null when the shorter constructor is used.
			Message = message;
		}
	}
}
