/*
 * Holds the editable text of one structured-text code unit and answers editor queries about it:
 * which syntax-tree node of the last compilation covers an offset, which library element sits
 * there, and whether an offset is inside a comment, string or escape sequence. The text lives in
 * an AvalonEdit TextDocument built lazily from m_InitialText, and its Changed event drives the
 * version counters behind HasChange and HasChangeSinceLastBuild. Tree lookups run inside a
 * per-thread PinningContext. That context holds the parent item and its project and, when pinned
 * with results, the compilation-results lock, so the tree stays fixed while it is walked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Antlr.Runtime;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Resources.Other;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Type = System.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
    /// <summary>
    /// Document implementation holding the text of a structured text code-unit, together with
    /// helpers to navigate the syntax tree of the last compilation.
    /// </summary>
    public class StDocument : PropertyChangedNotifierBase, IPersistentDocument, RALROVO.ApplicationModel.Infrastructure.IDocument, ICodeUnitDocument, IVersionable, IExposedChangedNotificationMethod, IDocumentContextAware
    {
        /// <summary>
        /// Shared empty result that GetContextFor returns when a node carries no library element,
        /// so no array is allocated on each call.
        /// </summary>
        private static IEnumerable<LibraryElement> m_EmptyElements = new LibraryElement[0];
        private static IEnumerable<STNode> m_EmptyNodes = new STNode[0];

        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_StDocument_Metadata = MetadataDefinition.Create(typeof(StDocument), MetadataProperties.HelpPath, "zalnofen_ide;st_editor");

        /// <summary>
        /// Weak reference to the owning code unit. Parent returns its target, and PinParent and
        /// AstRoot both check for a null Parent.
        /// </summary>
        private WeakReferenceKey<Item> m_Parent;
        /// <summary>
        /// Each CreateDocumentLazily call replaces this, so loading new content discards any
        /// TextDocument built earlier.
        /// </summary>
        private Lazy<TextDocument> m_DocumentLazy;
        /// <summary>
        /// Cached snapshot, cleared whenever a new TextDocument is built so that LastSnapshot never
        /// returns the text of a discarded document.
        /// </summary>
        private ITextSource m_LastSnapshot;
        /// <summary>
        /// Seed text for the next TextDocument. StLanguage fills it with the rendered code
        /// template, and LoadFrom fills it with the stored file contents.
        /// </summary>
        internal string m_InitialText;
        /// <summary>
        /// The text counts as unsaved while m_Version differs from m_SavedVersion, and as unbuilt
        /// while it differs from m_BuildVersion.
        /// </summary>
        private long m_Version;
        private long m_SavedVersion;
        private long m_BuildVersion;
        /// <summary>
        /// Each thread sees its own current pinning context. A PinningContext registers itself here
        /// when constructed and removes itself on dispose if it is still current.
        /// </summary>
        private ThreadLocal<PinningContext> m_CurrentPinningContext = new ThreadLocal<PinningContext>();

        /// <summary>
        /// Registers the highlighting definition of the structured text language.
        /// </summary>
        static StDocument()
        {
            // Registers the "st" highlighting for .scu files from the embedded XSHD resource,
            // once, before the type is first used.
            using (var reader = new StringReader(Resource1.StructuralLibFormatTemplate_xshd))
            {
                using (var xmlReader = XmlReader.Create(reader))
                {
                    HighlightingManager.Instance.RegisterHighlighting("st", new string[] { ".scu" }, HighlightingLoader.Load(xmlReader, HighlightingManager.Instance));
                }
            }
        }

        /// <summary>
        /// Creates a new document for the specified code-unit item.
        /// </summary>
        /// <param name="parent">The code-unit item owning this document.</param>
        public StDocument(Item parent)
        {
            // Context is assigned after CreateDocumentLazily, which still works because the lazy
            // factory calls Context.AdaptDocumentPart only on the first read of Document, not
            // here.
            m_Parent = DefferedExtensions.AsWeakKey(parent);
            Errors = new ObservableCollectionImpl<TextAnchor>();
            CreateDocumentLazily();
            Context = new MyContext();
        }

        #region Node lookup

        /// <summary>
        /// Finds the node located before the specified offset.
        /// </summary>
        public STNode FindNodeBeforeOffset(int offset)
        {
            // Holds the pin for the whole lookup, so both FindNodeByOffset calls see the same
            // tree.
            using (PinParentPinResults())
            {
                var node = FindNodeByOffset(offset);
                // When the offset falls inside a block or statement but in none of its children,
                // such as whitespace after a statement, the lookup moves back to the last child
                // ending before the offset and resolves the innermost node at that child's end.
                // Example: a statement ends at 40 and the caret is at 43 in the block, so the
                // result is the innermost node covering 40. A null node fails every type test and
                // is returned unchanged.
                if (node is CompoundStatementNode || node is ExecutableBlockNode || node is StatementNode)
                {
                    var precedingNode = node.Children.LastOrDefault(x => x.EndOffset < offset);
                    if (precedingNode != null)
                    {
                        node = FindNodeByOffset(precedingNode.EndOffset);
                    }
                }
                return node;
            }
        }

        /// <summary>
        /// Finds the innermost node containing the specified offset.
        /// </summary>
        public STNode FindNodeByOffset(int offset)
        {
            using (PinParentPinResults())
            {
                // Returns null while there is no compiled tree; otherwise the recursive overload
                // returns the deepest node whose inclusive range holds the offset.
                return AstRoot != null ? FindNodeByOffset(AstRoot, offset) : null;
            }
        }

        /// <summary>
        /// Finds all nodes located completely within the specified range.
        /// </summary>
        public IEnumerable<STNode> FindNodeInRange(int startOffset, int endOffset)
        {
            using (PinParentPinResults())
            {
                // Nodes that straddle either end of the range are split into their children. Only
                // nodes lying wholly inside are collected, and their descendants are not added
                // separately.
                var result = new List<STNode>();
                if (AstRoot != null)
                {
                    FindNodeInRange(AstRoot, startOffset, endOffset, result);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the library element referenced at the specified offset.
        /// </summary>
        public LibraryElement GetContextAt(int offset)
        {
            using (PinParentPinResults())
            {
                var node = FindNodeByOffset(offset);
                // Runs before the null check because FindTokenByOffset itself returns null for a
                // null node.
                var token = FindTokenByOffset(node, offset);
                if (node == null)
                {
                    return null;
                }
                // The candidate elements from the node's metadata are narrowed by the token under
                // the offset.
                return FilterContext(GetContextFor(node), node, token);
            }
        }

        #endregion

        #region Text inspection

        /// <summary>
        /// Checks whether the specified offset lies inside a line or block comment.
        /// </summary>
        public bool IsOffsetInsideComment(int offset)
        {
            // The current line is examined first, only up to the offset, and any "//" in that part
            // counts as a line comment.
            var line = Document.GetLineByOffset(offset);
            var text = Document.GetText(line.Offset, offset - line.Offset);
            if (text.Contains("//"))
            {
                return true;
            }
            var blockStart = "(*";
            var blockEnd = "*)";
            while (true)
            {
                var hasStart = text.Contains(blockStart);
                var hasEnd = text.Contains(blockEnd);
                if (hasStart && !hasEnd)
                {
                    return true;
                }
                if (hasStart && hasEnd)
                {
                    return text.LastIndexOf(blockStart) > text.LastIndexOf(blockEnd);
                }
                if (!hasStart && hasEnd)
                {
                    return false;
                }
                if (line.LineNumber == 1)
                {
                    return false;
                }
                line = Document.GetLineByNumber(line.LineNumber - 1);
                text = Document.GetText(line.Offset, line.Length);
            }
        }

        /// <summary>
        /// Checks whether the specified offset lies inside an escape sequence.
        /// </summary>
        public bool IsOffsetInEscapedSequence(int offset)
        {
            var escapeChar = '$';
            var count = 0;
            // Counts '$' characters from just before the offset back to the start of the line, and
            // an odd count means the last one is unpaired. Example: "x$$$" with the offset at its
            // end gives three, so the result is true; "$$" gives two, so it is false. Offset 0, or
            // an offset past the end of the text, ends the loop at once and yields false.
            for (int i = offset - 1; i < Document.TextLength && i >= 0 && Document.GetCharAt(i) != '\n'; i--)
            {
                if (Document.GetCharAt(i) == escapeChar)
                {
                    count++;
                }
            }
            return count > 0 && count % 2 == 1;
        }

        /// <summary>
        /// Checks whether the specified offset lies inside a string literal.
        /// </summary>
        public bool IsOffsetInString(int offset)
        {
            var quoteChar = '"';
            var count = 0;
            // Applies the same odd-count rule to double quotes on the current line before the
            // offset.
            for (int i = offset - 1; i < Document.TextLength && i >= 0 && Document.GetCharAt(i) != '\n'; i--)
            {
                if (Document.GetCharAt(i) == quoteChar)
                {
                    count++;
                }
            }
            return count > 0 && count % 2 == 1;
        }

        /// <summary>
        /// Gets the word ending at the specified offset, skipping the given characters before it.
        /// </summary>
        public string GetWordAtOffset(int offset, params char[] ignore)
        {
            // Walks back over the trailing characters listed in ignore. It stops at the first word
            // character (letter, digit, '_' or '#') or at any character not in ignore, leaving
            // position on that character, or at -1 if everything before the offset was ignored.
            var position = offset - 1;
            var word = string.Empty;
            for (; position >= 0; position--)
            {
                var current = Document.GetCharAt(position);
                if (char.IsLetterOrDigit(current) || current == '_' || current == '#' || !ignore.Contains(current))
                {
                    break;
                }
            }

            // If that character lies inside an escape sequence or a string, the word runs from the
            // nearest preceding '$' or '"' up to the offset.
            if (IsOffsetInEscapedSequence(position))
            {
                for (; position >= 0; position--)
                {
                    if (Document.GetCharAt(position) == '$')
                    {
                        word = Document.GetText(position, offset - position);
                        break;
                    }
                }
            }
            else if (IsOffsetInString(position))
            {
                for (; position >= 0; position--)
                {
                    if (Document.GetCharAt(position) == '"')
                    {
                        word = Document.GetText(position, offset - position);
                        break;
                    }
                }
            }
            else
            {
                // Otherwise walks back over word characters and starts the word just after the
                // first non-word character. Reaching the start of the text leaves position at -1,
                // which Math.Max clamps to 0. The result reaches the offset, so skipped ignore
                // characters stay in it: for "foo  " with ignore ' ' and offset 5 the result is
                // "foo  ".
                for (; position >= 0; position--)
                {
                    var current = Document.GetCharAt(position);
                    if (!char.IsLetterOrDigit(current) && current != '_' && current != '#')
                    {
                        position++;
                        break;
                    }
                }
                position = Math.Max(0, position);
                word = Document.GetText(position, offset - position);
            }
            return word;
        }

        /// <summary>
        /// Gets the continuous sequence of characters preceding the specified offset.
        /// </summary>
        public string GetContinuousPrecedingSeq(int offset)
        {
            // Walks back while characters belong to this separator set and stops at the first
            // other character, so the result is the run of separators directly before the offset.
            // Example: for "a.( " with the offset at the end, the result is ".( ". If every
            // preceding character is a separator, the run starts at 0.
            var separators = new char[] { '\r', '\n', '\t', ' ', '.', '(', ',', '$' };
            var position = offset - 1;
            for (; position >= 0; position--)
            {
                var current = Document.GetCharAt(position);
                if (char.IsLetterOrDigit(current) || current == '_' || !separators.Contains(current))
                {
                    position++;
                    break;
                }
            }
            position = Math.Max(0, position);
            return Document.GetText(position, offset - position);
        }

        #endregion

        #region Pinning

        /// <summary>
        /// Pins the parent item and the parent project for the current thread.
        /// </summary>
        public IDisposable PinParent()
        {
            // A context already current on this thread is reused through ActivityContext.Capture
            // rather than creating another.
            var context = m_CurrentPinningContext.Value;
            if (context != null)
            {
                return ActivityContext.Capture(context, 1);
            }
            var parent = Parent;
            Item parentProject = null;
            if (parent != null)
            {
                parentProject = Parent.ParentsFirstOrDefault("project");
            }
            // The new context makes itself the thread's current context in its constructor.
            return new PinningContext(this, parent, parentProject);
        }

        /// <summary>
        /// Pins the parent item, the parent project and its compilation results for the current thread.
        /// </summary>
        public IDisposable PinParentPinResults()
        {
            // Reuse requires a context that already holds results; a parent-only context is not
            // enough.
            var context = m_CurrentPinningContext.Value;
            if (context != null && context.HasResults)
            {
                return ActivityContext.Capture(context, 1);
            }
            // The inner pin guarantees a current context from which Parent and ParentProject can
            // be read. The results context built from it becomes the new current context. When the
            // inner context was created here, its DisposeCore at the end of the using block sees
            // it is no longer current and leaves the results context in place.
            using (PinParent())
            {
                context = m_CurrentPinningContext.Value;
                if (context.ParentProject == null)
                {
                    // With no project there is no lock to take. The context is still marked as
                    // having results, so later calls reuse it, and AstRoot falls back to reading
                    // the compilation unit directly.
                    return new PinningContext(this, context.Parent, context.ParentProject, null);
                }
                return new PinningContext(this, context.Parent, context.ParentProject, CompilationProperties.CompilationResultProperty.Get(context.ParentProject));
            }
        }

        #endregion

        #region Helpers

        private IEnumerable<LibraryElement> GetContextFor(STNode node)
        {
            // Takes a single element from the node's Metadata, then from typed LibraryElement
            // metadata, then from the object in its expression metadata, in that order.
            var element = node.Metadata as LibraryElement
                ?? node.TryGetMetadata<LibraryElement>()
                ?? (node.TryGetMetadata<ExpressionMetadata>() != null ? node.TryGetMetadata<ExpressionMetadata>().ExpressionObject : null);
            // Metadata that is itself a collection of elements wins over the single element. With
            // neither, the shared empty array is returned.
            var elements = node.Metadata as IEnumerable<LibraryElement>;
            if (elements == null)
            {
                if (element == null)
                {
                    return m_EmptyElements;
                }
                elements = new LibraryElement[] { element };
            }
            return elements;
        }

        private LibraryElement FilterContext(IEnumerable<LibraryElement> context, STNode node, IToken token)
        {
            if (token == null)
            {
                return null;
            }
            // Namespace, executable-block and postfix-expression nodes yield their element only
            // when the token is of type 52. Variable-declaration nodes pick the element whose name
            // equals the token text as a case-preserving identifier. Declaration groups yield
            // nothing, and every other node yields its first element.
            if (node is NamespaceNode || node is ExecutableBlockNode)
            {
                if (token.Type != 52)
                {
                    return null;
                }
                return context.FirstOrDefault();
            }
            if (node is VarDeclNode)
            {
                return context.FirstOrDefault(x => x.NameIdentifier.Equals(CasePreservingIdentifier.Create(token.Text)));
            }
            if (node is VarDeclGroupNode)
            {
                return null;
            }
            if (node is PostfixOperExpressionNode)
            {
                if (token.Type != 52)
                {
                    return null;
                }
                return context.FirstOrDefault();
            }
            return context.FirstOrDefault();
        }

        private IToken FindTokenByOffset(STNode node, int offset)
        {
            if (node == null)
            {
                return null;
            }
            // Scans the node's tokens in the tree's input stream, clamping a negative start index
            // to 0, and returns the first token whose inclusive character range holds the offset.
            for (int i = Math.Max(node.TokenStartIndex, 0); i <= node.TokenStopIndex; i++)
            {
                var token = AstRoot.AssociatedInputStream.Get(i);
                if (token.StartIndex <= offset && token.StopIndex >= offset)
                {
                    return token;
                }
            }
            return null;
        }

        private STNode FindNodeByOffset(STNode node, int offset)
        {
            STNode result = null;
            // A node with a negative start offset is always descended into; otherwise both ends of
            // the range are inclusive. The first child that matches wins, and the node itself is
            // returned when no child does, so a root with a negative start never yields null.
            if (node.StartOffset < 0 || (node.StartOffset <= offset && node.EndOffset >= offset))
            {
                foreach (var child in node.Children.OfType<STNode>())
                {
                    result = FindNodeByOffset(child, offset);
                    if (result != null)
                    {
                        break;
                    }
                }
                result = result ?? node;
            }
            return result;
        }

        private void FindNodeInRange(STNode node, int startOffset, int endOffset, List<STNode> aggregatedResult)
        {
            // Descends into a node that has no position or that straddles either end of the range.
            // Example: for range 10–20, a node spanning 5–25 is descended, its child spanning
            // 12–18 is added whole, and a node spanning 0–5 is skipped as disjoint.
            if (node.StartOffset < 0
                || (node.StartOffset < startOffset && node.EndOffset >= startOffset)
                || (node.StartOffset <= endOffset && node.EndOffset > endOffset))
            {
                foreach (var child in node.Children.OfType<STNode>())
                {
                    FindNodeInRange(child, startOffset, endOffset, aggregatedResult);
                }
            }
            else if (node.StartOffset >= startOffset && node.EndOffset <= endOffset)
            {
                aggregatedResult.Add(node);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The text document holding the contents.
        /// </summary>
        [UndoSupressDelveInto]
        public TextDocument Document
        {
            // The first access runs the factory set up in CreateDocumentLazily.
            get { return m_DocumentLazy.Value; }
        }

        /// <summary>
        /// The code-unit item owning this document.
        /// </summary>
        public Item Parent
        {
            get { return m_Parent.Target; }
        }

        /// <summary>
        /// The project containing the owning code-unit.
        /// </summary>
        public Item ParentProject
        {
            get
            {
                // PinParent guarantees a current context, so ParentProject can be read from it;
                // inside an outer pin this is the project pinned there.
                using (PinParent())
                {
                    return m_CurrentPinningContext.Value.ParentProject;
                }
            }
        }

        /// <summary>
        /// The root of the syntax tree of the last compilation of this code-unit.
        /// </summary>
        public CompilationUnitNode AstRoot
        {
            get
            {
                // Prefers the tree read under the results lock by an enclosing
                // PinParentPinResults. Without one it reads the compilation unit of Parent
                // directly, and it returns null when Parent or the compilation unit is missing.
                using (PinParent())
                {
                    if (Parent == null)
                    {
                        return null;
                    }
                    if (m_CurrentPinningContext.Value.AstRoot == null)
                    {
                        var compilationUnit = CompilationProperties.CompilationUnitProperty.Get(Parent);
                        return compilationUnit != null ? compilationUnit.AstRoot : null;
                    }
                    return m_CurrentPinningContext.Value.AstRoot;
                }
            }
        }

        /// <summary>
        /// The last snapshot taken of the document text.
        /// </summary>
        public ITextSource LastSnapshot
        {
            get
            {
                // Takes a snapshot on the first read and after each rebuild of the TextDocument.
                // Otherwise it returns the cached snapshot, which may lag the current text until
                // CreateSnapshot runs.
                if (m_LastSnapshot == null)
                {
                    CreateSnapshot();
                }
                return m_LastSnapshot;
            }
        }

        /// <summary>
        /// The error markers within the document.
        /// </summary>
        public IObservableList<TextAnchor> Errors { get; private set; }

        /// <summary>
        /// The document context.
        /// </summary>
        public IDocumentContext Context { get; private set; }

        [Undo]
        public long Version
        {
            get { return m_Version; }
            internal set
            {
                // Both derived flags depend on Version, so both are raised again.
                DoPropertyChange(ref m_Version, "Version", value);
                RaisePropertyChanged("HasChange");
                RaisePropertyChanged("HasChangeSinceLastBuild");
            }
        }

        public long SavedVersion
        {
            get { return m_SavedVersion; }
            internal set
            {
                DoPropertyChange(ref m_SavedVersion, "SavedVersion", value);
                RaisePropertyChanged("HasChange");
            }
        }

        public long BuildVersion
        {
            get { return m_BuildVersion; }
            internal set
            {
                DoPropertyChange(ref m_BuildVersion, "BuildVersion", value);
                RaisePropertyChanged("HasChangeSinceLastBuild");
            }
        }

        public bool HasChange
        {
            get { return SavedVersion != Version; }
        }

        public bool HasChangeSinceLastBuild
        {
            get { return BuildVersion != Version; }
        }

        #endregion

        /// <summary>
        /// Takes a new snapshot of the document text.
        /// </summary>
        public ITextSource CreateSnapshot()
        {
            return m_LastSnapshot = Document.CreateSnapshot();
        }

        private void CreateDocumentLazily()
        {
            m_DocumentLazy = new Lazy<TextDocument>(() =>
            {
                var document = new TextDocument(m_InitialText ?? string.Empty);
                // Every text change runs HasChangeDetection, which bumps Version at most once
                // until the document is saved or built again.
                document.Changed += (sender, args) => HasChangeDetection();
                Context.AdaptDocumentPart(document);
                m_LastSnapshot = null;
                // AvalonEdit ties this document to the WPF dispatcher thread, which requires a
                // running Application.
                document.SetOwnerThread(System.Windows.Application.Current.Dispatcher.Thread);
                return document;
            });
        }

        void IPersistentDocument.LoadFrom(Stream documentData)
        {
            using (var reader = new StreamReader(documentData))
            {
                m_InitialText = reader.ReadToEnd();
            }
            // Fresh content counts as saved but not built. Example: Version 4 becomes 5 for both
            // Version and SavedVersion, and BuildVersion becomes -1, so HasChange is false and
            // HasChangeSinceLastBuild is true.
            SavedVersion = Version = Version + 1;
            BuildVersion = -1;
            // Replacing the Lazy makes the next Document read build a new TextDocument from the
            // loaded text.
            CreateDocumentLazily();
        }

        void IPersistentDocument.StoreTo(Stream documentData)
        {
            // Writes UTF-8 without a byte-order mark, throws on invalid characters, and leaves the
            // caller's stream open.
            using (var writer = new StreamWriter(documentData, new UTF8Encoding(false, true), 1024, true))
            {
                writer.Write(Document.CreateSnapshot().Text);
                writer.Flush();
                // The stored version is marked as saved only after the flush has completed.
                SavedVersion = Version;
            }
        }

        void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }

        private void HasChangeDetection()
        {
            // Once the text differs from both the saved and the built version, further edits keep
            // the same Version.
            if (HasChange && HasChangeSinceLastBuild)
            {
                return;
            }
            IncrementVersion();
        }

        internal void IncrementVersion()
        {
            if (!HasChange || !HasChangeSinceLastBuild)
            {
                // The new value exceeds all three counters, so it differs from both the saved and
                // the built version. Example: Version 5, SavedVersion 5 and BuildVersion 3 give
                // Version 6; both flags are then true, and later edits stop bumping it.
                Version = Math.Max(Math.Max(BuildVersion, SavedVersion), Version) + 1;
            }
        }

        /// <summary>
        /// Context pinning the parent, the project and optionally the compilation results for the current thread.
        /// </summary>
        private sealed class PinningContext : ActivityContextBase
        {
            private StDocument m_OwningDocument;
            /// <summary>
            /// The results constructor sets this even when the results are null, and
            /// PinParentPinResults checks it before reusing the context.
            /// </summary>
            public bool HasResults;
            public Item Parent;
            public Item ParentProject;
            public CompilationResults ParentResults;
            /// <summary>
            /// Tree read while the results lock is held; StDocument.AstRoot returns it while this
            /// context is current.
            /// </summary>
            public CompilationUnitNode AstRoot;

            public PinningContext(StDocument doc, Item parent, Item parentProject)
            {
                m_OwningDocument = doc;
                // Becomes the thread's current context at once, replacing any context that was
                // there.
                m_OwningDocument.m_CurrentPinningContext.Value = this;
                Parent = parent;
                ParentProject = parentProject;
            }

            public PinningContext(StDocument doc, Item parent, Item parentProject, CompilationResults results)
                : this(doc, parent, parentProject)
            {
                ParentResults = results;
                HasResults = true;
                if (ParentResults != null)
                {
                    // The lock stays held until DisposeCore, so the tree cannot be swapped out
                    // while callers walk it. Monitor requires the release to happen on the same
                    // thread that entered.
                    Monitor.Enter(ParentResults.CompilationResultsLock);
                    var compilationUnit = CompilationProperties.CompilationUnitProperty.Get(Parent);
                    AstRoot = compilationUnit != null ? compilationUnit.AstRoot : null;
                }
            }

            protected override void DisposeCore()
            {
                Parent = null;
                ParentProject = null;
                if (ParentResults != null)
                {
                    Monitor.Exit(ParentResults.CompilationResultsLock);
                }
                ParentResults = null;
                AstRoot = null;
                // Clears the thread slot only if this context is still current, so disposing a
                // replaced context leaves its successor in place.
                if (m_OwningDocument.m_CurrentPinningContext.Value == this)
                {
                    m_OwningDocument.m_CurrentPinningContext.Value = null;
                }
            }

            public override bool ExtendsLifetime
            {
                get { return false; }
            }
        }

        /// <summary>
        /// Document context forwarding text-editor undo steps to the solution undo-manager.
        /// </summary>
        private class MyContext : SolutionDocumentContext
        {
            protected override void AdaptInstallCustomHooks(object target)
            {
                // Set while this context replays an undo or redo on the document, so the update
                // caused by the replay is not recorded again as a new undo item.
                var performingUndoRedo = false;
                var document = target as TextDocument;
                if (document != null)
                {
                    // Each finished document update becomes one undo item in the solution
                    // UndoManager, whose undo and redo step the document's own undo stack.
                    document.UpdateFinished += (source, args) =>
                    {
                        if (performingUndoRedo)
                        {
                            return;
                        }
                        TransactionTreatment();
                        UndoManager.AddUndoItem(new DelegatedUndoItem(
                            () =>
                            {
                                performingUndoRedo = true;
                                // Skips the step when the document's own stack has nothing to undo
                                // or redo.
                                if (document.UndoStack.CanUndo)
                                {
                                    document.UndoStack.Undo();
                                }
                                performingUndoRedo = false;
                            },
                            () =>
                            {
                                performingUndoRedo = true;
                                if (document.UndoStack.CanRedo)
                                {
                                    document.UndoStack.Redo();
                                }
                                performingUndoRedo = false;
                            }));
                    };
                }
            }
        }
    }
}
