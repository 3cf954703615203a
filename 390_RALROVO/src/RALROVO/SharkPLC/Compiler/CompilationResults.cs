using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Ast;

using Antlr.Runtime;

namespace RALROVO.SharkPLC.Compiler
{
    /// <summary>
    ///  Container class for intermediate, informational and final results from the compiler passes.
    /// </summary>
    /// <remarks>
    ///  The purpose of this class is to wrap all of the intermediate results, informational messages and
    ///  final results into one object to reduce the amount of arguments in the pass' method signature
    ///  and to allow one pass to be encapsulated by the other without much headaches.  This will also
    ///  make the implementation easier to change without affecting the overall structure. It is not
    ///  intended to be used for multi-threaded access by the compiler passes themselves, since they
    ///  will always be executed in order one-by-one, but it can be used by the program consuming
    ///  the compiler to analyse the inputs, outputs and intermediate results.
    ///
    /// </remarks>
    public sealed class CompilationResults
    {
        private readonly object m_CompilationResultsLock = new object();
        private System.Collections.Generic.List<CompilationUnit> m_OldCunits = new System.Collections.Generic.List<CompilationUnit>();

        public object CompilationResultsLock { get { return m_CompilationResultsLock; } }


        private List<CompilationUnit> m_Cunits = new List<CompilationUnit>();
        /// <summary>
        /// Gets the total error count from the all the compilation units.
        /// </summary>
        /// <value>
        /// The error count.
        /// </value>
        public int ErrorCount
        {
            get
            {
                // This is recomputed over every unit on each call. Nothing is cached.
                return Messages.Where(e => e.Importance == CompilerMessageImportance.Error).Count();
            }
        }

        /// <summary>
        /// Gets the list of errors.
        /// </summary>
        /// <value>
        /// The messages.
        /// </value>
        public IEnumerable<CompilerMessageBase> Messages
        {
            // The messages are enumerated lazily over the live lists. Adding or removing messages
            // while this is being enumerated makes the list enumerator throw.
            get
            {
                foreach(CompilationUnit cu in m_Cunits)
                {
                    foreach(CompilerMessageBase m in cu.InternalMessages)
                        yield return m;
                }
            }
        }
        public string ModuleName { get; private set; }

        /// <summary>
        /// Gets the internals local library.
        /// </summary>
        /// <value>
        /// The internals.
        /// </value>
        public Library Internals
        {
            get { return m_Internals; }
        }

        /// <summary>
        ///  Gets the symbol table with all internal symbol classes.
        /// </summary>
        public CompoundTable SearchTable
        {
            get { return m_SearchTable; }
        }

        /// <summary>
        /// Gets the symbol table with the defined symbols.
        /// </summary>
        public CompoundTable LocalTable
        {
            get { return m_LocalTable; }
        }

        private Object m_MetadataLock = new Object();
        private Object m_DefaultMetakey = new Object();

        /// <summary>
        /// Gets the target gold.
        /// </summary>
        /// <value>
        /// The gold.
        /// </value>
        public List<Object> Gold
        {
            get { return m_Gold; }
        }

        /// <summary>
        /// Emits the message.
        /// </summary>
        /// <param name="message">The message.</param>
        internal void EmitMessage(CompilerMessageBase message)
        {
            // The message is stored on the unit it names, so a message with a null CompilationUnit
            // throws here.
            message.CompilationUnit.InternalMessages.Add(message);
        }

        public CompilationResults(String moduleName, params SymbolTable[] searchTable)
        {
            Init(moduleName, searchTable);
        }


