using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.Compiler
{
	/// <summary>
	/// This is the entry point for external calls to the compiler.<br/>
	/// All members are static to avoid accidentally broken state in Kernel calls.
	/// </summary>
	public static class Compiler
	{
		// Used as simple pool to avoid permanent allocations + GC hassle resulting from new-Up and discard
		// with 20% CPU usage - setting up ST-Parsers in this call takes quite long, so cache them
		private static readonly ThrowawayObjectPool<CompilationResults> m_CachedResultsPool =
			new ThrowawayObjectPool<CompilationResults>(
				Math.Max(Environment.ProcessorCount, 2),
				() => new CompilationResults("default", Array.Empty<SymbolTable>()),
				results => results.CleanAllMessages()
			);

		/// <summary>
		/// Recompiles the given results object with a new or dirty compilation unit
		/// </summary>
		/// <param name="pars"></param>
		/// <param name="reusedResults"></param>
		/// <param name="newOrDirty"></param>
		public static void Recompile(CompilationParameters pars, CompilationResults reusedResults, CompilationUnit newOrDirty)
		{
			// Both the cleanup and the unit replacement run under the results lock, so no other
			// compile can see the results after the old tables are purged but before the new unit
			// is in. Generate takes the same lock again, which works because Monitor locks are
			// re-entrant on the same thread.
			lock (reusedResults.CompilationResultsLock)
			{
				// Make sure symbol tables are cleaned up and compilation unit tables + libraries are purged if possible
				reusedResults.CleanupBeforeRecompile(pars);

				// Set compilation unit
				reusedResults.AddCompilationUnit(newOrDirty);

				// Recompile
				Generate(reusedResults, pars, null);
			}
		}

		/// <summary>
		/// Recompiles the given results object with a set of new or dirty compilation units
		/// </summary>
		/// <param name="pars"></param>
		/// <param name="reusedResults"></param>
		/// <param name="existingOrNewOrDirty">Array of compilation units making up the objebt. Compilation Flags controls that
		/// dirties are checked against new</param>
		public static void Recompile(CompilationParameters pars, CompilationResults reusedResults, CompilationUnit[] existingOrNewOrDirty)
		{
			// Same order as the single-unit overload: purge first, then replace the whole unit
			// set, then regenerate, all under one lock. Whether dirty units are checked against
			// new ones is decided by the flags in pars.
			lock (reusedResults.CompilationResultsLock)
			{
				// Make sure symbol tables are cleaned up and compilation unit tables + libraries are purged if possible
				reusedResults.CleanupBeforeRecompile(pars);

				// Set compilation unit
				reusedResults.SetCompilationUnits(existingOrNewOrDirty);

				// Recompile
				Generate(reusedResults, pars, null);
			}
		}

		#region AST Compilers public API

		/// <summary>
		/// Main API to compile programs into sasm code
		/// </summary>
		/// <param name="moduleName">Overall name of the module</param>
		/// <param name="compunitname">Name of the "file" to be compiled</param>
		/// <param name="stcode">The Structured Text source for the compilation unit</param>
		/// <param name="sasmcode">Contains the generated sasm code.</param>
		/// <param name="searchtables">Contains the symbol tables needed to search for ST identifiers to resolve addresses.</param>
		/// <returns>The CompilationResults, can be saved in the workspace.</returns>
		public static CompilationResults Compile(string moduleName, string compunitname, string stcode, out string sasmcode, params SymbolTable[] searchtables)
		{
			// Setup the pieces
			CompilationUnit cu = new CompilationUnit(compunitname, stcode);

			// Compile it
			CompilationResults results = Compile(new CompilationParameters
			{
				SearchTables = searchtables,
				DesiredPhases = CompilationPhases.UptoGenerate,
				ModuleName = moduleName
			}, new[] { cu });

			// Fill out the reference
			sasmcode = string.Concat(results.Gold);

			// Return it
			return results;
		}

		/// <summary>
		/// Convenience API to state default module name and default compilation unit name
		/// </summary>
		/// <param name="stcode">The Structured Text source for the compilation unit</param>
		/// <param name="sasmcode">Contains the generated sasm code.</param>
		/// <param name="searchtables">Contains the symbol tables needed to search for ST identifiers to resolve addresses.</param>
		/// <returns>The CompilationResults, can be saved in the workspace.</returns>
		public static CompilationResults Compile(string stcode, out string sasmcode, params SymbolTable[] searchtables)
		{
			// "default" and "memory_file.st" are the module and unit names used whenever the
			// caller supplies only source text. The same unit name appears in the TextReader
			// overload.
			return Compile("default", "memory_file.st", stcode, out sasmcode, searchtables);
		}

		/// <summary>
		/// Convenience API to have input and output as textreaders/writers.
		/// </summary>
		/// <param name="stinput">Structured Text source input.</param>
		/// <param name="stout">Stream writer to hold generated sasm code.</param>
		/// <param name="searchtables">Contains the symbol tables needed to search for ST identifiers to resolve addresses.</param>
		/// <returns>The CompilationResults, can be saved in the workspace.</returns>
		public static CompilationResults Compile(TextReader stinput, TextWriter stout, params SymbolTable[] searchtables)
		{
			// Fill out the reference
			CompilationResults results = Compile(stinput.ReadToEnd(), out string sasmcode, searchtables);

			// Only the generated sasm text is written to the writer; messages stay in the returned
			// results. When errors stop generation, Gold is expected to be empty and an empty
			// string is written.
			stout.Write(sasmcode);

			// Return it
			return results;
		}

		/// <summary>
		/// Compiles a textual structured text module and returns sasm code, using default module name and compilation unit name.
		/// </summary>
		/// <param name="stinput">Structured Text source input.</param>
		/// <param name="searchtables">Contains the symbol tables needed to search for ST identifiers to resolve addresses.</param>
		/// <returns>The CompilationResults, can be saved in the workspace, including intermediate generation results.</returns>
		public static CompilationResults Compile(TextReader stinput, params SymbolTable[] searchtables)
		{
			// Setup the pieces
			CompilationUnit cu = new CompilationUnit("memory_file.st", stinput.ReadToEnd());

			// Compile it
			CompilationResults results = Compile(new CompilationParameters
			{
				SearchTables = searchtables,
				DesiredPhases = CompilationPhases.UptoGenerate,
				ModuleName = "default"
			}, new[] { cu });

			// Return it
			return results;
		}

		/// <summary>
		/// Compiles the contents of a module composit of textual structured text files.
		/// </summary>
		/// <param name="moduleName">Overall name of the module.</param>
		/// <param name="files">Structured Text source input.</param>
		/// <param name="searchtables">Contains the symbol tables needed to search for ST identifiers to resolve addresses.</param>
		/// <returns>The CompilationResults, can be saved in the workspace, including intermediate generation results.</returns>
		public static CompilationResults Compile(string moduleName, FileInfo[] files, params SymbolTable[] searchtables)
		{
			// Each file becomes its own compilation unit, so messages and reuse data are kept per
			// file.
			return Compile(new CompilationParameters
			{
				SearchTables = searchtables,
				DesiredPhases = CompilationPhases.UptoGenerate,
				ModuleName = moduleName
			}, files.Select(x => new CompilationUnit(x)).ToArray());
		}

		/// <summary>
		/// Compiles an array of CompilationUnits into a set of compilation results.<br/>
		/// Callers are free to use this API to drive compilations that tolerate noops for intermediate results.
		/// </summary>
		/// <param name="moduleName">Overall name of the module.</param>
		/// <param name="cunit">Array of compilation units.</param>
		/// <param name="searchtables">Contains the symbol tables needed to search for ST identifiers to resolve addresses.</param>
		/// <returns>The CompilationResults, can be saved in the workspace, including intermediate generation results if made.</returns>
		public static CompilationResults Compile(string moduleName, CompilationUnit[] cunit, params SymbolTable[] searchtables)
		{
			// The default phase set runs all the way through sasm generation.
			return Compile(new CompilationParameters
			{
				SearchTables = searchtables,
				DesiredPhases = CompilationPhases.UptoGenerate,
				ModuleName = moduleName
			}, cunit);
		}

		/// <summary>
		/// Compiles an array of CompilationUnits into a set of compilation results<br/>
		/// Uses the compilation parameters passed used to control what passes to run and what not to run.
		/// </summary>
		/// <param name="pars"></param>
		/// <param name="cunit"></param>
		/// <returns></returns>
		public static CompilationResults Compile(CompilationParameters pars, params CompilationUnit[] cunit)
		{
			// Create results holder
			CompilationResults results = new CompilationResults(pars.ModuleName, pars.SearchTables);

			// Add the compilation unit
			foreach (CompilationUnit unit in cunit)
			{
				// A unit passed in may still hold a table and library from an earlier compile.
				// These are cleared so that a fresh compile never reuses stale declaration data.
				unit.Table = null;
				unit.Library = null;
				results.AddCompilationUnit(unit);
			}

			// Generate
			Generate(results, pars, null);

			// done
			return results;
		}

		/// <summary>
		/// This function does the Lexing and Parsing phases.<br/>
		/// It fills out the Cunit with temp data (tokens+AST), and accumulates AST errors in the results.
		/// </summary>
		/// <param name="results"></param>
		/// <param name="cunit"></param>
		private static void Parse(CompilationResults results, CompilationUnit cunit)
		{
			// The lexer and parser are local to this call. Only their char stream and token stream
			// are kept on the unit.
			STgrammarParser astparser;
			STgrammarLexer astlexer;

			// make parser from compilation unit
			MakeParserFrom(results, cunit, cunit.Code, cunit.Name, out astparser, out astlexer);

			// Parse and get our AST - and store it in compilation unit
			cunit.AstRoot = (CompilationUnitNode)astparser.compilationUnit().Tree;

			// store metadata
			cunit.AstRoot.SetMetadata(results);
			// Results are set first and then the unit, because later phases reach both through the
			// AST root rather than through parameters.
			cunit.AstRoot.SetMetadata(cunit);

			// keep input and token stream for later reuse
			cunit.Input = astlexer.CharStream;
			// The token stream kept here is what a later recompile of the same unit aligns against
			// in MakeParserFrom to reuse tokens.
			cunit.Parser = astparser.TokenStream;

			// we need to erase cross references between cunits and compilations results here.
			astparser.CompilationResults = null;
			// The parser and lexer must not keep the results alive. The unit keeps their streams,
			// and the results are often pooled or long-lived.
			astlexer.CompilationResults = null;
		}

		/// <summary>
		/// The semantic analysis and code generation stages.<br/>
		/// This is a synchonized operation on the related compilation results.
		/// </summary>
		/// <param name="results"></param>
		/// <param name="parameters"></param>
		/// <param name="sasmCodeBuffer"></param>
		private static void Generate(CompilationResults results, CompilationParameters parameters, StringBuilder sasmCodeBuffer)
		{
			// This is the only entry to the phase pipeline. Every phase mutates shared state in
			// results, so two concurrent Generate calls on the same results must not interleave.
			lock (results.CompilationResultsLock)
			{
				// Callers must already hold CompilationResultsLock or come through Generate.
				Generate_NeedsLock(results, parameters, sasmCodeBuffer);
			}
		}

		/// <summary>
		/// The semantic analysis and code generation stages,<br/>
		/// requires locking on CompilationResultLocks.
		/// </summary>
		/// <param name="results"></param>
		/// <param name="parameters"></param>
		/// <param name="sasmCodeBuffer"></param>
		private static void Generate_NeedsLock(CompilationResults results, CompilationParameters parameters, StringBuilder sasmCodeBuffer)
		{
			// alias all compilation units
			IEnumerable<CompilationUnit> allunits = results.GetCompilationUnits();

			// alias a copy as enumerable to pass to backend with
			IEnumerable<CompilationUnit> actualunits = allunits;
			// From this point "allunits" means the units to process. "actualunits" stays the full
			// set, because table reset below must cover every unit even when only dirty ones are
			// reprocessed.
			if (parameters.Flags.HasFlag(CompilationFlags.ProcessOnlyChanged))
			{
				// Use only the modified ones
				allunits = results.GetDirtyCompilationUnits();
			}

			// if parser checking is to be performed
			if ( parameters.PerformReuseCheck)
			{
				// Store errors from before..
				foreach (CompilationUnit cunit in allunits)
				{
					// This operation requires:
					//	- CompilationUnit.AstRoot

					ReuseCheck.StoreErrors(results, cunit);
				}
			}

			// Make sure we have a clean state before running analysis for real
			foreach (CompilationUnit cunit in actualunits)
			{
				// Tables are reset on all units, not just dirty ones, because the frontend
				// rebuilds declaration tables across the whole module.
				cunit.Table = null;
			}

			// Phase 1 - If we need to parse, do parsing now
			if (parameters.PerformParsing)
			{
				// A unit that still has an AST from a previous compile is not reparsed. Only its
				// metadata is rebound to the current results.
				foreach (var cunit in allunits)
				{
					// Check if we require an import or not...
					if (cunit.AstRoot == null)
					{
						// Lexer and parser messages are cleared only for units that are reparsed.
						// Units that keep their AST keep their old syntax messages.
						results.CleanMessages<LexerError>(cunit);
						results.CleanMessages<ParserError>(cunit);

						// Do the parsing
						Parse(results, cunit); // let this exception go up as it is considered a bug...

						// AST check
						AstStreamMapCheck.Check(results, cunit.AstRoot);
					}
					else
					{
						// Parser state may be wrong from last compile - give it the results
						cunit.AstRoot.SetMetadata(results);
						// Rebinding is needed because a reused AST may still point at the results
						// of an earlier compile.
						cunit.AstRoot.SetMetadata(cunit);
					}

					// Clear semantic errors from before
					results.CleanMessages<SemanticMessage>(cunit);
				}
			}

			// Phase 2 - Reuse processing
			if (parameters.PerformReuseCheck)
			{
				// Reset reuse info from anything that existed before
				ReuseCheck.ResetBuffers(results);

				// Re-create reuse association for every unit
				foreach (CompilationUnit cunit in allunits)
				{
					// This operation requires:
					//	- CompilationUnit.AstRoot

					ReuseCheck.Check(results, cunit.AstRoot);
				}

				// Check reuse of dependencies
				foreach (CompilationUnit cunit in allunits)
				{
					// This operation requires:
					//	- CompilationUnit.AstRoot
					//	- CompilationUnit.Parser

					ReuseCheckDependencies.Check(results, cunit.AstRoot);
				}

				// Cross reference dependency information
				ReuseCheckByDeps.Check(results);

				// Final reuse check over all results
				ReuseCheck.Check(results);
			}
			else
			{
				// Mark all units as changed, they were not reusble
				foreach (var cunit in allunits)
				{
					// Without reuse, declaration libraries are dropped only when declarations will
					// be rebuilt. Otherwise a later phase would find no library.
					if (parameters.PerformDeclarations)
					{
						cunit.Library = null;
					}
					// Reuse info is discarded so later phases treat every node as changed.
					ReuseCheck.DiscardReuseInfo(cunit.AstRoot);
				}
			}

			// Init the front end for a fresh start
			results.InitForFrontend();

			// Phase 3 - Declarations processing
			if (parameters.PerformDeclarations)
			{
				// Do first phase of declarations for all compilation units
				foreach (CompilationUnit cunit in allunits)
				{
					// The three declaration phases each run over all units before the next one
					// starts. A unit may refer to types declared in another unit, so everything
					// must be registered before anything is resolved.
					DeclarationsParser.ParseDeclarations_1stPhase(results, cunit.AstRoot);
				}

				// Do second phase of declarations for all compilation units
				foreach (CompilationUnit cunit in allunits)
				{
					// Runs only after every unit has finished phase 1.
					DeclarationsParser.ParseDeclarations_2ndPhase(results, cunit.AstRoot);
				}

				// Do third phase of declarations for all compilation units
				foreach (CompilationUnit cunit in allunits)
				{
					// The check runs unit by unit after phase 3, when all declarations of the
					// module are already resolved.
					DeclarationsParser.ParseDeclarations_3rdPhase(results, cunit.AstRoot);
					DeclarationCheck.Check(results, cunit.AstRoot);
				}
			}

			// Phase 4 - Semantic analysis
			if (parameters.PerformAnalysis)
			{
				// Run analysis on all
				foreach (var cunit in allunits)
				{
					// Analysis needs the declaration tables from phase 3. Skipping declarations
					// while keeping analysis leaves those tables as reset above.
					SemanticAnalysis.Analyze(results, cunit.AstRoot);
				}
			}

			// Phase 5 - dependency analysis
			if (parameters.PerformDependencyAnalysis)
			{
				// Run it on all!
				foreach (var cunit in allunits)
				{
					// Dependency analysis reads the results of semantic analysis, so the phase
					// order must stay as it is.
					DependencyAnalysis.Analyze(results, cunit.AstRoot);
				}
			}

			// Phase 6 - intermediate code generation
			if (parameters.PerformIF)
			{
				// don't generate any code if we already have errors in the compilation results.
				if (results.ErrorCount == 0)
				{
					// Run it on all!
					foreach (var cunit in allunits)
					{
						// IF generation is skipped completely if any earlier phase reported an
						// error, including errors kept from units that were not reparsed.
						IFGenerator.GenerateIF(results, cunit.AstRoot);
					}
				}
			}

			// Phase 7 - code generation
			if (parameters.PerformSasmGeneration)
			{
				// don't generate any code if we already have errors in the compilation results.
				if (results.ErrorCount == 0)
				{
					// setup internal fields for this unit
					SasmCodeGeneratorV2.SetInternals(results);

					// Generate code for every compilation unit
					foreach (var cunit in allunits)
					{
						// SetInternals must run before any unit is generated, and
						// GenerateInternals after all of them, so module-wide internal code is
						// emitted once.
						SasmCodeGeneratorV2.GenerateCodeFrom(results, cunit.AstRoot);
					}
					SasmCodeGeneratorV2.GenerateInternals(results);

					// write code into buffer
					if(sasmCodeBuffer != null)
					{
						// Gold holds the generated lines in order. The buffer is only filled when
						// a caller passes one; every public entry passes null and reads Gold
						// directly.
						foreach (object line in results.Gold)
						{
							sasmCodeBuffer.Append(line.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates a parser for the contents of the compilation unit.<br/>
		/// This parser will return a valid and usable token stream.
		/// </summary>
		/// <remarks>
		/// Requires a compilation unit to do reuse processing.<br/>
		/// If null is passed for unit, reuse is disabled and full compilation from beginning will result.
		/// </remarks>
		/// <param name="results"></param>
		/// <param name="unit"></param>
		/// <param name="input"></param>
		/// <param name="sourceName"></param>
		/// <param name="parser"></param>
		/// <param name="lexer"></param>
		/// <returns></returns>
		private static STgrammarParser MakeParserFrom(CompilationResults results, CompilationUnit unit, string input, string sourceName, out STgrammarParser parser, out STgrammarLexer lexer)
		{
			// if a unit is given, try to do reuse processing
			var oldunit = unit != null ? results.GetOldCompilationUnit(unit) : null;

			// if we have the parser from the last compilation
			if (oldunit != null && oldunit.Parser != null)
			{
				// alias last token source
				ITokenStream oldts = oldunit.Parser;

				// compute code change
				CodeChange change = RALROVO.SharkPLC.Compiler.Frontend.CodeChange.Compute(results, unit);

				// Apply to last token source to align once more - though this is used specially, it will define the very IToken objects for the new input
				CodeChange change2 = CodeChange.ComputeAligned(oldts, change);

				// make case insensitive inputstream
				CaseInsensitiveStringStream cistream = new CaseInsensitiveStringStream(input, sourceName, change2.Start);

				// Setup the lexer on the input we got
				lexer = new STgrammarLexer(cistream);
				// Plumb it with metadata
				lexer.CompilationResults = results;
				// Lexer errors are recorded against this unit and reported through these results.
				lexer.CompilationUnit = unit;

				// Setup token stream on a reusing token source
				CommonTokenStream tokstream = new CommonTokenStream(new ReusingTokenSource(oldts, lexer, cistream, change2));

				// We do the parsing with an ASTParser
				parser = new STgrammarParser(tokstream)
				{
					TreeAdaptor = new TreeAdaptor()
				};

				// Plumb it with some metadata
				parser.CompilationResults = results;
				parser.CompilationUnit = unit;

				// Reuse path: the new token source takes unchanged tokens from the old stream and
				// lexes only the changed region, starting at change2.Start.
				return parser;
			}

			// no prior change - just outside compile call invoking this function
			CaseInsensitiveStringStream strstream = new CaseInsensitiveStringStream(input, sourceName, 0);

			// Setup the lexer on the input we got
			lexer = new STgrammarLexer(strstream);
			// Plumb it with metadata
			lexer.CompilationResults = results;
			// With a null unit, lexer messages have no unit. The literal and identifier checkers
			// depend on this path because they pass null or a unit that has no predecessor.
			lexer.CompilationUnit = unit;

			// Setup the token stream
			CommonTokenStream tstream = new CommonTokenStream(lexer);

			// We do the parsing with an ASTParser
			parser = new STgrammarParser(tstream)
			{
				TreeAdaptor = new TreeAdaptor()
			};

			// Plumb it with some metadata
			parser.CompilationResults = results;
			parser.CompilationUnit = unit;

			// The parser is returned and also given through the out parameter. Callers here use
			// only the out values.
			return parser;
		}
		#endregion

		#region AST parsers for indentifiers and literals

		#region identifier parser
		/// <summary>
		/// Parses a pseudo-identifier, checks its formation against the generated AST identifier sub-parser
		/// and then validates the identifier, with all compound identifier parts as defined in the grammar
		/// to be stored in a string[].
		/// </summary>
		/// <remarks>
		/// Other identifier parser functions of this class all return array of compound identifier parts, requiring
		/// to "<see cref="CanonizeName(string[])"/>()" those parts for the actual vast majority of uses.
		/// This function fullfills the somewhat inverted purpose to split a total canonical name into it's compound parts.
		/// </remarks>
		/// <param name="stidentifier"></param>
		/// <returns></returns>
		public static (string message, string[] name) ParseNameChecked(string stidentifier)
		{
			// Get a localized cached compilation results object
			CompilationResults results = GetLocalResults();

			// A NullReferenceException thrown while parsing malformed input is reported as "not an
			// identifier" instead of being raised. The finally block returns the pooled results on
			// every path.
			try
			{
				// Feed to parser - make parser with part-less unit for valid results traversal
				MakeParserFrom(results, null, stidentifier, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);

				// Only the qualifiedIdentifier rule is run. Text after it is not consumed by the
				// parser and is checked below.
				STgrammarParser.qualifiedIdentifier_return astret = astparser.qualifiedIdentifier();

				// Pulling one more token makes the lexer report an error for trailing characters
				// it cannot lex, so that error shows up in Messages.
				astlexer.NextToken();
				var msg = results.Messages.FirstOrDefault();
				string messagetext = msg != null ? results.GetMessageBody(msg) : null;

				// If there is a problem with said first message ..
				if (messagetext != null)
				{
					// Only the first message is reported. The parts parsed so far are still
					// returned with it.
					return (messagetext, astret.fullname);
				}

				// the identifier covers the whole input
				if (stidentifier[stidentifier.Length - 1] != '.' && astret.Stop?.StopIndex + 1 == stidentifier.Length)
				{
					// The parse is accepted only when the last token ends exactly at the end of
					// the input and the input does not end in a dot. For example, "a.b" (length 3)
					// needs StopIndex 2, and "a.b." is rejected. On success the message is null.
					return (messagetext, astret.fullname);
				}

				// if we do not have a valid tree, a valid indentifier prefix is not a valid indentifier
				// it needs to be a prefix of a valid identifier not contradicting grammar rules
				return (GT._("Value is not an identifier"), astret.fullname);
			}
			catch (NullReferenceException)
			{
				// An empty array is returned, never null, so callers can use the name parts
				// without a null check.
				return (GT._("Value is Not an identifier"), Array.Empty<string>());
			}
			finally
			{
				// Recycle localized cached compilation results object
				RecycleResults(results);
			}
		}

		/// <summary>
		/// This function should be avoided<br/>
		/// It uses slow cached parser contents and does not give any good diagnostic about error reasons<br/>
		/// Please use the improved version from <see cref="RALROVO.SharkPLC.Compiler.Compiler.ParseNameChecked"/>
		/// </summary>
		/// <param name="stidentifier"></param>
		/// <returns></returns>
		public static string[] ParseName(string stidentifier)
		{
			// Get a localized cached compilation results object
			CompilationResults results = GetLocalResults();

			// Parse and get back results
			MakeParserFrom(results, null, stidentifier, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);

			// No error checking happens here: lexer and parser messages are dropped when the
			// results go back to the pool. Invalid input can return partial or null parts.
			STgrammarParser.qualifiedIdentifier_return array = astparser.qualifiedIdentifier();

			// recycle results wrap
			RecycleResults(results);
			// The results are recycled before the parts are returned. This works because fullname
			// does not depend on the pooled results.
			return array.fullname;
		}
		#endregion

		#region indentifier simplifiers

		/// <summary>
		/// Expects an already parsed identifier part as source to reduce to valid identifier part
		/// </summary>
		/// <param name="canonizedItem"></param>
		/// <returns></returns>
		public static string SimplifyNamePart(string canonizedItem)
		{
			// The result is the case-preserving form, escaped only where the part needs it.
			return CasePreservingIdentifier.Create(canonizedItem).OptEscapedValue;
		}

		public static string SimplifyName(string stidentifier)
		{
			// This goes through ParseName, so invalid input is not reported here.
			return CasePreservingCompoundIdentifier.Create(ParseName(stidentifier), false).OptEscapedValue;
		}

		public static string[] SimplifyNameParts(string[] canonizedArray)
		{
			// The parts are used as given. No parsing happens, so each part must already be a
			// valid identifier part.
			return CasePreservingCompoundIdentifier.Create(canonizedArray, false).Select(x => x.OptEscapedValue).ToArray();
		}

		#endregion

		#region indentifier canonizers
		/// <summary>
		/// This is the wrapper version of the function overload below that hooks parsing and int directly to the canonization.<br/>
		/// It therefor allows client-side callers only interested in the canonical name to use it directly from the source.
		/// </summary>
		/// <param name="stidentifier"></param>
		/// <returns></returns>
		public static string CanonizeName(string stidentifier)
		{
			// This shares ParseName's behaviour on invalid input: no message, just whatever parts
			// were parsed.
			return CanonizeName(ParseName(stidentifier));
		}

		/// <summary>
		/// This function takes the output from the identifier parser function "<see cref="ParseName"/>"
		/// overload to canonize the splitted-up compound identifier into a single string value to return.
		/// </summary>
		/// <param name="canonizedArray"></param>
		/// <returns></returns>
		public static string CanonizeName(string[] canonizedArray)
		{
			// Unlike the simplifiers, this returns the canonical, always escaped form, so it can
			// be used as a lookup key.
			return CanonicalCompoundIdentifier.Create(canonizedArray, false).EscapedValue;
		}
		#endregion
		#endregion

		#region dedicated AST parsers for literals
		/// <summary>
		/// Parses a TIME value (a ST duration literal) and interprets its contents<br/>
		/// into a message and the contained time value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="longFormat"></param>
		/// <returns></returns>
		public static Tuple<string, long?> ParseTimeValue(string value, bool longFormat = false)
		{
			// A unit is added so that lexer messages are attached to the results. The unit is
			// passed to MakeParserFrom but has no earlier version there, so the plain lexer path
			// is taken.
			CompilationResults results = GetLocalResults();
			CompilationUnit unit = new CompilationUnit("dummy", value);
			results.AddCompilationUnit(unit);
			MakeParserFrom(results, unit, value, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);
			// Only one token is lexed. The value counts as valid only if that single token spans
			// the whole input, which is checked against CharIndex below.
			var tok = astlexer.NextToken();
			var msg = results.Messages.FirstOrDefault();
			string messagetext = msg != null ? results.GetMessageBody(msg) : null;
			// The results go back to the pool as soon as the message text is read. Nothing after
			// this point uses them.
			RecycleResults(results);

			// If there is a problem with said first message ..
			if (messagetext != null)
			{
				return new Tuple<string, long?>(messagetext, null);
			}

			// All these should return no message, and the value
			if (tok.Type == STgrammarLexer.Literal_LDURATION && astlexer.CharIndex == value.Length)
			{
				// longFormat selects which token kind is accepted. INT_TIME is valid only in long
				// format and TIME only in short format; the other kind gives "Invalid value".
				if (longFormat)
				{
					// The token text is parsed as a 64-bit integer, so the lexer is expected to
					// produce digits only for these token types. Text that Int64.Parse does not
					// accept would throw here, since this method has no catch.
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
				else
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
			}
			if (tok.Type == STgrammarLexer.Literal_DURATION && astlexer.CharIndex == value.Length)
			{
				if (longFormat)
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
				else
				{
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
			}

			// This covers a wrong token type and a token followed by more input.
			return new Tuple<string, long?>(GT._("Value is not a DURATION"), null);
		}

		/// <summary>
		/// Parses a TOD value (a ST time-of-day literal) and interprets its contents<br/>
		/// into a message and the contained time value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="longFormat"></param>
		/// <returns></returns>
		public static Tuple<string, long?> ParseTimeOfDayValue(string value, bool longFormat = false)
		{
			// Same structure as ParseTimeValue, with INT_TOD for long format and TIME_OF_DAY for
			// short format.
			CompilationResults results = GetLocalResults();
			var unit = new CompilationUnit("dummy", value);
			results.AddCompilationUnit(unit);
			MakeParserFrom(results, unit, value, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);
			var tok = astlexer.NextToken();
			var msg = results.Messages.FirstOrDefault();
			string messagetext = msg != null ? results.GetMessageBody(msg) : null;
			RecycleResults(results);

			// If there is a problem with said first message ..
			if (messagetext != null)
			{
				return new Tuple<string, long?>(messagetext, null);
			}

			// All these should return no message, and the value
			if (tok.Type == STgrammarLexer.Literal_LTIME_OF_DAY && astlexer.CharIndex == value.Length)
			{
				if (longFormat)
				{
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
				else
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
			}
			if (tok.Type == STgrammarLexer.Literal_TIME_OF_DAY && astlexer.CharIndex == value.Length)
			{
				if (longFormat)
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
				else
				{
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
			}

			return new Tuple<string, long?>(GT._("Value is not a TIME_OF_DAY"), null);
		}

		/// <summary>
		/// Parses a DT value (a ST Date-Time literal) and interprets its contents<br/>
		/// into a message and the contained time value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="longFormat"></param>
		/// <returns></returns>
		public static Tuple<string, long?> ParseDateAndTimeValue(string value, bool longFormat = false)
		{
			// Same structure as ParseTimeValue, with INT_DT for long format and DATE_AND_TIME for
			// short format.
			CompilationResults results = GetLocalResults();
			CompilationUnit unit = new CompilationUnit("dummy", value);
			results.AddCompilationUnit(unit);
			MakeParserFrom(results, unit, value, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);
			var tok = astlexer.NextToken();
			var msg = results.Messages.FirstOrDefault();
			string messagetext = msg != null ? results.GetMessageBody(msg) : null;
			RecycleResults(results);

			// If there is a problem with said first message ..
			if (messagetext != null)
			{
				return new Tuple<string, long?>(messagetext, null);
			}

			// All these should return no message, and the value
			if (tok.Type == STgrammarLexer.Literal_LDATE_AND_TIME && astlexer.CharIndex == value.Length)
			{
				if (longFormat)
				{
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
				else
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
			}
			if (tok.Type == STgrammarLexer.Literal_DATE_AND_TIME && astlexer.CharIndex == value.Length)
			{
				if (longFormat)
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
				else
				{
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
			}

			return new Tuple<string, long?>(GT._("Value is not a DATE_AND_TIME"), null);
		}

		/// <summary>
		/// Parses a D value (a ST Date literal) and interprets its contents<br/>
		/// into a message and the contained time value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="longFormat"></param>
		/// <returns></returns>
		public static Tuple<string, long?> ParseDateValue(string value, bool longFormat = false)
		{
			// Same structure as ParseTimeValue, with INT_DATE for long format and SHORT_DATE for
			// short format.
			CompilationResults results = GetLocalResults();
			var unit = new CompilationUnit("dummy", value);
			results.AddCompilationUnit(unit);
			MakeParserFrom(results, unit, value, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);
			var tok = astlexer.NextToken();
			var msg = results.Messages.FirstOrDefault();
			string messagetext = msg != null ? results.GetMessageBody(msg) : null;
			RecycleResults(results);

			// If there is a problem with said first message ..
			if (messagetext != null)
			{
				return new Tuple<string, long?>(messagetext, null);
			}

			// All these should return no message, and the value
			if (tok.Type == STgrammarLexer.Literal_LDATE && astlexer.CharIndex == value.Length)
			{
				if (longFormat)
				{
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
				else
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
			}
			if (tok.Type == STgrammarLexer.Literal_DATE && astlexer.CharIndex == value.Length)
			{
				if (longFormat)
				{
					return new Tuple<string, long?>(GT._("Invalid value"), null);
				}
				else
				{
					return new Tuple<string, long?>(messagetext, Int64.Parse(tok.Text));
				}
			}

			return new Tuple<string, long?>(GT._("Value is not a DATE"), null);
		}

		#endregion

		#region dedicated ast parser for initial values & constants
		/// <summary>
		/// Checks a value using the ST literal parser<br/>
		/// </summary>
		/// <remarks>
		/// Where no error value was returned, the value is valid and can be used to aim into symbols other than the Assignment built-in.
		/// </remarks>
		/// <param name="value"></param>
		public static bool IsLiteral(string value)
		{
			// Only the absence of messages is checked. Trailing input after the constant is not
			// detected unless it causes a message, and no parse exception is caught.
			CompilationResults results = GetLocalResults();
			CompilationUnit unit = new CompilationUnit("dummy", value);
			results.AddCompilationUnit(unit);
			MakeParserFrom(results, unit, value, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);
			astparser.constant();
			var msg = results.Messages.FirstOrDefault();
			RecycleResults(results);
			return msg == null;
		}

		// Sets the metadata recursively on all child nodes
		private static void SetMetadataOnChildren(IEnumerable<STNode> nodes, CompilationResults res, CompilationUnit cu)
		{
			// A leaf node may have null Children, which ends the recursion.
			if (nodes == null)
			{
				return;
			}

			foreach (STNode node in nodes)
			{
				if (res != null)
				{
					node.SetMetadata(res);
				}
				if (cu != null)
				{
					node.SetMetadata(cu);
				}
				SetMetadataOnChildren(node.Children, res, cu);
			}
		}

		/// <summary>
		/// Parses a structured text initial value literal construct,<br/>
		/// (copulative literals are constructed by attaching an additional literal to another one with a comma.)<br/>
		/// (literals being constant expressions with optional with one ore more values prepended.)<br/>
		/// and interprets its contents into a message and an "InitialValueNode" with the literal contents as value.
		/// </summary>
		/// <remarks>
		/// If the setMetaDataOnChildren flag is set, the metadata is also set on all child nodes of the result.
		/// </remarks>
		/// <param name="value"></param>
		/// <param name="setMetadataOnChildren"></param>
		/// <returns></returns>
		public static Tuple<string, InitialValueNode> ParseInitVal(string value, bool setMetadataOnChildren)
		{
			CompilationResults results = GetLocalResults();

			try
			{
				// A null unit is passed, so the result never aims at reuse. A unit is only built
				// after the parse succeeds.
				MakeParserFrom(results, null, value, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);
				AstParserRuleReturnScope<object, IToken> act = astparser.initialValue();
				astlexer.NextToken();

				var msg = results.Messages.FirstOrDefault();
				string messagetext = msg != null ? results.GetMessageBody(msg) : null;

				if (messagetext != null)
				{
					return new Tuple<string, InitialValueNode>(messagetext, null);
				}

				// A tree is returned only when it is an STNode and the parse consumed the whole
				// input. The cast that follows assumes the initialValue rule yields an
				// InitialValueNode.
				if (act.Tree is STNode && act.Stop.StopIndex + 1 == value.Length)
				{
					var unit = new CompilationUnit("dummy", value);
					InitialValueNode node = (InitialValueNode)act.Tree;
					node.SetMetadata(results);
					node.SetMetadata(unit);
					// The returned node keeps this char stream and token stream through its dummy
					// unit, so its tokens stay readable after the pooled results are recycled.
					unit.Input = astlexer.CharStream;
					unit.Parser = astparser.TokenStream;
					if (setMetadataOnChildren)
					{
						SetMetadataOnChildren(node.Children, results, unit);
					}

					return new Tuple<string, InitialValueNode>(messagetext, node);
				}

				return new Tuple<string, InitialValueNode>(GT._("Invalid value"), null);
			}
			catch (NullReferenceException)
			{
				return new Tuple<string, InitialValueNode>(GT._("Invalid value"), null);
			}
			finally
			{
				RecycleResults(results);
			}

		}

		/// <summary>
		/// Parses a structured text constant literal construct,<br/>
		/// (copulative literals are constructed by attaching an additional literal to another one with a comma.)<br/>
		/// (literals being constant expressions with optional with one ore more values prepended.)<br/>
		/// (constant expressions being expression with the flag/modifier "CONSTANT" prepended.)<br/>
		/// interprets its contents into a message and an "ConstantNode" with the literal contents as value.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static Tuple<string, ConstantNode> ParseConstant(string value)
		{
			CompilationResults results = GetLocalResults();

			try
			{
				MakeParserFrom(results, null, value, string.Empty, out STgrammarParser astparser, out STgrammarLexer astlexer);

				AstParserRuleReturnScope<object, IToken> act = astparser.constant();
				ConstantNode node = act.Tree as ConstantNode;
				if (node == null)
				{
					// If the text is not a constant, the lexer is reset and the same input is
					// parsed again as an enumerated value.
					astlexer.Reset();
					act = astparser.enumeratedValue();
					node = act.Tree as ConstantNode;
				}
				astlexer.NextToken();

				var msg = results.Messages.FirstOrDefault();
				string messagetext = msg != null ? results.GetMessageBody(msg) : null;
				if (messagetext != null)
				{
					return new Tuple<string, ConstantNode>(messagetext, null);
				}

				// If neither rule produced a ConstantNode but the stop index still matches, the
				// call on node throws. The catch turns that into "Invalid value".
				if (act?.Stop != null && act.Stop.StopIndex + 1 == value.Length)
				{
					var unit = new CompilationUnit("dummy", value);
					node.SetMetadata(results);
					node.SetMetadata(unit);
					unit.Input = astlexer.CharStream;
					unit.Parser = astparser.TokenStream;
					return new Tuple<string, ConstantNode>(messagetext, node);
				}
				return new Tuple<string, ConstantNode>(GT._("Invalid value"), null);
			}
			catch (NullReferenceException)
			{
				return new Tuple<string, ConstantNode>(GT._("Invalid value"), null);
			}
			finally
			{
				RecycleResults(results);
			}
		}
		#endregion

		#region result pool wrap functions

		/// <summary>
		/// Wrap for "Clean CompilationResults" cache getter
		/// Allows to simplify changing the getter
		/// </summary>
		/// <returns></returns>
		private static CompilationResults GetLocalResults()
		{
			return m_CachedResultsPool.Get();
		}

		/// <summary>
		/// Wrap for "Clean CompilationResults" return
		/// Allows to simplify changing the getter
		/// </summary>
		/// <param name="results"></param>
		private static void RecycleResults(CompilationResults results)
		{
			m_CachedResultsPool.Return(results);
		}
		#endregion
	}
}
