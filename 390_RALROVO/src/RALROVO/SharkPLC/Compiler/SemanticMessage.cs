using System;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Semantics;
using RALROVO.SharkPLC.Compiler.ImageGenerator;
using RALROVO.SharkPLC.Compiler.Constructs;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.Types;
using RALROVO.Core.Collections;
using RALROVO.Core.Nt;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.Compiler
{
	/// <summary>
	/// A semantic error or warning found while compiling the user program
	/// </summary>
	public sealed class SemanticMessage : CompilerMessageBase
	{
		/// <see cref="CompilerMessageBase.Line"/>
		public override int Line
		{
			get
			{
				try
				{
					// A negative start index means the node has no token range, so -1 is reported
					// as "unknown".
					if (AstNode.TokenStartIndex >= 0)
					{
						return InputStream.Get(AstNode.TokenStartIndex).Line;
					}
					return -1;
				}
				catch
				{
					// Any failure while resolving the position, such as a missing stream or an
					// index out of range, is reported as -1 rather than thrown from a property
					// getter.
					return - 1;
				}
			}
		}

		/// <see cref="CompilerMessageBase.Column"/>
		public override int Column
		{
			get
			{
				try
				{
					if (AstNode.TokenStartIndex >= 0)
					{
						return InputStream.Get(AstNode.TokenStartIndex).CharPositionInLine;
					}
					return -1;
				}
				catch
				{
					return -1;
				}
			}
		}

		/// <see cref="CompilerMessageBase.File"/>
		public override string File
		{
			get
			{
				try
				{
					return InputStream.SourceName;
				}
				catch
				{
					// "??" stands in for the file name when the token stream cannot be resolved.
					return "??";
				}
			}
		}

		/// <summary>The elemental message describing the problem</summary>
		public string Message { get; private set; }

		/// <summary>The AST node that generated the message</summary>
		public STNode AstNode { get; private set; }

		/// <summary>The compilation results that generated the message</summary>
		public CompilationResults CompilationResults { get; private set;}

		internal ITokenStream InputStream
		{
			get
			{
				// Always uses the token stream of the unit's AST root, not one tied to the node
				// itself.
				return this.CompilationResults.GetTokenStreamFor(this.CompilationUnit.AstRoot);
			}
		}

		internal SemanticMessage(CompilationResults results, CompilerMessageImportance importance, CompilerMessageCode code, STNode node, string message)
			: base(node.CompilationUnit, importance, code)
		{
			CompilationResults = results;
			this.AstNode = node;
			this.Message = message;
		}

		internal SemanticMessage(CompilationResults results, CompilerMessageCode code, STNode node, string message)
			: base(node.CompilationUnit, CompilerMessageImportance.Error, code)
		{
			CompilationResults = results;
			this.AstNode = node;
			this.Message = message;
		}

		internal SemanticMessage(CompilationResults results, STNode node, string message)
			: base(node.CompilationUnit, CompilerMessageImportance.Error, CompilerMessageCode.None)
		{
			CompilationResults = results;
			this.AstNode = node;
			this.Message = message;
		}

		/// <summary>
		/// Emits an error on the given node, using the compilation results associated with that node.
		/// The message is added to the compilation unit the node is from.
		/// </summary>
		/// <param name="node">Referenced node</param>
		/// <param name="code">Compiler message code</param>
		/// <param name="message">Message. Does not use Gettext translation - use EmitError(node,code,message,args) for this feature</param>
		public static void EmitError(STNode node, CompilerMessageCode code, string message)
		{
			// Nodes with no associated results are dropped silently, so no message is recorded for
			// them.
			CompilationResults cr = node.AssociatedResults;
			if (cr != null)
				cr.EmitMessage(new SemanticMessage(cr, code, node, message));
		}

		/// <summary>
		/// Emits an error on the given node, using the compilation results associated with that node.
		/// The message is added to the compilation unit the node is from. A Gettext translation is
		/// applied to the provided message format, and then string.Format is called with the arguments.
		/// </summary>
		/// <param name="node">Referenced node</param>
		/// <param name="code">Compiler message code</param>
		/// <param name="message">Message or string format used with Gettext and string.Format()</param>
		/// <param name="args">String format arguments</param>
		public static void EmitError(STNode node, CompilerMessageCode code, string message, params object[] args)
		{
			CompilationResults cr = node.AssociatedResults;
			if (cr != null)
				cr.EmitMessage(new SemanticMessage(cr, code, node, SH.Format(message, args)));
		}

		/// <summary>
		/// Emits a warning on the given node, using the compilation results associated with that node.
		/// The message is added to the compilation unit the node is from. A Gettext translation is
		/// applied to the provided message format, and then string.Format is called with the arguments.
		/// </summary>
		/// <param name="node">Referenced node</param>
		/// <param name="code">Compiler message code</param>
		/// <param name="message">Message or string format used with Gettext and string.Format()</param>
		/// <param name="args">String format arguments</param>
		public static void EmitWarning(STNode node, CompilerMessageCode code, string message, params object[] args)
		{
			CompilationResults cr = node.AssociatedResults;
			if (cr != null)
				cr.EmitMessage(new SemanticMessage(cr, CompilerMessageImportance.Warning, code, node, SH.Format(message, args)));
		}
	}
}