        /// <summary>
        /// This rebuilds the symbol tables and pass metadata and clears the gold and old-unit
        /// lists. It is called both from the constructor and before every recompile.
        /// </summary>
        private void Init(String moduleName, IEnumerable<SymbolTable> providedTable = null)
        {
            // The module name is also used as the name of every unit library, so it has to be set.
            if (string.IsNullOrEmpty(moduleName))
                throw new ArgumentException("argument value for moduleName must be neither null nor empty");
            
            ModuleName = moduleName;

            m_PassMetadata = new Dictionary<string, Dictionary<object, object>>();

            m_SearchTable = new CompoundTable();
            m_LocalTable = new CompoundTable();
            m_Internals = new Library("internals");
            if (providedTable != null)
                m_ProvidedTable = providedTable;
            // The order of the search table is fixed here: base library first, then internals,
            // then the provided tables. Unit tables are appended later by GetTableFor, so they are
            // searched last.
            m_SearchTable.Children.Add(SymbolTable.BaseLibrary);
            m_SearchTable.Children.Add(new SymbolTable(Internals));
            m_SearchTable.Children.AddRange(m_ProvidedTable);
            // Gold is cleared in place, so the list instance returned by the Gold property stays
            // the same across recompiles.
            m_Gold.Clear();
            m_OldCunits.Clear();
        }

        private IEnumerable<SymbolTable> m_ProvidedTable = new SymbolTable[0];

        private CompoundTable m_SearchTable;
        private CompoundTable m_LocalTable;
        private Library m_Internals;

        /// <summary>
        /// Nodes are mapped to their units through node metadata. A node without that metadata is
        /// rejected with ArgumentException.
        /// </summary>
        private CompilationUnit GetCuFor(CompilationUnitNode node)
        {
            var res = node.TryGetMetadata<CompilationUnit>();

            if (res == null)
                throw new ArgumentException();

            return res;
        }

        /// <summary>
        /// Initiate all CUnit Libraries and symbol tables.
        /// </summary>
        public void InitForFrontend()
        {
            // The library must exist before the table, because GetTableFor wraps the unit library
            // only if one is already set.
            foreach (var node in GetCompilationUnitNodes())
            {
                GetLibraryFor(node);
                GetTableFor(node);
            }
        }

        /// <summary>
        /// Gets the library for a specific compilation unit.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException"></exception>
        public Library GetLibraryFor(CompilationUnitNode node)
        {
            var unit = GetCuFor(node);

            if (unit.Library == null)
                unit.Library = new STLib.Library(ModuleName);

            return unit.Library;
        }


        /// <summary>
        /// Gets the symbol table for a specific  compilation unit.
        /// </summary>
        public SymbolTable GetTableFor(CompilationUnitNode  node)
        {
            var unit = GetCuFor(node);

            // A table is created only once per unit and is registered in both the search and the
            // local compound tables. Creating it again would register it twice.
            if (unit.Table == null)
            {
                unit.Table = unit.Library != null ? new SymbolTable(unit.Library) : new SymbolTable();
                m_SearchTable.Children.Add(unit.Table);
                m_LocalTable.Children.Add(unit.Table);
            }

            return unit.Table;
        }

        public ITokenStream GetTokenStreamFor(CompilationUnitNode node)
        {
            return GetCuFor(node).Parser;

        }

        public ICharStream GetInputStreamFor(CompilationUnitNode node)
        {
            return GetCuFor(node).Input;
        }

        public IEnumerable<Library> GetLibraries()
        {
            // This yields one entry per unit. Units whose library has not been created yet give
            // null entries.
            return m_Cunits.Select(cu => cu.Library).ToArray();
        }

        public IEnumerable<CompilationUnitNode> GetCompilationUnitNodes()
        {
            return m_Cunits.Select(cu => cu.AstRoot).ToArray();
        }

        public IEnumerable<CompilationUnit> GetCompilationUnits()
        {
            return m_Cunits.ToArray();
        }

