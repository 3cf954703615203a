/*
 * Applies refactor chunks to Structured Text sources held in AvalonEdit text documents. It handles
 * renaming, moving, retyping, adding and removing variable declarations, rewrites references to
 * changed variables in dependent ST code units, and renames executable blocks across referencing
 * projects. CheckChunk validates chunks and returns those whose original can no longer be found.
 * PerformChanges collects Replacement records per chunk, applies them per document in descending
 * offset order, then tidies the text with CompactSources. Edits are computed by walking each
 * document's AST with visitors through the Apply helpers, and per-chunk state is shared through
 * the thread-static m_CurrentScope, which GetPerformChanges sets and ComputeReplacement and
 * GetCodeForScope read.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Antlr.Runtime;
using Antlr.Runtime.Tree;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Search;

using RALROVO.Core.Extensions;

using DA = RALROVO.ApplicationModel.Data;
using IA = RALROVO.ApplicationModel.Infrastructure;
using CA = RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using IX = RALROVO.ApplicationModel.Infrastructure.Document;
using TC = RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using TCM = RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using TP = RALROVO.SharkPLC.IDE.Definitions.CompilationModel.CompilationProperties;
using TM = RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using TRM = RALROVO.SharkPLC.IDE.Definitions.RefactorModel;

using TSC = RALROVO.SharkPLC.Compiler;
using TS = RALROVO.SharkPLC.Compiler.Ast;
using TST = RALROVO.SharkPLC.Compiler.STLib;
using TSU = RALROVO.SharkPLC.Compiler.Utilities;


using CC = RALROVO.Core.Collections;
using CE = RALROVO.Core.Extensions;
using GT = RALROVO.Core.Gettext;
using LG = RALROVO.Core.Logging;
using SK = RALROVO.Core;
#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
	static class TextEditorRefactorTask
	{

		#region private types

		/// <summary>
		/// One text edit in Document. An empty Segment (start equal to end) is applied as an
		/// insertion of Text at that offset; otherwise Segment is replaced by Text, so an empty
		/// Text deletes the segment.
		/// </summary>
		internal class Replacement
		{
			public TM.StDocument Document;
			public TextSegment Segment;
			public string Text;
		}

		/// <summary>
		/// Per-chunk state built once by GetPerformChanges and read by ComputeReplacement and
		/// GetCodeForScope through m_CurrentScope. The three visitors capture the target namespace
		/// in their lambdas, and ExistingGlobalVisitor.Match is reassigned on each
		/// ComputeReplacement call to fit the requested persistency.
		/// </summary>
		class Scope
		{
			/// <summary>
			/// Token stream of the document's AST root; token indices stored on nodes are resolved
			/// against it to get character offsets in the text.
			/// </summary>
			public Antlr.Runtime.ITokenStream AssociatedInputStream;
			public FunctionVisitor<TS.STNode> FindNamespaceVisitor;
			public FunctionVisitor<TS.UsingNode> LastUsingVisitor;
			public FunctionVisitor<TS.VarDeclGroupNode> ExistingGlobalVisitor;
			public TM.StDocument Document;
			/// <summary>
			/// Target name parts, e.g. if ParseName yields [A, B, x] then RefactoredName is x,
			/// RefactoredNamespaceArray is [A, B] and RefactoredNamespaceString is "A.B".
			/// </summary>
			public string RefactoredName;
			public string[] RefactoredFullName;
			public string[] RefactoredNamespaceArray;
			public string RefactoredNamespaceString;
		}
		#endregion

		#region static fields

		/// <summary>
		/// ThreadStatic gives each thread its own copy, so code running on another thread, such as
		/// the UIContext.Send callback in GetPerformChanges, must assign it again before reading
		/// it.
		/// </summary>
		[ThreadStatic]
		static Scope m_CurrentScope;

		#endregion

		#region private static (helper) methods

		/// <summary>
		/// Normalises the text after edits. Each pass reruns its case-insensitive regex search from
		/// offset 0 after every replacement until nothing matches, so matches created by an earlier
		/// replacement are folded as well.
		/// </summary>
		static void CompactSources(TM.StDocument document)
		{
			//// combine multiple namespaces
			var searchNamespaces = SearchStrategyFactory.Create(@"(?<=namespace\s+([^\n\s]+)[\s\n]+[$A-Za-z0-9_\:\;\n\s]+?)end_namespace[\n\s]+namespace\s+\1(?:[\s\n])",
																			  true, false,
																			  SearchMode.RegEx);
			ISearchResult searchResult = null;
			// The search restarts at 0 each time because every Replace shifts later offsets and
			// invalidates the position of the previous result.
			while ((searchResult = searchNamespaces.FindNext(document.Document, 0, document.Document.TextLength)) != null)
			{
				// The match covers only the END_NAMESPACE ... NAMESPACE name boundary (the
				// lookbehind holds the earlier block), so replacing it with nothing joins two
				// consecutive blocks of the same namespace into one.
				var replacement = searchResult.ReplaceWith("");
				document.Document.Replace(searchResult, replacement);
			}

			//// remove empty var_globals
			var searchVarGlobal = SearchStrategyFactory.Create(@"var_global(\s|\n)+(retain(\s|\n)+|)end_var(\n)?",
																				true, false,
																				SearchMode.RegEx);
			searchResult = null;
			while ((searchResult = searchVarGlobal.FindNext(document.Document, 0, document.Document.TextLength)) != null)
			{
				document.Document.Replace(searchResult, string.Empty);
			}

			//// remove empty namespace declarations
			var searchEmptyNamespaces = SearchStrategyFactory.Create(@"(?<=\s)(?'o'(?<!end_)namespace\s+[^\n\s]+?(\n|\s)+)+(?'e-o'end_namespace(\n|\s)+)+(?(o)(?!))",
																				  true, false,
																				  SearchMode.RegEx);
			searchResult = null;
			// The balancing groups o and e require as many END_NAMESPACE as NAMESPACE headers with
			// only whitespace between, so nested empty blocks such as NAMESPACE A NAMESPACE B
			// END_NAMESPACE END_NAMESPACE vanish in one match.
			while ((searchResult = searchEmptyNamespaces.FindNext(document.Document, 0, document.Document.TextLength)) != null)
			{
				document.Document.Replace(searchResult, string.Empty);
			}

			//// combine multiple globals
			var searchVarGlobals = SearchStrategyFactory.Create(@"(?<=var((_global)|((_global)\s+([a-z]+)))\s+[$A-Za-z0-9_\:\;\s]+?)end_var\s+var(\2|\4(\s|\n)+\5)\s(?![a-z]+\s)",
																			  true, false,
																			  SearchMode.RegEx);
			searchResult = null;
			// As with namespaces, only the END_VAR ... VAR boundary between two consecutive global
			// sections with the same qualifier (backreference 2, or 4 plus 5 such as a RETAIN
			// word) is removed, merging their declarations into one section.
			while ((searchResult = searchVarGlobals.FindNext(document.Document, 0, document.Document.TextLength)) != null)
			{
				var replacement = searchResult.ReplaceWith("");
				document.Document.Replace(searchResult, replacement);
			}
			//// remove multiple empty lines
			var searchEmptyLines = SearchStrategyFactory.Create(@"(\s*\n){2,}",
																			  true, false,
																			  SearchMode.RegEx);
			searchResult = null;
			while ((searchResult = searchEmptyLines.FindNext(document.Document, 0, document.Document.TextLength)) != null)
			{
				// Two or more line breaks, with any whitespace between them, collapse into a
				// single Environment.NewLine, which removes blank lines entirely.
				document.Document.Replace(searchResult, Environment.NewLine);
			}
		}

		/// <summary>
		/// Lazily yields the edits for one chunk in its own document: builds the Scope, walks the
		/// AST with a visitor whose Match selects the declaration (or the compilation unit for a
		/// new variable), and dispatches each hit to a ComputeReplacement overload. Nothing runs
		/// until the sequence is enumerated, and enumeration overwrites m_CurrentScope on the
		/// enumerating thread.
		/// </summary>
		static IEnumerable<Replacement> GetPerformChanges(TRM.ElementRefactorChunk chunk)
		{
			var document = (TM.StDocument)chunk.CodeUnitChunk.Refactored.Element.GetDocument();

			// FullName is the new qualified name; when it is null the original's escaped full name
			// is used, so a chunk that only changes type, initial value or persistency keeps the
			// name.
			var refactoredFullName = TSC::Compiler.ParseName(chunk.FullName ?? chunk.Original.GetFullNameEscaped());

			var refactoredName = refactoredFullName[refactoredFullName.Length - 1];
			var refactoredNamespaceArray = refactoredFullName.Take(refactoredFullName.Length - 1).ToArray();

			//calculate the ns without the renamed variable name at the end
			var refactoredNamespaceString = string.Join(".", refactoredNamespaceArray);

			// Without an AST there is nothing to visit, so a parse-only compilation is run and its
			// unit attached to the document's parent; the scope built below reads document.AstRoot
			// and relies on this having produced one.
			if (document.AstRoot == null)
			{
				var compilationResults = new TSC::CompilationResults("default", Array.Empty<TSC::Backend.SymbolTable>());
				var compilataionUnit = new TSC::CompilationUnit("dummy", "", null);
				compilationResults.AddCompilationUnit(compilataionUnit);
				document.Parent.Set(TP.CompilationUnitProperty, compilataionUnit);

				TSC::Compiler.Recompile(new TSC::CompilationParameters { DesiredPhases = TSC::CompilationPhases.Parse }, compilationResults, compilataionUnit);
			}
			// FindNamespaceVisitor matches NAMESPACE nodes and executable blocks whose full name
			// is a prefix of the target namespace; LastUsingVisitor collects USING nodes outside
			// blocks and declarations; ExistingGlobalVisitor matches VAR groups and skips a
			// NamespaceNode's children once visitor.Scope holds more than one entry.
			m_CurrentScope = new Scope
			{
				AssociatedInputStream = document.AstRoot.AssociatedInputStream,
				Document = document,
				RefactoredName = refactoredName,
				RefactoredFullName = refactoredFullName,
				RefactoredNamespaceArray = refactoredNamespaceArray,
				RefactoredNamespaceString = refactoredNamespaceString,
				FindNamespaceVisitor = new FunctionVisitor<TS.STNode>
				{
					SkipChildren = (n, visitor) => n is TS.TypeSpecNode || n is TS.VarDeclNode || n is TS.StatementNode,
					Match = (n, visitor) => (n is TS.NamespaceNode || n is TS.ExecutableBlockNode) && IsNamespacePrefix(refactoredNamespaceString, ((TST::LibraryElement)n.Metadata).FullNameIdentifier.OptEscapedValue),
					Function = (node, visitor) => node
				},
				LastUsingVisitor = new FunctionVisitor<TS.UsingNode>
				{
					SkipChildren = (n, visitor) => n is TS.ExecutableBlockNode || n is TS.VarDeclNode,
					Match = (n, visitor) => n is TS.UsingNode,
					Function = (node, visitor) => (TS.UsingNode)node
				},
				ExistingGlobalVisitor = new FunctionVisitor<TS.VarDeclGroupNode>
				{
					SkipChildren = (n, visitor) => n is TS.NamespaceNode && visitor.Scope.Count > 1 || n is TS.TypeSpecNode || n is TS.VarDeclNode || n is TS.StatementNode || n is TS.VarDeclGroupNode,
					Match = (n, visitor) => n is TS.VarDeclGroupNode,
					Function = (node, visitor) => (TS.VarDeclGroupNode)node
				}
			};
			// Captured so the UI-context callback below can copy the scope into its own thread's
			// m_CurrentScope.
			var cs = m_CurrentScope;
			var computeReplacementVisitor_Result = new List<Replacement>();
			var replacements = Apply
			(
				document,
				new FunctionVisitor<IEnumerable<Replacement>>()
				{
					SkipChildren = (n, visitor) => n is TS.TypeSpecNode || n is TS.VarDeclNode || n is TS.StatementNode,

					Match = (n, visitor) => Match(n, visitor, chunk),

					Function = (node, visitor) =>
					{
						IEnumerable<Replacement> result = null;

						IA.GlobalContext.UIContext.Send((_) =>
						{
							// If no overload fits the runtime types or the computation throws, the
							// catch turns it into an empty set of edits for this node instead of
							// aborting the walk.
							try
							{
								// Because m_CurrentScope is thread-static, it is assigned from cs
								// inside the callback before ComputeReplacement and
								// GetCodeForScope read it.
								m_CurrentScope = cs;
								// The dynamic casts let the runtime pick the ComputeReplacement
								// overload from the actual node and chunk types, e.g. a
								// CompilationUnitNode with a VariableRefactorChunk goes to the
								// overload that adds a declaration; ToArray forces the lazy
								// iterator to run while the scope is set.
								result = (IEnumerable<Replacement>)ComputeReplacement(visitor, (dynamic)node, (dynamic)chunk);
								result = result.ToArray();
							}
							catch (Exception)
							{
								//// we ignore since we cannot do anything
								result = new Replacement[] { };
							}
						}, null);

						// Each call returns everything gathered so far, not only this node's
						// edits, so the value kept as the visitor's result includes all matched
						// nodes.
						computeReplacementVisitor_Result.AddRange(result);
						return computeReplacementVisitor_Result.ToArray();
					}
				}
			);

			// Apply returns default, i.e. null here, when the document has no compilation unit or
			// AST.
			if (replacements != null)
			{
				foreach (var replacement in replacements)
				{
					yield return replacement;
				}
			}
		}

		/// <summary>
		/// True when prefix is empty, equals full, or is a whole leading part of full: for full
		/// "A.B.C" the prefix "A.B" passes, while for full "A.BC" it fails because the test needs
		/// "A.B." as the start.
		/// </summary>
		private static bool IsNamespacePrefix(string full, string prefix)
		{
			return string.IsNullOrEmpty(prefix) || full == prefix || full.StartsWith(prefix + ".");
		}

		/// <summary>
		/// For a new variable Match selects the compilation unit, and chunk.Original is null;
		/// forwarding a null VarDeclNode lets the VarDeclNode overload skip the old declaration and
		/// go straight to inserting a new one.
		/// </summary>
		static IEnumerable<Replacement> ComputeReplacement(ActionVisitor visitor, TS.CompilationUnitNode o, TRM.VariableRefactorChunk chunk)
		{
			return ComputeReplacement(visitor, (TS.VarDeclNode)null, chunk);
		}

		/// <summary>
		/// Yields up to two edits for a VariableRefactorChunk: first the change at the old
		/// declaration, then, when the variable moves or is new, an insertion of a fresh
		/// declaration. If namespace, type, persistency and initial value all stay the same, only
		/// the name token is replaced.
		/// </summary>
		static IEnumerable<Replacement> ComputeReplacement(ActionVisitor visitor, TS.VarDeclNode o, TRM.VariableRefactorChunk chunk)
		{
			var cs = m_CurrentScope;
			var document = cs.Document;

			//// get original variable definition
			var originalVariable = chunk.Original != null ? (TST::Variable)chunk.Original.Element : null;

			////get original type definition and new type defintion
			var type = originalVariable != null ? originalVariable.Type : null;
			var newType = chunk.Type != null ? (TST::Type)chunk.Type.Element : type;

			var initVal = originalVariable != null && originalVariable.InitialValue != null ? originalVariable.InitialValue.ToString() : null;

			var newInitVal = chunk.InitVal.HasValue ? chunk.InitVal.Value : initVal;

			//// detect the best suitable scope for the refactored variable
			var pers = originalVariable != null ? originalVariable.VarPersistency : TST::Variable.Persistency.Auto;
			var newPers = chunk.Persistency ?? pers;
			var refactoredName = cs.RefactoredName;
			var refactoredNamespaceString = cs.RefactoredNamespaceString;
			var refactoredNamespaceIdentifier = TSU.CanonicalCompoundIdentifier.Create(cs.RefactoredNamespaceArray, false);
			TextSegment replacementVarSegment = null;
			IToken origTokenName = null;
			var inputStream = cs.AssociatedInputStream;

			// Scans the declaration node's token range for the original name to get its character
			// span; StopIndex is inclusive, hence the + 1 for the exclusive end.
			if (chunk.Original != null)
			{
				for (var tokenIndex = o.TokenStartIndex; tokenIndex < o.TokenStopIndex; ++tokenIndex)
				{
					origTokenName = inputStream.Get(tokenIndex);
					if (originalVariable.NameIdentifier.Equals(TSU.CanonicalIdentifier.Create(origTokenName.Text)))
					{
						replacementVarSegment = new TextSegment
						{
							StartOffset = origTokenName.StartIndex,
							EndOffset = origTokenName.StopIndex + 1
						};
						break;
					}
				}
			}

			if (chunk.Original != null)
			{
				// A change is needed when the enclosing scope is not the target namespace or the
				// type, persistency or initial value differ; otherwise the else branch below only
				// renames the token.
				var changesNeeded = !(visitor.Scope.Peek().FullNameIdentifier.Equals(refactoredNamespaceIdentifier) && type == newType && pers == newPers && initVal == newInitVal);
				if (changesNeeded)
				{
					var replacementText = string.Empty;

					if (replacementVarSegment != null)
					{
						// The segment is widened from the name to just past the next ';', so it
						// covers the whole "x: BYTE;" text of this single-name declaration.
						if (o.VarNames.Count == 1) //// case for "VAR x: byte;"
						{
							/// search for line end 
							var lineEndOffset = replacementVarSegment.StartOffset;
							while (document.Document.GetCharAt(lineEndOffset++) != ';') ;

							////// prepare new text
							var newText = string.Empty;
							// Rewrite in place only when the variable stays in the same namespace
							// and its persistency is unchanged, e.g. giving "y: INT := 5;";
							// otherwise newText stays empty, the declaration is deleted and a new
							// one is inserted below.
							if (visitor.Scope.Peek().FullNameIdentifier.Equals(refactoredNamespaceIdentifier) && (chunk.Persistency == null || originalVariable.VarPersistency == chunk.Persistency))
							{
								newText = string.Format(newInitVal == null ? "{0}: {1};" : "{0}: {1} := {2};",
														TSC::Compiler.SimplifyNamePart(refactoredName),
														newType.GetFullNamePlain(),
														newInitVal
														);
							}
							replacementText = newText;
							replacementVarSegment = new TextSegment
							{
								StartOffset = replacementVarSegment.StartOffset,
								EndOffset = lineEndOffset
							};
						}
						else

						//// case for "VAR x, y: byte;" from which one var has to be removed
						//// we cut the original declaration
						{
							// For "a, x, b: INT;" the forward scan from x hits ',' first and "x,"
							// is cut; for "a, x: INT;" it hits ':' first, so the start moves back
							// to the preceding ',' and the end back onto ':', cutting ", x" and
							// leaving "a: INT;". The text stays empty, so the variable is
							// redeclared below.
							var lineEndOffset = replacementVarSegment.StartOffset;
							var lineStartOffset = replacementVarSegment.StartOffset;
							var ch = ' ';
							while (ch != ',' && ch != ':')
							{
								ch = document.Document.GetCharAt(lineEndOffset++);
							}
							if (ch == ':')
							{
								while ((ch = document.Document.GetCharAt(--lineStartOffset)) != ',') ;

								lineEndOffset--;
							}
							replacementVarSegment = new TextSegment
							{
								StartOffset = lineStartOffset,
								EndOffset = lineEndOffset
							};
						}
					}

					yield return new Replacement { Document = document, Segment = replacementVarSegment, Text = replacementText };

					if (!string.IsNullOrEmpty(replacementText)) ////if next chunk is not empty we already declared the variable and don't have to create a new one to the next chunk
					{
						yield break;
					}
				}
				else
				{
					////only the variables need to be rename
					yield return new Replacement { Document = document, Segment = replacementVarSegment, Text = TSC::Compiler.SimplifyNamePart(refactoredName) };
					yield break;
				}
			}

			// Only searched when the target has a namespace; for a target at the root,
			// matchingNamespace stays null.
			var matchingNamespace = string.IsNullOrEmpty(refactoredNamespaceString) ? null : Apply<TS.STNode>(document, cs.FindNamespaceVisitor, null);

			////checkfor existing global var sections

			cs.ExistingGlobalVisitor.Match =
					(_n, _vv) =>
						_n is TS::VarDeclGroupNode &&
						((((((TSC::Ast.VarDeclGroupNode)_n)).Flags & TSC::Ast.VarDeclNode.VariableFlags.Persistent) > 0) ? newPers == TST::Variable.Persistency.Persistent :
						 (((((TSC::Ast.VarDeclGroupNode)_n)).Flags & TSC::Ast.VarDeclNode.VariableFlags.Retain) > 0) ? newPers == TST::Variable.Persistency.Retain :
						 newPers == TST::Variable.Persistency.Auto);

			var lastUsingNode = Apply<TS.UsingNode>(document, cs.LastUsingVisitor, null);

			// An existing VAR group is reused only when the matched namespace is exactly the
			// target; ExistingGlobalVisitor, re-matched above, accepts a group whose PERSISTENT or
			// RETAIN flag fits newPers, and a group with neither flag only for Auto.
			var existingGlobalOfLevel = matchingNamespace != null && ((TST::LibraryElement)matchingNamespace.Metadata).FullNameIdentifier.Equals(refactoredNamespaceIdentifier)
					? Apply<TS.VarDeclGroupNode>(matchingNamespace, cs.ExistingGlobalVisitor, null)
					: null;

			// Insertion point in order of preference: start of the reused group's last token,
			// start of the matched non-default namespace's last token, two characters past the end
			// of the last USING, else offset 0. It becomes an empty segment, so PerformChanges
			// inserts instead of replacing.
			int newLocationOffset = existingGlobalOfLevel != null
					? cs.AssociatedInputStream.Get(existingGlobalOfLevel.TokenStopIndex).StartIndex
					: matchingNamespace != null && !((TST::Namespace)matchingNamespace.Metadata).IsDefault
						? cs.AssociatedInputStream.Get(matchingNamespace.TokenStopIndex).StartIndex
						: lastUsingNode != null
							? cs.AssociatedInputStream.Get(lastUsingNode.TokenStopIndex).StopIndex + 2
							: 0;

			// Passing the reused group as suggestedVarSection makes GetCodeForScope emit a bare
			// declaration line instead of a whole VAR_GLOBAL section.
			var declarationText = GetCodeForScope(chunk, matchingNamespace, existingGlobalOfLevel);

			var addingSegment = new TextSegment
			{
				StartOffset = newLocationOffset,
				EndOffset = newLocationOffset
			};

			yield return new Replacement { Document = document, Segment = addingSegment, Text = declarationText };

		}

		/// <summary>
		/// Yields one deletion for the declaration of a removed variable; a chunk without Original
		/// yields nothing. The name token is compared as a case-preserving identifier, whereas the
		/// refactor overload compares canonical identifiers.
		/// </summary>
		static IEnumerable<Replacement> ComputeReplacement(ActionVisitor visitor, TS.VarDeclNode o, TRM.RemoveElementRefactorChunk chunk)
		{
			if (chunk.Original == null)
			{
				yield break;
			}

			var document = m_CurrentScope.Document;

			var originalVariable = chunk.Original != null ? (TST::Variable)chunk.Original.Element : null;
			TextSegment replacementVarSegment = null;
			IToken origTokenName = null;
			var inputStream = ((TSC::Ast.STNode)o).AssociatedInputStream;

			for (var tokenIndex = o.TokenStartIndex; tokenIndex < o.TokenStopIndex; ++tokenIndex)
			{
				origTokenName = inputStream.Get(tokenIndex);
				if (originalVariable.NameIdentifier.Equals(TSU.CasePreservingIdentifier.Create(origTokenName.Text)))
				{
					replacementVarSegment = new TextSegment
					{
						StartOffset = origTokenName.StartIndex,
						EndOffset = origTokenName.StopIndex + 1
					};
					break;
				}
			}

			var replacementText = string.Empty;

			if (o.VarNames.Count == 1) //// case for "VAR x: byte;"
			{
				/// search for line end 
				var lineEndOffset = replacementVarSegment.StartOffset;

				var parent = (TS::VarDeclGroupNode)o.Parent;
				// When the declaration is the only child of its VAR group the whole group is
				// removed, from StartOffset through EndOffset made exclusive by + 1; otherwise
				// only the text from the name to just past the next ';'.
				if (parent.ChildCount == 1)
				{
					replacementVarSegment = new TextSegment() { StartOffset = parent.StartOffset, EndOffset = 1 + parent.EndOffset };
				}
				else
				{
					while (document.Document.GetCharAt(lineEndOffset++) != ';') ;

					replacementVarSegment = new TextSegment()
					{
						StartOffset = replacementVarSegment.StartOffset,
						EndOffset = lineEndOffset
					};

				}
			}
			else

			//// case for "VAR x, y: byte;" from which one var has to be removed
			//// we cut the original declaration
			{
				// Same comma/colon scan as in the refactor overload: "x," is cut when another name
				// follows, ", x" when x is the last name before ':'.
				var lineEndOffset = replacementVarSegment.StartOffset;
				var lineStartOffset = replacementVarSegment.StartOffset;
				var ch = ' ';
				while (ch != ',' && ch != ':')
				{
					ch = document.Document.GetCharAt(lineEndOffset++);
				}
				if (ch == ':')
				{
					while ((ch = document.Document.GetCharAt(--lineStartOffset)) != ',') ;

					lineEndOffset--;
				}
				replacementVarSegment = new TextSegment
				{
					StartOffset = lineStartOffset,
					EndOffset = lineEndOffset
				};
			}

			yield return new Replacement { Document = document, Segment = replacementVarSegment, Text = replacementText };

		}

		/// <summary>
		/// Builds the declaration text for the target: opens the namespace levels not yet present,
		/// writes either a complete VAR_GLOBAL section (with the upper-cased persistency after the
		/// keyword unless Auto) or, when a section is reused, only a tab-indented declaration line,
		/// then closes as many namespaces as it opened.
		/// </summary>
		static string GetCodeForScope(TRM.VariableRefactorChunk chunk, TSC::Ast.STNode deepestExistingScopeNode = null, TSC::Ast.STNode suggestedVarSection = null)
		{
			var cs = m_CurrentScope;
			var originalVariable = chunk.Original != null ? (TST::Variable)chunk.Original.Element : null;

			////get new type defintion
			var newType = (TC.LibraryElementReference)chunk.Type ?? originalVariable.Type.GetRef();

			var initVal = originalVariable != null && originalVariable.InitialValue != null ? originalVariable.InitialValue.ToString() : null;

			var newInitVal = chunk.InitVal.HasValue ? chunk.InitVal.Value : initVal;


			var pers = originalVariable != null ? originalVariable.VarPersistency : TST::Variable.Persistency.Auto;
			var newPers = chunk.Persistency ?? pers;

			// Leading target parts up to this depth already exist and are skipped. Example: target
			// [A, B], matched namespace reporting Depth 1, no reused group, Retain, no initial
			// value, name x, type INT gives "NAMESPACE B ", line break, "VAR_GLOBAL RETAIN ", line
			// break, tab "x: INT;", line break, "END_VAR", line break, "END_NAMESPACE ", line
			// break.
			var startDepth = deepestExistingScopeNode != null ? ((TST::LibraryElement)(deepestExistingScopeNode.Metadata)).Depth : 0;

			var refactoredNamespaceSegment = new StringBuilder();

			// deltaNamespaceStr is a lazy Skip over the same array, so Count and the closing loop
			// see the same parts as the opening loop.
			var deltaNamespaceStr = cs.RefactoredNamespaceArray.Skip(startDepth);
			foreach (var namespaceName in deltaNamespaceStr)
			{
				refactoredNamespaceSegment.AppendFormat("NAMESPACE {0} ", namespaceName);

			}
			if (deltaNamespaceStr.Count() > 0)
			{
				refactoredNamespaceSegment.AppendLine();
			}

			if (newInitVal == null)
				refactoredNamespaceSegment.AppendFormat(suggestedVarSection == null
					? "VAR_GLOBAL{3} {0}\t{1}: {2};{0}END_VAR"
					: "\t{1}: {2};",
						Environment.NewLine,
						TSC::Compiler.SimplifyNamePart(cs.RefactoredName),
						newType.GetFullNamePlain(),
						newPers != TST::Variable.Persistency.Auto ? " " + newPers.ToString().ToUpperInvariant() : ""
						);
			else
				refactoredNamespaceSegment.AppendFormat(suggestedVarSection == null
					? "VAR_GLOBAL{3} {0}\t{1}: {2} := {4};{0}END_VAR"
					: "\t{1}: {2} := {4};",
						Environment.NewLine,
						TSC::Compiler.SimplifyNamePart(cs.RefactoredName),
						newType.GetFullNamePlain(),
						newPers != TST::Variable.Persistency.Auto ? " " + newPers.ToString().ToUpperInvariant() : "",
						 newInitVal
						);

			refactoredNamespaceSegment.AppendLine();

			// One END_NAMESPACE per NAMESPACE written above keeps the inserted text balanced.
			foreach (var namespaceName in deltaNamespaceStr)
			{
				refactoredNamespaceSegment.AppendFormat(@"END_NAMESPACE ");

			}
			if (deltaNamespaceStr.Count() > 0)
			{
				refactoredNamespaceSegment.AppendLine();
			}


			return refactoredNamespaceSegment.ToString();
		}

		/// <summary>
		/// Renames every token equal to the old block name in the compilation unit's token range;
		/// SkipChildren always returns true, so only the root is visited. Offsets are shifted by
		/// the running length difference because the edits are applied one after another in
		/// ascending order: renaming Blk to Block2 adds 3 per hit, so a second hit at 100 is edited
		/// at 103.
		/// </summary>
		static IEnumerable<Replacement> GetPerformChanges_ExecutableBlockRename(TM::StDocument stDoc, TSU::IIdentifier oldBlockName, TSU::IIdentifier newBlockName)
		{
			var blockNodeReplacementsVisitor = new FunctionVisitor<IEnumerable<Replacement>>
			{
				SkipChildren = (n, visitor) => true,
				Match = (n, visitor) =>
					n is TSC::Ast.CompilationUnitNode,
				Function = (n, visitor) =>
				{
					var replacements = new List<Replacement>();
					int added = 0;
					for (var tokenIndex = n.TokenStartIndex; tokenIndex < n.TokenStopIndex; ++tokenIndex)
					{
						var token = n.AssociatedInputStream.Get(tokenIndex);

						if (oldBlockName.Equals(token.Text.AsIdentifier()))      // this match should take care of dups, too
						{
							var segment = new TextSegment { StartOffset = token.StartIndex + added, EndOffset = token.StopIndex + 1 + added };
							added = added + newBlockName.OptEscapedValue.Length - token.Text.Length;
							replacements.Add(new Replacement { Document = stDoc, Segment = segment, Text = newBlockName.OptEscapedValue });
						}
					}
					return replacements;
				}
			};

			return Apply<IEnumerable<Replacement>>(stDoc, blockNodeReplacementsVisitor, null);
		}

		internal static TSU::ICompoundIdentifier GetPerformChanges_GetExecutableBlockFQN(TM::StDocument stDoc, TSU::IIdentifier blockName)
		{
			TSU::ICompoundIdentifier fqn = null;
			var fqnFound = false;

			var blockNodeSelectVisitor = new SelectVisitor<TSC::Ast.STNode>
			{
				SkipChildren = (n, visitor) => fqnFound || n is TSC::Ast.TypeSpecNode || n is TSC::Ast.VarDeclNode || n is TSC::Ast.VarDeclGroupNode || n is TSC::Ast.StatementNode,
				Match = (n, visitor) => n is TSC::Ast.ExecutableBlockNode,
				Function = (node, visitor) => node
			};

			Apply(stDoc, blockNodeSelectVisitor);

			return fqn;
		}

		/// <summary>
		/// Finds references to a changed variable in every ST code unit whose AST dependencies
		/// contain it and yields edits rewriting them to the new name; with checkOnly it yields
		/// only the referencing spans, without Text. Returns nothing for non-variable chunks, new
		/// variables, or chunks whose Original equals Refactored.
		/// </summary>
		internal static IEnumerable<Replacement> GetReflectChanges(TRM::ElementRefactorChunk echunk, IA::Document.Item[] cuItems, bool checkOnly)
		{
			var chunk = echunk as TRM::VariableRefactorChunk;

			if (chunk == null || chunk.Original == null || Object.Equals(chunk.Original, chunk.Refactored))
				return Enumerable.Empty<Replacement>();

			var searchVisitor = new SelectVisitor<TSC::Ast.STNode>
			{
				// Matches non-primary expressions whose metadata resolves to the original element
				// and parameter assignments bound to it; type specs, declarations and nodes marked
				// generated are not entered.
				SkipChildren = (n, visitor) => n is TSC::Ast.TypeSpecNode || n is TSC::Ast.VarDeclNode || n.HasMetadata("generated"),

				Match = (n, visitor) =>
							n is TSC::Ast.ExpressionNode && !(n is TSC::Ast.PrimaryExpressionNode) && ((TSC::Frontend.ExpressionMetadata)n.TryGetMetadata<TSC::Frontend.ExpressionMetadata>()) != null && ((TSC::Frontend.ExpressionMetadata)n.TryGetMetadata<TSC::Frontend.ExpressionMetadata>()).ExpressionObject == chunk.Original.Element
							||
							n is TSC::Ast.ParamAssignmentNode && n.TryGetMetadata<TSC::STLib.LibraryElement>() == chunk.Original.Element,
				Function = (node, visitor) => node
			};




			// Items without a compilation unit or not written in ST are filtered out before their
			// AST is read for dependency analysis.
			var used = from cuItem in cuItems
					   let cu = cuItem.Get(TP.CompilationUnitProperty)
					   let lang = TM.CodeUnitProperties.CodeUnitLanguageTypeProperty.Get(cuItem)
					   where cu != null && "st" == lang
					   let ast = cuItem.Get(TP.CompilationUnitProperty).AstRoot
					   let deps = TSC::Frontend.DependencyAnalysis.GetDependencies(ast)
					   where deps.Contains(chunk.Original.Element)
					   select new { item = cuItem, astRoot = ast };


			// SelectMany is deferred; the editing branch materialises everything with ToArray,
			// while the checkOnly branch is only evaluated when the caller enumerates it.
			if (!checkOnly)
				return used.SelectMany(affectedItem =>
														{
															var document = (TM::StDocument)affectedItem.item.GetDocument();
															return Apply(document, searchVisitor)
																.Select(n => CreateReplacementFor(n, chunk, document)).ToArray();
														})
															.ToArray();
			else
				return used.SelectMany(affectedItem =>
														{
															var document = (TM::StDocument)affectedItem.item.GetDocument();
															return Apply(document, searchVisitor)
																.Select(node => new Replacement { Document = document, Segment = new TextSegment { StartOffset = node.StartOffset, EndOffset = node.EndOffset } });
														});

		}

		/// <summary>
		/// Writes the shortest spelling of the refactored full name valid from the reference's
		/// scopes: each scope's full name plus "." is stripped and the shortest result kept.
		/// Example: refactored A.B.x seen from scopes A and A.B gives B.x and x, so x is written.
		/// </summary>
		private static Replacement CreateReplacementFor(TSC::Ast.STNode n, TRM.VariableRefactorChunk chunk, TM.StDocument document)
		{
			IEnumerable<TST::LibraryElement> depths = null;

			var replaceStart = n.StartOffset;
			// For a field access on a typed expression only the part after the primary expression
			// is replaced: segments treat EndOffset as the last character (ends use EndOffset +
			// 1), so EndOffset + 2 skips one separator character, and the scopes come from
			// GetIntroducingScopes.
			if (n is TSC::Ast.FieldAccOperNode)
			{
				var f = (TSC::Ast.FieldAccOperNode)n;
				var exprMetadata = f.PrimaryExpression.TryGetMetadata<TSC::Frontend.ExpressionMetadata>();
				if (exprMetadata != null && exprMetadata.ExpressionType != null)
				{
					depths = TSC::Frontend.ScopeRules.GetIntroducingScopes(n);
					replaceStart = f.PrimaryExpression.EndOffset + 2;
				}
			}

			if (depths == null)
				depths = TSC::Frontend.ScopeRules.GetNearestBlockScopes(n);


			var currentLength = chunk.Refactored.FullNameEscaped;

			foreach (var curDepth in depths)
			{
				var ns = chunk.Refactored.FullNameEscaped.Replace(curDepth.GetFullNameEscaped() + ".", string.Empty);
				if (currentLength.Length > ns.Length)
					currentLength = ns;
			}

			// A parameter assignment only has its first token, the parameter name, replaced by the
			// simplified plain name.
			if (n is TSC::Ast.ParamAssignmentNode)
			{
				var paramToken = n.AssociatedInputStream.Get(n.TokenStartIndex);
				return new Replacement { Segment = new TextSegment { StartOffset = paramToken.StartIndex, EndOffset = paramToken.StopIndex + 1 }, Text = TSC::Compiler.SimplifyNamePart(chunk.Refactored.Name), Document = document };
			}

			return new Replacement { Segment = new TextSegment { StartOffset = replaceStart, EndOffset = n.EndOffset + 1 }, Text = TSC::Compiler.SimplifyName(currentLength), Document = document };
		}

		/// <summary>
		/// Language of a code unit chunk: the resolved original's property first, then the resolved
		/// refactored element's, then ImplementationLanguage; null when there is no chunk.
		/// </summary>
		private static string GetCodeUnitLanguage(TRM::CodeUnitRefactorChunk chunk)
		{
			if (chunk == null)
				return null;

			if (chunk.Original != null && chunk.Original.IsResolved)
				return chunk.Original.Element.Get(TM.CodeUnitProperties.CodeUnitLanguageTypeProperty);

			if (chunk.Refactored != null && chunk.Refactored.IsResolved)
				return chunk.Refactored.Element.Get(TM.CodeUnitProperties.CodeUnitLanguageTypeProperty);

			return chunk.ImplementationLanguage;
		}

		/// <summary>
		/// Checks that the new full name keeps the variable in an allowed place: the namespace
		/// parts are quoted, e.g. [A, B] becomes "$A$.$B$", and resolved in the original's module.
		/// Enumeration values pass if that does not resolve or is a Namespace; other variables must
		/// resolve to exactly the original parent. No new name, no original, or a non-variable
		/// original pass.
		/// </summary>
		private static bool HasValidName(TM::StDocument document, TRM.ElementRefactorChunk chunk)
		{

			if (chunk.FullName == null)
				return true;

			if (chunk.Original == null)
				return true;

			var originalVariable = chunk.Original.Element as TST::Variable;
			if (originalVariable == null)
				return true;

			var np = TSC::Compiler.ParseName(chunk.FullName);
			var nameSpace = np.Take(np.Length - 1).ToArray();
			var nsStr = string.Format("${0}$", string.Join("$.$", nameSpace));
			var curDepth = TC.LibraryElementReference.Create(nsStr, chunk.Original.GetModuleName());
			var nameStr = np.Last();

			if (originalVariable.VarKind == TST::Variable.Kind.EnumerationValue)
			{
				return !curDepth.IsResolved || curDepth.Element is TST::Namespace;
			}

			return curDepth.Element == originalVariable.ParentElement;
		}

		/// <summary>
		/// Decides which AST node a chunk applies to: for a new variable the compilation unit; for
		/// a variable, a VAR declaration listing its name inside a scope matching its parent; for
		/// removal of a callable or type, its executable block or type node with equal metadata in
		/// that scope. Everything else is not a match.
		/// </summary>
		private static bool Match(TSC::Ast.STNode n, ActionVisitor visitor, TRM.ElementRefactorChunk chunk)
		{
			var result = false;

			var origDef = chunk.Original;

			if (origDef == null)
				return chunk is TRM.VariableRefactorChunk && n is TSC::Ast.CompilationUnitNode;

			var origLibElem = origDef.Element;
			if (origLibElem == null)
				return result;


			if (chunk is TRM.VariableRefactorChunk || origLibElem is TST.Variable)
			{
				return n is TS::VarDeclNode && ((TS::VarDeclNode)n).VarNames.Contains(origLibElem.NameIdentifier.Value) && TSU.ScopeComparer.Compare(visitor.Scope.Peek(), origLibElem.ParentElement);
			}

			if (chunk is TRM.RemoveElementRefactorChunk)
			{
				if (origLibElem is TST::ICallable)
				{
					return n is TS::ExecutableBlockNode && n.Metadata.Equals(origLibElem) && TSU.ScopeComparer.Compare(visitor.Scope.Peek(), origLibElem.ParentElement);
				}
				if (origLibElem is TST.Type)
				{
					return n is TS::TypeLED && n.Metadata.Equals(origLibElem) && TSU.ScopeComparer.Compare(visitor.Scope.Peek(), origLibElem.ParentElement);
				}
			}
			return result;
		}
		/// <summary>
		/// True when the chunk's original can still be located in the document's AST with the same
		/// Match used by GetPerformChanges; false when the document has no compilation unit or AST.
		/// It reads chunk.Original.Element, so callers pass only chunks with an Original.
		/// </summary>
		private static bool TryFind(TM::StDocument document, TRM.ElementRefactorChunk chunk)
		{

			var cu = document.Parent.Get(TP.CompilationUnitProperty);
			var astRoot = cu != null ? cu.AstRoot : null;
			var refactored = chunk.Original.Element;

			if (astRoot != null)
			{
				//// check if there is any variable that was not refactored (i.e. is in old namespace) in the source of the previous refactor

				var notYetRefactoredVariablesVisitor = new FunctionVisitor<TS.STNode>
				{
					SkipChildren = (n, v) => n is TS.TypeSpecNode || n is TS.VarDeclNode || n is TS.StatementNode,

					Match = (n, v) => Match(n, v, chunk),

					Function = (node, v) => node
				};

				var wk = new TSC::Ast.SimpleTraverser(notYetRefactoredVariablesVisitor);
				wk.RunVisitorOn(astRoot);
				return notYetRefactoredVariablesVisitor.Result != null;
			}

			return false;
		}
		/// <summary>
		/// Each Apply overload resets the visitor first, so visitors reused across walks, such as
		/// the Scope ones run on every ComputeReplacement, start without a previous result; without
		/// an AST the given default is returned.
		/// </summary>
		static T Apply<T>(TM.StDocument document, FunctionVisitor<T> visitor, T defResult = default(T))
		{
			var cu = document.Parent.Get(TP.CompilationUnitProperty);
			var astRoot = cu != null ? cu.AstRoot : null;

			if (astRoot != null)
			{
				visitor.Reset();
				var wk = new TSC::Ast.SimpleTraverser(visitor);
				wk.RunVisitorOn(astRoot);
				return visitor.Result;
			}

			return defResult;
		}
		/// <summary>
		/// Select variant: returns the visitor's collected sequence, or an empty sequence when the
		/// document has no AST.
		/// </summary>
		internal static IEnumerable<T> Apply<T>(TM.StDocument document, SelectVisitor<T> visitor)
		{
			var cu = document.Parent.Get(TP.CompilationUnitProperty);
			var astRoot = cu != null ? cu.AstRoot : null;

			if (astRoot != null)
			{
				visitor.Reset();
				var wk = new TSC::Ast.SimpleTraverser(visitor);
				wk.RunVisitorOn(astRoot);
				return visitor.Result;
			}
			return Enumerable.Empty<T>();
		}
		/// <summary>
		/// Walks a subtree instead of a whole document, as used to look for a VAR group inside the
		/// matched namespace; a null start node returns the default.
		/// </summary>
		static T Apply<T>(TSC::Ast.STNode startNode, FunctionVisitor<T> visitor, T defResult = default(T))
		{
			if (startNode != null)
			{
				visitor.Reset();
				var wk = new TSC::Ast.SimpleTraverser(visitor);
				wk.RunVisitorOn(startNode);
				return visitor.Result;
			}
			return defResult;
		}
		#endregion

		#region public (task) methods

		/// <summary>
		/// Check task: for each ST element chunk with an Original, verifies that its code unit
		/// resolves, that the original is still found (TryFind) and that the new name is valid
		/// (HasValidName). The task fails when a check returns false, and since All stops at the
		/// first false later chunks are not checked. Chunks not found are collected and returned
		/// without failing the task; null is returned after an earlier failure.
		/// </summary>
		[CA.TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCheckTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask")]
		static IEnumerable<TRM::RefactorChunk> CheckChunk(TRM.RefactorChunk chunk)
		{
			if (CE.TaskExtensions.SomeFailed(IA.TaskInstance.Current))
				return null;

			var valZareChunks = from vrc in chunk.DescendantsAndSelf().OfType<TRM.ElementRefactorChunk>()
								where GetCodeUnitLanguage(vrc.CodeUnitChunk) == "st"
								select vrc;

			var vrc2Delete = new List<TRM::RefactorChunk>();
			CE.TaskExtensions.SetFailedIf(IA.TaskInstance.Current, !valZareChunks.All(_vrc =>
			{
				if (_vrc.Original == null)
					return true;

				if (_vrc.CodeUnitChunk.Original == null || !_vrc.CodeUnitChunk.Original.IsResolved)
				{
					RefactorTask.EmitTrace(_vrc, GT::GT._("{0} refactor chunk's Original target exists but the declared containing code unit ({1}) does not exist"), chunk.Id, _vrc.CodeUnitChunk.FullName);
					return false;
				}

				var codeUnitDefItem = _vrc.CodeUnitChunk.Original.Element;
				var document = (TM::StDocument)codeUnitDefItem.GetDocument();



				var found = TryFind(document, _vrc);

				var valZareReflected = HasValidName(document, _vrc);

				RefactorTask.EmitTraceIf(found == false, _vrc,
										 GT::GT._("{0} variable refactor chunk's Original target was not found in code unit ({1})"), chunk.Id, codeUnitDefItem.GetName());

				RefactorTask.EmitTraceIf(valZareReflected == false, _vrc,
											GT::GT._("{0} variable refactor chunk's Refactored result doesn't fit the allowed naming structure suitable for its original target in the code unit ({1})"), chunk.Id, codeUnitDefItem.GetName());


				if (found == false)
				{
					vrc2Delete.Add(_vrc);
				}

				return valZareReflected;
			}
			));
			return vrc2Delete;
		}

		[CA.TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask")]
		static IEnumerable<IA::Document.Item> PerformChanges(TRM.RefactorChunk rootchunk, IEnumerable<IA::Document.Item> units)
		{
			var result = new HashSet<IA::Document.Item>();

			if (CE.TaskExtensions.SomeFailed(IA.TaskInstance.Current))
			{
				return new IX::Item[] { };
			}

			IX::Item[] managedCodeUnitItems = null;
			// The solution's code unit items are read inside the UI context and later handed to
			// GetReflectChanges.
			IA.GlobalContext.UIContext.Send((_) => managedCodeUnitItems = ((IEnumerable<object>)IA.GlobalContext.LookupManager.GlobalLookup["solution_items"])
														.WhereIsItem("codeunit").OfType<IX.Item>().ToArray(), null);

			//// the texteditor process works with ST chunks only
			var stChunks = (from refactorElement in rootchunk.DescendantsAndSelf().OfType<TRM::ElementRefactorChunk>()
							where GetCodeUnitLanguage(refactorElement.CodeUnitChunk) == "st"
							select refactorElement).ToArray();

			// ToList forces the lazy GetPerformChanges iterators before any document is edited, so
			// all offsets refer to the unedited text.
			var matchingChunks = stChunks.SelectMany(c => GetPerformChanges(c)).ToList();
			var reflectingChunks = stChunks.SelectMany(c => GetReflectChanges(c, managedCodeUnitItems, false)).ToList();

			// Descending start offsets mean each edit only touches text after the positions of
			// edits still to come, so no offsets need adjusting; grouping keeps that order within
			// each document.
			var allChanges = from c in matchingChunks.Concat(reflectingChunks).OrderByDescending(c => c.Segment.StartOffset)
							 group c by c.Document into g
							 select g;

			var documentChangeFailed = false;

			IA.GlobalContext.UIContext.SendInContext(_ =>
			{
				foreach (var changes in allChanges)
				{
					// BeginUpdate and EndUpdate bracket all edits of one document; EndUpdate sits
					// outside the try, so it also runs after an exception.
					changes.Key.Document.BeginUpdate();
					try
					{
						foreach (var change in changes)
						{
							if (change.Segment.EndOffset == change.Segment.StartOffset)
								changes.Key.Document.Insert(change.Segment.StartOffset, change.Text);
							else
								changes.Key.Document.Replace(change.Segment, change.Text);

						}

						CompactSources(changes.Key);
					}
					catch (Exception exc)
					{
						CommonTaskHelpers.EmitTrace(LG.SharkIdeInfTraceTags.RuntimeEngine, GT::GT._("Refactor non-fatal exception (Sources might be broken !!!)"), exc.ToString());
						documentChangeFailed = true;
					}
					changes.Key.Document.EndUpdate();
				}
			}, null);

			// A failing document does not stop the others, but the task is marked failed
			// afterwards.
			CE.TaskExtensions.SetFailedIf(IA.TaskInstance.Current, documentChangeFailed);

			// Every document that received edits is reported, including one whose edits threw.
			result.AddRange(from c in allChanges
							select c.Key.Parent);

			// For a code unit chunk with a new name, tokens of the old block name are renamed in
			// the refactored unit's document and then in the other affected ST units.
			if (rootchunk is TRM::CodeUnitRefactorChunk)//// do ExecutableBlock
			{
				var cuChunk = rootchunk as TRM::CodeUnitRefactorChunk;

				if (!string.IsNullOrEmpty(cuChunk.FullName))
				{
					var newBlockName = TSC::Compiler.ParseName(cuChunk.FullName).AsIdentifier();

					if (cuChunk.Refactored.Element.GetDocument() is TM::StDocument)
					{
						var doc = (TM::StDocument)cuChunk.Refactored.Element.GetDocument();
						// The old block name comes from the original element's name; the new one
						// is parsed from cuChunk.FullName.
						var oldBlockName = (cuChunk.Original.Element.GetName()).AsIdentifier();
						var replacements = GetPerformChanges_ExecutableBlockRename(doc, oldBlockName, newBlockName);

						if (replacements != null && replacements.Count() > 0)
						{
							IA.GlobalContext.UIContext.SendInContext((_) =>
							{
								doc.Document.BeginUpdate();
								foreach (var replacement in replacements)
								{
									doc.Document.Replace(replacement.Segment, replacement.Text);
								}
								doc.Document.EndUpdate();
							}, null);
							result.Add(cuChunk.Refactored.Element);
						}

						//// now we have to rename all occurences of the executable block  in the source code


						//// first get the source code project ...
						var sourceModuleName = (cuChunk.ProjectChunk.Original.Element.GetName());


						//// we have to check the other ST code units of the project and of all projects referencing it
						var affectedItems = ((IX.Item)cuChunk.ProjectChunk.Original.Element).Descendants().OfType<IX.Item>().WhereIsItem("codeunit")
														.Where(x => !x.GetRef().Equals(cuChunk.Refactored) && x.Get(TM.CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st")
														.Concat(((IEnumerable<object>)IA.GlobalContext.LookupManager.GlobalLookup["codeproj"])
														.Where(x => !((IEquatable<TSU::IIdentifier>)x.GetName().AsIdentifier(false)).Equals(sourceModuleName.AsIdentifier(false)))
														.Where(x => ((IEnumerable<TCM.ModuleReference>)TP.ModuleReferencesProperty.Get(x)).Contains(new TCM.ModuleReference { ModuleRef = sourceModuleName }))
														.OfType<IX.Item>()
														.SelectMany(x => ((IX.Item)x).Descendants().OfType<IX.Item>().WhereIsItem("codeunit")
														.Where(y => y.Get(TM.CodeUnitProperties.CodeUnitLanguageTypeProperty) == "st")))
														.ToArray();

						// Affected units are the project's other ST code units (the refactored one
						// excluded) plus ST code units of every other project whose module
						// references list the source module; each edited unit is added to the
						// result.
						if (affectedItems.Count() > 0)
						{
							foreach (var unit in affectedItems)
							{
								var otherDoc = (TM::StDocument)unit.GetDocument();
								var otherReplacements = GetPerformChanges_ExecutableBlockRename(otherDoc, oldBlockName, newBlockName);

								if (otherReplacements != null && otherReplacements.Count() > 0)
								{
									IA.GlobalContext.UIContext.SendInContext((_) =>
									{
										otherDoc.Document.BeginUpdate();
										foreach (var replacement in otherReplacements)
										{
											otherDoc.Document.Replace(replacement.Segment, replacement.Text);
										}
										otherDoc.Document.EndUpdate();
									}, null);

									result.Add(unit);
								}
							}
						}
					}
				}
			}
			return result;
		}
		#endregion
	}
}