        public void AddCompilationUnit(CompilationUnit unit)
        {
            

            // Matching uses CompilationUnit.Equals, so a unit with the same Id as a stored one is
            // found even when it is a different instance.
            int indexInComm = m_Cunits.FindIndex(x => x.Equals(unit));

            // A different instance with an equal Id replaces the stored unit. The replaced unit is
            // kept in m_OldCunits so the change can be detected. Remove before Add keeps at most
            // one old entry per Id and moves that entry to the end.
            if (indexInComm != -1 && m_Cunits[indexInComm] != unit)
            {
                // Removing first keeps a single entry per Id before the old unit is appended.
                m_OldCunits.Remove(m_Cunits[indexInComm]);
                m_OldCunits.Add(m_Cunits[indexInComm]);
                m_Cunits[indexInComm] = unit;
                return;
            }

            // Adding the very same instance again changes nothing.
            if (indexInComm == -1)
            {
                m_Cunits.Add(unit);

            }
        }

        public void RemoveCompilationUnit(CompilationUnit unit)
        {
            int indexInComm = m_Cunits.FindIndex(x => x.Equals(unit));

            if(indexInComm != -1)
            {
                // The old entry is found by Equals, so the predecessor is dropped together with
                // the unit.
                m_OldCunits.Remove(m_Cunits[indexInComm]);
                m_Cunits.Remove(m_Cunits[indexInComm]);

            }
            
        }

        public void SetCompilationUnits(IEnumerable<CompilationUnit> units)
        {
            // The leftover units are computed before any adds, against the current list. Units
            // with no equal in the new set are removed afterwards, so replacements are never
            // dropped by mistake.
            var excepts = m_Cunits.Except(units).ToArray();

            foreach (var u in units)
            {
                AddCompilationUnit(u);
            }

            foreach (var u in excepts)
            {
                RemoveCompilationUnit(u);
            }

            
        }

        /// <summary>
        /// A unit is dirty when an earlier unit with an equal Id was replaced by it. The result is
        /// a snapshot array.
        /// </summary>
        public IEnumerable<CompilationUnit>  GetDirtyCompilationUnits()
        {
            return m_Cunits.Where(
                c =>
                {
                    return GetOldCompilationUnit(c) != null;
                }
                ).ToArray();
        }

        /// <summary>
        /// This returns the replaced predecessor of a unit, or null when the unit was never
        /// replaced or Init has since cleared the list.
        /// </summary>
        public CompilationUnit GetOldCompilationUnit(CompilationUnit unit)
        {
            int indexInComm = m_OldCunits.FindIndex(x => x.Equals(unit));
            if (indexInComm != -1)
                return m_OldCunits[indexInComm];

            return null;
        }


        private List<Object> m_Gold = new List<Object>();

        public void CleanupBeforeRecompile(CompilationParameters parameters)
        {
			if (parameters.PerformReuseCheck)
			{

				// Init below replaces the whole pass-metadata dictionary, so the reuse-check
				// entries have to be read out before it runs and stored again afterwards. Without
				// this they would be lost between compilations.
				var deps = GetPassMetadata("reusecheck.dependencies");
				var defmap = GetPassMetadata("reusecheck.defmap");
				var pdeps = GetPassMetadata("reusecheck.pendingdependencies");

				var deps2 = GetPassMetadata("reusecheck.dependencies");

				// Init keeps the current compilation units but clears the old-unit list and
				// rebuilds the search and local tables. Unit libraries and tables stay on the
				// units themselves.
				Init(ModuleName, parameters.SearchTables);

				if (deps2 != null) 
				{
					StorePassMetadata("reusecheck.dependencies", deps2);
				}

				if (deps != null)
				{
					StorePassMetadata("reusecheck.dependencies", deps);
				}

				if (defmap != null)
				{
					StorePassMetadata("reusecheck.defmap", defmap);
				}

				if (pdeps != null)
				{
					StorePassMetadata("reusecheck.pendingdependencies", pdeps);
				}
			}
			else
			{
				Init(ModuleName, parameters.SearchTables);
			}
		}

        public void CleanMessages<T>(CompilationUnit unit) where T : CompilerMessageBase
        {
            // After a removal the next item moves into slot i, so i is stepped back to test that
            // slot again instead of skipping it.
            for (int i = 0; i < unit.InternalMessages.Count; i++)
            {
                if (unit.InternalMessages[i] is T)
                {
                    unit.InternalMessages.RemoveAt(i);
                    --i;
                }
            }
        }

        public void CleanMessages(CompilationUnit unit)
        {
            unit.InternalMessages.Clear();
        }

        public void CleanAllMessages()
        {
            foreach (CompilationUnit cu in m_Cunits)
                CleanMessages(cu);
        }

        private Dictionary<string, Dictionary<object, object>> m_PassMetadata;
        public void StorePassMetadata(string metakey, object key, object meta)
        {
            // Like the lookup, a null key becomes the sentinel, so a null-key store and a null-key
            // get hit the same entry.
            key = key ?? m_DefaultMetakey;
            Dictionary<object, object> data;
            if (!m_PassMetadata.TryGetValue(metakey, out data))
            {
                data = new Dictionary<object, object>();
                m_PassMetadata[metakey] = data;
            }
            m_PassMetadata[metakey][key] = meta;
        }

		public void StorePassMetadata(string metakey, CompilationUnitNode node, object meta)
        {
            StorePassMetadata(metakey, (object)node, meta);
        }

        public void StorePassMetadata(string metakey, CompilationUnit cu, object meta )  
        {
            StorePassMetadata(metakey, (object)cu, meta);
        }
        
        public void StorePassMetadata(string metakey, object meta)
        {
            StorePassMetadata(metakey, (object)null, meta);
        }
        
        public object GetPassMetadata(string metakey, CompilationUnitNode node)
        {
            return GetPassMetadata(metakey, node, null);
        }
        
        public T GetPassMetadata<T>(string metakey, CompilationUnitNode node)
        {
            return (T)GetPassMetadata(metakey, node, null);
        }

        public T GetPassMetadata<T>(string metakey, CompilationUnitNode node, Func<T> objectFactory) where T : class
        {
            return GetPassMetadata<T>(metakey, (object)node, objectFactory);
        }

        public object GetPassMetadata(string metakey, CompilationUnit node)
        {
            return GetPassMetadata(metakey, node, null);
        }

        public T GetPassMetadata<T>(string metakey, CompilationUnit node)
        {
            return (T)GetPassMetadata(metakey, node, null);
        }

        public T GetPassMetadata<T>(string metakey, CompilationUnit node, Func<T> objectFactory) where T : class
        {
            return GetPassMetadata<T>(metakey, (object)node, objectFactory);
        }
        
        public object GetPassMetadata(string metakey)
        {
            return GetPassMetadata(metakey, null, null);
        }

        public T GetPassMetadata<T>(string metakey)
        {
            return (T)GetPassMetadata(metakey, null, null);
        }
        
        public T GetPassMetadata<T>(string metakey, Func<T> objectFactory) where T : class
        {
            return GetPassMetadata<T>(metakey, (object)null, objectFactory);
        }
        
        public object GetPassMetadata(string metakey, object key)
        {
            return GetPassMetadata(metakey, key, null);
        }

        public T GetPassMetadata<T>(string metakey, object key)
        {
            return (T)GetPassMetadata(metakey, key, null);
        }

        public T GetPassMetadata<T>(string metakey, object key, Func<T> objectFactory) where T : class
        {
            // The cast to T is an ordinary cast, so a stored value of another type throws
            // InvalidCastException instead of returning null.
            return (T)GetPassMetadata(metakey, key, (Func<object>)objectFactory);
        }

        private object GetPassMetadata(string metakey, object key, Func<object> objectFactory)
        {
            if (objectFactory == null)
            {
                // A null key is mapped to a private sentinel object, so "per module" data shares
                // the same dictionaries as per-node and per-unit data. A missing metakey or key
                // yields null, not an exception.
                key = key ?? m_DefaultMetakey;
                object data = null;
                Dictionary<object, object> objects;
                if (!m_PassMetadata.TryGetValue(metakey, out objects))
                    return null;
                objects.TryGetValue(key, out data);
                return data;
            }
            
            // This is double-checked creation. The unlocked lookup keeps the common hit cheap, and
            // the lookup under the lock stops two callers from both running the factory. A factory
            // that returns null stores null, so the next call runs the factory again.
            object existing = GetPassMetadata(metakey, key);
            if (existing == null)
            {
                lock (this.m_MetadataLock)
                {
                    existing = GetPassMetadata(metakey, key);
                    if (existing == null)
                    {
                        existing = objectFactory();
                        StorePassMetadata(metakey, key, existing);
                    }
                }
            }

            return existing;
        }

        public string FlushResults()
        {
            StringBuilder result = new StringBuilder();

            // SortedList orders the report by the message comparer. Its Add throws
            // ArgumentException when two messages compare equal as keys.
            SortedList<CompilerMessageBase, object> reportQueue = new SortedList<CompilerMessageBase, object>();

            foreach (var message in Messages)
            {
                reportQueue.Add(message, null);
            }

            

            foreach (var error in reportQueue.Keys)
            {
                result.Append(GetMessageHeader(error) + " ");
                result.Append(GetMessageBody(error));
                result.AppendLine();
            }

            return result.ToString();
        }

        public string GetMessageHeader(CompilerMessageBase e)
        {
            return "file " + e.File + "/line " + e.Line + ":" + e.Column;
        }

        public string GetMessageBody(CompilerMessageBase message)
        {
            if (message is LexerError)
            {
                return GetMessageBody((LexerError) message);
            }
            else if (message is ParserError)
            {
                return GetMessageBody((ParserError) message);
            }
            else if (message is SemanticMessage)
            {
                return GetMessageBody((SemanticMessage) message);
            }

            // Message types not listed here have no body, only the header.
            return "";
        }

        private string GetMessageBody(ParserError message)
        {
            // An explicit message takes priority over the text built from the recognizer
            // exception.
            if (message.Message != null)
                return message.Message;

            var names = message.TokenNames;

            var e = message.OriginalException;

            if (e is UnwantedTokenException)
            {
                var ute = (UnwantedTokenException)e;
                String expecting = "<unknown>";
                // The end-of-file token type has no entry in the token-name table that is meant
                // for display, so it is spelled out as EOF.
                if (ute.Expecting == TokenTypes.EndOfFile)
                {
                    expecting = "EOF";
                }
                else
                {
                    expecting = names[ute.Expecting];
                }

                return  RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("In '{0}', extraneous input '{1}' expecting '{2}'"),
                                                    message.Paraphrase, GetTokenErrorDisplay(ute.UnexpectedToken), expecting);

            }
            else if (e is MissingTokenException)
            {
                var mte = (MissingTokenException)e;

                String expecting = "<unknown>";
                if (mte.Expecting == TokenTypes.EndOfFile)
                    expecting = "EOF";
                else

                    expecting = names[mte.Expecting];

                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("In '{0}', missing '{1}' at '{2}'"),
                                                    message.Paraphrase,
                                                    expecting,
                                                    GetTokenErrorDisplay(e.Token));
            }
            else if (e is MismatchedTokenException)
            {
                var mte = (MismatchedTokenException)e;

                String expecting = "<unknown>";
                if (mte.Expecting == TokenTypes.EndOfFile)
                    expecting = "EOF";
                else
                    expecting = names[mte.Expecting];
                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("In '{0}', mismatched input '{1}', expecting '{2}'"),
                                                    message.Paraphrase,
                                                    GetTokenErrorDisplay(e.Token),
                                                    expecting);
            }
            else if (e is MismatchedTreeNodeException)
            {
                var mte = (MismatchedTreeNodeException)e;

                String expecting = "<unknown>";
                if (mte.Expecting == TokenTypes.EndOfFile)
                    expecting = "EOF";
                else
                    expecting = names[mte.Expecting];

                // A missing node, or one whose text is null, is shown as an empty string.
                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("mismatched tree node '{0}', expecting '{1}'"), mte.Node == null || mte.Node.ToString() == null ? String.Empty : mte.Node, expecting);

            }
            else if (e is NoViableAltException)
            {
                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("In '{0}' no viable alternative at input '{1}'"),
                                                    message.Paraphrase,
                                                    GetTokenErrorDisplay(e.Token));
            }
            else if (e is EarlyExitException)
            {
                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("In '{0}', required at least one statement"),
                                                    message.Paraphrase);
            }
            else if (e is MismatchedSetException)
            {
                var mse = (MismatchedSetException)e;
                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("In '{0}', mismatched input '{1}', expecting set '{2}'"),
                                                    message.Paraphrase,
                                                    GetTokenErrorDisplay(e.Token),
                                                    mse.Expecting);
            }
            else if (e is MismatchedNotSetException)
            {
                var mse = (MismatchedNotSetException)e;
                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("In '{0}', mismatched input '{1}', expecting set '{2}'"),
                                                    message.Paraphrase,
                                                    GetTokenErrorDisplay(e.Token),
                                                    mse.Expecting);
            }
            else if (e is FailedPredicateException)
            {
                var fpe = (FailedPredicateException)e;
                return RALROVO.Core.Gettext.SH.Format(RALROVO.Core.Gettext.GT._("Rule '{0}' failed predicate: '{{1}}?'"), fpe.RuleName, fpe.PredicateText);
            }

            // Other recognizer exceptions fall back to the exception's own message.
            return e.Message;
        }

        private String GetTokenErrorDisplay(IToken token)
        {
            // A token with no text is shown by its type number in angle brackets. For example,
            // type 42 is shown as "<42>".
            String s = token.Text;
            if (s == null)
            {
                if (token.Type == TokenTypes.EndOfFile)
                {
                    s = "<EOF>";
                }
                else
                {
                    s = "<" + token.Type + ">";
                }
            }
            else
            {
                if (token.Type == TokenTypes.EndOfFile)
                    s = "<EOF>";
                else if ( token is  CommonToken )
                {
                    var tk = token as CommonToken;
                    // A CommonToken is shown with its raw source text, taken from the input
                    // stream. Stop is inclusive: start 4 and stop 6 give 3 characters.
                    s = tk.InputStream.Substring(tk.StartIndex, tk.StopIndex - tk.StartIndex + 1);
                }                   
            }
            // Line breaks and tabs are escaped so that each report stays on one line.
            s = s.Replace("\n", "\\\\n");
            s = s.Replace("\r", "\\\\r");
            s = s.Replace("\t", "\\\\t");
            return "'" + s + "'";
        }

        private string GetMessageBody(LexerError message)
        {
            var body = message.TokenDesc;
            if (message.Message != null)
            {
                body = body + ", " + message.Message + ", ";
            }
            else
            {
                // Without an explicit message, the lexer's own formatting of the exception is
                // used, with its token names.
                body = body + ", " + message.Recognizer.GetErrorMessage(message.OriginalException, message.Recognizer.TokenNames);
            }

            return body;
        }

        private string GetMessageBody(SemanticMessage message)
        {
            return message.Message;
        }
    }



    /// <summary>
    /// Encapsulation for compilation that was provided to the compiler.
    /// </summary>
    public sealed class CompilationUnit : IEquatable<CompilationUnit>
    {
        /// <summary>
        /// Gets an user provided identification for the compilation unit unique in the compilation set.
        /// </summary>
        public object Id { get; private set; }

        /// <summary>
        /// Gets the name which is used on messages for this compilation unit.
        /// </summary>
        /// <remarks>
        /// For code originated from a file this should match the full filesysm path for the file.
        /// For code originated from an editor session this should match the full file system path for the file being edited.
        /// For code strings only this can be any value, ideally unique in the compilation set.
        /// </remarks>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the source code provided for this compilation unit.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Gets the AST tree root generated from this compilation unit source code.
        /// </summary>
        public CompilationUnitNode AstRoot { get; internal set; }

        /// <summary>
        /// Gets the input stream when using the ANTLR compiler.
        /// </summary>
        public ICharStream Input { get; internal set; }

        /// <summary>
        /// Gets the parser object when using the ANTLR compiler.
        /// </summary>
        public ITokenStream Parser { get; internal set; }

        /// <summary>
        /// Gets the library defined in the compilation unit.
        /// </summary>
        public Library Library { get; internal set; }

        /// <summary>
        /// Gets the symbol table for the compilation unit.
        /// </summary>
        public SymbolTable Table { get; internal set; }

        /// <summary>
        /// Gets the list of messages applied to this compilation unit.
        /// </summary>
        public IEnumerable<CompilerMessageBase> Messages { get; private set; }

        /// <summary>
        /// Gets the internal list of messages.
        /// </summary>
        internal List<CompilerMessageBase> InternalMessages { get; private set; }




        /// <summary>
        /// Initializes a new instance of the <see cref="CompilationUnit"/> class.
        /// </summary>
        /// <remarks>
        /// Called to initiaze internal data structures no matters the constructor used.
        /// </remarks>
        private CompilationUnit()
        {
            // Messages is a read-only view over the same list, so messages emitted into
            // InternalMessages show up through it immediately.
            this.InternalMessages = new List<CompilerMessageBase>();
            this.Messages = this.InternalMessages.AsReadOnly();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompilationUnit"/> class.
        /// </summary>
        /// <param name="file">The file where the source code will be read.</param>
        /// <param name="id">The user provided unique identification for this compilation unit.</param>
        /// <exception cref="System.ArgumentNullException">file value must not be null</exception>
        /// <remarks>
        /// The file content will be read and provided as compilation unit code.
        /// The full path of the file will be provided as the compilation unit name.
        /// </remarks>
        public CompilationUnit(System.IO.FileInfo file, object id = null ) : this()
        {
            this.Id = id;

            // The Id is assigned before the null check. A null file still throws before any read
            // happens.
            if (file == null)
                throw new ArgumentNullException();

            this.Name = file.FullName;

            // The whole file is read at construction time, so later changes to the file are not
            // seen by this unit.
            using (var reader = file.OpenText())
                this.Code = reader.ReadToEnd();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompilationUnit"/> class.
        /// </summary>
        /// <param name="name">The name which will represent the compilation unit that is compiled.</param>
        /// <param name="code">The source code for the compilation unit.</param>
        /// <param name="id">The user provided unique identification for this compilation unit.</param>
        /// <exception cref="System.ArgumentNullException">name and code values cannot be null.</exception>
        public CompilationUnit(string name, string code, object id = null) : this()
        {
            this.Id = id;
            // Both name and code are required. An empty string is accepted.
            if (name == null || code == null)
                throw new ArgumentNullException();
            this.Name = name;
            this.Code = code;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as CompilationUnit);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // If this compilation unit is repeated
            // between the provided set and the converage set
            // This method should return the same hash code

            if (this.Id != null)
                return this.Id.GetHashCode();
            else
                return base.GetHashCode();
        }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(CompilationUnit other)
        {
            // Changes in the "equals" method in between compilations,
            // indicate that the compilation unit is dirty and needs 
            // to be scheduled for update. A unit without an id is only itself (as its hash code says).
            return other != null &&
                (other == this ||
                (this.Id != null && Object.Equals(other.Id, this.Id)));
        }
    }
}
