using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Rendering;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Ast;
using RALROVO.SharkPLC.Compiler.Frontend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ISD = System.Diagnostics;
using ISL = System.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using IST = System.Text;

namespace RALROVO.SharkPLC.IDE.Views.StCodeEditor
{
    /// <summary>
    /// Represents a view that provides printing of the given ST code file.
    /// </summary>
    public class CodePrintableView : ModelViewModel<StDocument>, IPrintable
    {
        Paragraph paragraph;

        public CodePrintableView(StDocument doc) : base("editor", doc) { }

        public Block GetPrintBlock(Size availableSize)
        {
            var doc = WrappedItem.Document;
            if (doc == null)
            {
                throw new ArgumentNullException("document");
            }

            // The paragraph is built once and cached; later calls return the same block even if
            // the document has changed since.
            if (paragraph == null)
            {
                
                // A throwaway editor is made only to get the st highlighter and the default font,
                // which the printed paragraph copies.
                var editor = new TextEditor()
                {
                    SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("st"),
                    Document = doc
                };

                var highlighter = editor.TextArea.GetService(typeof(ICSharpCode.AvalonEdit.Highlighting.IHighlighter)) as ICSharpCode.AvalonEdit.Highlighting.IHighlighter;

                paragraph = new Paragraph();

                foreach (var line in doc.Lines)
                {
                    var lineNo = line.LineNumber;

                    var builder = new ICSharpCode.AvalonEdit.Highlighting.HighlightedInlineBuilder(doc.GetText(line));

                    if (highlighter != null)
                    {
                        var lineHighlighting = highlighter.HighlightLine(lineNo);

                        var linestart = line.Offset;
                        // Section offsets are document offsets; subtracting the line start turns
                        // them into offsets within the line text given to the builder.
                        foreach (var section in lineHighlighting.Sections)
                        {
                            builder.SetHighlighting(section.Offset - linestart, section.Length, section.Color);
                        }
                    }

                    paragraph.Inlines.AddRange(builder.CreateRuns());
                    paragraph.Inlines.Add(new LineBreak());
                }

                paragraph.FontFamily = editor.FontFamily;
                paragraph.FontSize = editor.FontSize;
                // Printing always starts on a new page.
                paragraph.BreakPageBefore = true;
            }
            
            return paragraph;
        }
    }

    /// <summary>
    /// Represents a debugger view that provides accessor to the generated lexer of a ST code file.
    /// </summary>
    public class CodeLexerView : ViewModelBase, IToolView
    {
        static StDocument m_CurrentDocument;
        static CodeEditorView m_CurrentEditor;
        IDisposable m_Subscriptions;
        TextDocument m_Document;

        /// <summary>
        /// Gets the document associated with this debugger view.
        /// </summary>
        public TextDocument Document
        {
            get { return m_Document; }
        }

        /// <summary>
        /// Gets or sets the current editor associated with the generation of the lexer result.
        /// </summary>
        public CodeEditorView CodeEditorView
        {
            get { return m_CurrentEditor; }
            set { DoPropertyChange(ref m_CurrentEditor, "CodeEditorView", value); }
        }

        /// <summary>
        /// Gets a string version of the lexer token sequence.
        /// </summary>
        public string Tokens
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }

                // The document is read from the static field, so it is the one last picked by the
                // lookup action.
                var docAst = m_CurrentDocument.AstRoot;

                var tokenStream = docAst.AssociatedInputStream;
                if (tokenStream == null) { return "<none>"; }

                int currentLine = 0;
                var sb = new IST.StringBuilder();
                for (int j = 0; j < tokenStream.Count; ++j)
                {
                    var item = tokenStream.Get(j);

                    // Begins a new output line whenever a token sits on a later source line than
                    // the one before, so output lines roughly follow source lines; blank source
                    // lines are not reproduced.
                    if (currentLine < item.Line)
                    {
                        sb.AppendLine();
                    }

                    sb.Append(item.ToString());

                    currentLine = item.Line;
                }


                return sb.ToString();
            }
        }

        /// <summary>
        /// Instantiate a new empty <see cref="CodeLexerView"/>.
        /// </summary>
        public CodeLexerView()
        {
            m_Document = new TextDocument();
        }

        /// <summary>
        /// Gets the default docking location for the current <see cref="ViewModel"/>.
        /// </summary>
        public ToolViewDock DefaultDock
        {
            get { return ToolViewDock.Left; }
        }

        /// <summary>
        /// Gets the collection of <see cref="ViewModel"/> modes that determine in which editing states this <see cref="ViewModel"/> shall be visible.
        /// </summary>
        public IEnumerable<ModeIdentity> Modes
        {
            get
            {
                return new ModeIdentity[] { EditingModes.Default };
            }
        }

        /// <summary>
        /// Gets the name to display on the tab control.
        /// </summary>
        public string Name
        {
            get { return "Lexer debug"; }
        }

        /// <summary>
        /// Gets the ID of this view.
        /// </summary>
        public string Id
        {
            get { return "LEXER_DEBUG"; }
        }

        /// <summary>
        /// Runs when the CodeEditorView lookup changes; it looks up the single exported lexer view
        /// and, when a different document arrives, moves its subscription to that document.
        /// </summary>
        static LookupAction<CodeEditorView> action42 = ((x, args) =>
        {
            var view = GlobalContext.Container.GetExportedValues<IToolView>().OfType<CodeLexerView>().First();

            if (args.NewItems != null)
            {
                var cd = args.NewItems.OfType<StDocument>().FirstOrDefault();
                // Nothing changes when the same document arrives again or no document is present,
                // so the old subscription stays in place.
                if (cd != m_CurrentDocument && cd != null)
                {
                    // The old subscription is disposed first so a view never gets updates from two
                    // documents.
                    if (view.m_Subscriptions != null)
                    {
                        view.m_Subscriptions.Dispose();
                    }

                    m_CurrentDocument = cd;
                    view.CodeEditorView = x.FirstOrDefault();
                    view.m_Subscriptions = new CompoundDisposable<IDisposable>(
                        cd.Parent.AddPropertyChangedHandler(p =>
                        {
                            // Compilation results can arrive off the UI thread; the text is posted
                            // to the UI context because TextDocument must be changed on its owning
                            // thread.
                            GlobalContext.UIContext.Post(_ => { view.m_Document.Text = view.Tokens; }, null);
                        }, CompilationProperties.CompilationUnitProperty.Name)
                    );
                }
            }
        });
    }

    /// <summary>
    /// Implements the <see cref="ICompletionData"/>.
    /// </summary>
    [ISD.DebuggerDisplay("Text = {Text}, Desc = {Description}, P = {Priority}")]
    public class CompletionData : ICompletionData
    {
        /// <summary>
        /// Gets the text to insert into the text editor if this completion data is chosen.
        /// </summary>
        public string Text { get; internal set; }

        /// <summary>
        /// Gets the content to display in the completion list. This can either be a simple string or any UIElement.
        /// </summary>
        public object Description { get; internal set; }

        /// <summary>
        /// Gets the priority for this completion item. 
        /// Items with higher priority will be preferred when selecting the item from among items with a similar name.
        /// </summary>
        public double Priority { get; internal set; }

        /// <summary>
        /// The image of completion.
        /// </summary>
        public ImageSource Image { get; internal set; }

        /// <summary>
        /// Gets the content to display in the completion list.
        /// </summary>
        public object Content { get; internal set; }

        /// <summary>
        /// Gets if this completion adds a block finish mark (""}"" for block "{}", or '"' for string).
        /// </summary>
        public bool IsBlockFinishMark { get; internal set; }

        /// <summary>
        /// Gets caret offset for previous shifting, after completion. 
        /// For some cases we want caret to be left in the middle of completion,
        /// instead of normal right-after-completed position. 
        /// For example: 
        /// FUN test : INT
        /// VAR_ 
        ///  -> END_VAR
        ///     |  <- caret should be after completion and before end
        /// </summary>
        public int CaretReverseShiftAfterCompletion { get; internal set; }

        /// <summary>
        /// Gets if items multilines with correct ident support for completion.
        /// </summary>
        public bool IsMultiline { get; internal set; }

        void ICompletionData.Complete(TextArea textArea, ISegment completionSegment,
            EventArgs insertionRequestEventArgs)
        {
            var txt = Text;
            var caretShift = CaretReverseShiftAfterCompletion;

            if (IsMultiline)
            {
                // At offset zero there is nothing before the insertion point to take an indent
                // from, so the text goes in unchanged.
                if (completionSegment.Offset > 0)
                {
                    var currentIndent = "";
                    // Walks back from the insertion point over spaces and tabs only, so the indent
                    // is the whitespace run just before the completion, not the line's full
                    // leading whitespace when other text comes between.
                    for (int i = completionSegment.Offset - 1; i >= 0; i--)
                    {
                        var ch = textArea.Document.GetCharAt(i);
                        if (ch != '\t' && ch != ' ')
                        {
                            break;
                        }
                        else
                        {
                            // Prepends because the scan runs right to left, keeping the original
                            // order of mixed tabs and spaces.
                            currentIndent = ch + currentIndent;
                        }
                    }

                    if (currentIndent != "")
                    {
                        // Every newline in the inserted text gets the same indent, so continuation
                        // lines line up with the column where completion began.
                        txt = Text.Replace("\n", "\n" + currentIndent);
                        if (caretShift > 0)
                        {
                            // Defaults to one line break when the text holds none; in that case
                            // the replace above added no indent, yet the shift still grows by one
                            // indent length.
                            var newlinesAfterCaret = 1;
                            if (Text.Contains("\n"))
                            {
                                // Counts the line breaks inside the last caretShift characters;
                                // each one gains the indent, so the caret shift grows by that many
                                // indent lengths. Example: text "VAR_\n\nEND_VAR", shift 8, indent
                                // of four spaces: the tail "\nEND_VAR" holds one break, so the
                                // shift becomes 12.
                                newlinesAfterCaret = (Text.Substring(Text.Length - caretShift)).Split('\n').Length - 1;
                            }

                            caretShift = caretShift + newlinesAfterCaret * currentIndent.Length;
                        }
                    }
                }
            }

            textArea.Document.Replace(completionSegment, txt);
            // Runs after Replace, which leaves the caret at the end of the inserted text; moving
            // it back by the shift places it inside the completion. A zero shift leaves it at the
            // end.
            textArea.Caret.Offset -= caretShift;

        }
    }


    /// <summary>
    /// Represents a debugger view that provides accessor to the generated partial lexer, partial AST, etc. of a ST code file.
    /// </summary>
    public class CodeAstView : ViewModelBase, IToolView
    {
        static StDocument m_CurrentDocument;
        static CodeEditorView m_CurrentEditor;
        IDisposable m_Subscriptions;
        TextDocument m_Document;

        /// <summary>
        /// Gets the document associated with this debugger view.
        /// </summary>
        public TextDocument Document 
        {
            get { return m_Document; }
        }

        /// <summary>
        /// Gets or sets the current editor associated with the generation of the lexer result.
        /// </summary>
        public CodeEditorView CodeEditorView 
        {
            get { return m_CurrentEditor; }
            set { DoPropertyChange(ref m_CurrentEditor, "CodeEditorView", value); }
        }

        /// <summary>
        /// Gets the string of introduced <see cref="ESope{TAuthority}"/> members of all ancestor nodes of the enclosing node.
        /// </summary>
        public string EnclosingEScopes
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }

                var node = EnclosingNode;

                return node == null ? "<none>" : String.Join(", ",
                    ISL.Enumerable.Distinct(ISL.Enumerable.Select(ScopeRules.GetIntroducedScopes(node), x => x.NameIdentifier.Value))
                    );
            }
        }

        /// <summary>
        /// Gets the string of introducing <see cref="ESope{TAuthority}"/> members of all ancestor nodes of the enclosing node.
        /// </summary>
        public string EnclosingIScopes
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }

                var node = EnclosingNode;

                return node == null ? "<none>" : String.Join(", ",
                    ISL.Enumerable.Distinct(ISL.Enumerable.Select(ScopeRules.GetIntroducingScopes(node), x => x.NameIdentifier.Value))
                    );
            }
        }

        /// <summary>
        /// Gets the string of introduced <see cref="ESope{TAuthority}"/> members of all antecedent nodes of the preceding offsetting node.
        /// </summary>
        public string PrecedingEScopes
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }

                var node = PrecedingNode;

                return node == null ? "<none>" : String.Join(", ",
                    ISL.Enumerable.Distinct(ISL.Enumerable.Select(ScopeRules.GetIntroducedScopes(node), x => x.NameIdentifier.Value))
                    );
            }
        }

        /// <summary>
        /// Gets the string of introducing <see cref="ESope{TAuthority}"/> members of all antecedent nodes of the preceding offsetting node.
        /// </summary>
        public string PrecedingIScopes
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }

                var node = PrecedingNode;

                return node == null ? "<none>" : String.Join(", ",
                    ISL.Enumerable.Distinct(ISL.Enumerable.Select(ScopeRules.GetIntroducingScopes(node), x => x.NameIdentifier.Value))
                    );
            }
        }

        /// <summary>
        /// Gets the string of preceding and enclosing introduced <see cref="ESope{TAuthority}"/> members of the preceding offsetting node.
        /// </summary>
        public string NearestContexts
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }

                var contextNode = CodeEditorView.WrappedItem.FindNodeByOffset(ContextOffset);
                var scopes =
                (
                    contextNode != null ? (
                    contextNode is ExecutableBlockNode ? 
                        contextNode.GetIntroducingScopes().Concat(contextNode.GetIntroducedScopes()) :
                        contextNode.GetIntroducingScopes())
                    : new LibraryElement[0]
                );
               

                return String.Join(", ",
                    scopes.Select(x => x.NameIdentifier.Value).Distinct()
                    );
            }
        }

        /// <summary>
        /// Gets the node of the preceding node, which may be an <see cref="LeafNode"/>.
        /// </summary>
        public STNode PrecedingNode
        {
            get
            {
                return CodeEditorView == null ? null : 
                    (CodeEditorView.WrappedItem.FindNodeBeforeOffset(ContextOffset));
            }
        }

        /// <summary>
        /// Gets the node management the region that the text caret resides, which may be an <see cref="LeafNode"/>.
        /// </summary>
        public STNode EnclosingNode
        {
            get
            {
                return CodeEditorView == null ? null :
                    (CodeEditorView.WrappedItem.FindNodeByOffset(ContextOffset));
            }
        }

        /// <summary>
        /// Gets the current word the caret resides.
        /// </summary>
        public string Word
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }
                return CodeEditorView.WrappedItem.GetWordAtOffset(CodeEditorView.Offset);
            }
        }
        /// <summary>
        /// Gets the string context preceeding the current offset.
        /// </summary>
        public string Context
        {
            get
            {
                if (CodeEditorView == null) { return "<none>"; }

                var doc = CodeEditorView.WrappedItem;
                var offset = CodeEditorView.Offset;

                // The preceding sequence is used only when the caret is not inside a word; inside
                // a word the context is empty and the word itself decides.
                var contextOffset = String.IsNullOrEmpty(doc.GetWordAtOffset(offset)) ? doc.GetContinuousPrecedingSeq(offset) : String.Empty;
                var offs = offset - contextOffset.Length;
                // The first member-access or list separator in the preceding sequence marks the
                // context, not the word before it.
                var opIndex = contextOffset.IndexOfAny(new char[] { '.', ',', '(', '[' });

                // is considered member accessing operator
                if (opIndex >= 0)
                {
                    offs = offs + opIndex;
                    // Returns the separator character itself; the Max guard keeps the read at zero
                    // or above.
                    return doc.Document.GetText(Math.Max(offs, 0), 1);
                }

                var currentWord = doc.GetWordAtOffset(offs);
                if (!string.IsNullOrEmpty(currentWord))
                {
                    return currentWord;
                }

                // With no word and no separator, the context is the single character just before
                // offs.
                return doc.Document.GetText(Math.Max(offs - 1, 0), 1);
            }
        }

        /// <summary>
        /// Gets the offset of the context
        /// </summary>
        public int ContextOffset
        {
            get
            {
                if (CodeEditorView == null) { return -1; }

                var doc = CodeEditorView.WrappedItem;
                var offset = CodeEditorView.Offset;

                // ContextOffset must follow the same steps as Context so the two name the same
                // place.
                var contextOffset = String.IsNullOrEmpty(doc.GetWordAtOffset(offset)) ? doc.GetContinuousPrecedingSeq(offset) : String.Empty;
                var offs = offset - contextOffset.Length;
                var opIndex = contextOffset.IndexOfAny(new char[] { '.', ',', '(', '[' });

                // is considered member accessing operator
                if (opIndex >= 0)
                {
                    return offs + opIndex;
                }

                var currentWord = doc.GetWordAtOffset(offs);

                // Moves back to the start of the word ending at offs; with no word it returns offs
                // itself.
                return offs - currentWord.Length;
            }
        }

        /// <summary>
        /// Gets the word offset the text caret resides.
        /// </summary>
        public int WordOffset
        {
            get
            {
                if (CodeEditorView == null) { return -1; }
                var word = CodeEditorView.WrappedItem.GetWordAtOffset(CodeEditorView.Offset);
                // The word start is the caret offset minus the word length, which assumes the
                // caret sits at the word's end.
                return CodeEditorView.Offset - word.Length;
            }
        }

        /// <summary>
        /// Instantiate a new empty <see cref="CodeAstView"/>.
        /// </summary>
        public CodeAstView()
        {
            m_Document = new TextDocument();
        }

        /// <summary>
        /// Gets the default docking location for the current <see cref="ViewModel"/>.
        /// </summary>
        public ToolViewDock DefaultDock
        {
            get { return ToolViewDock.Left; }
        }

        /// <summary>
        /// Gets the collection of <see cref="ViewModel"/> modes that determine in which editing states this <see cref="ViewModel"/> shall be visible.
        /// </summary>
        public IEnumerable<ModeIdentity> Modes
        {
            get 
            {
                return new ModeIdentity[] { EditingModes.Default };
            }
        }

        /// <summary>
        /// Gets the name to display on the tab control.
        /// </summary>
        public string Name
        {
            get { return "AST"; }
        }

        /// <summary>
        /// Gets the ID of this view.
        /// </summary>
        public string Id
        {
            get { return "AST_DEBUG"; }
        }

        /// <summary>
        /// Like the lexer view's handler, but also refreshes the caret-dependent properties
        /// whenever the caret offset or document text changes.
        /// </summary>
        static LookupAction<CodeEditorView> action42 = ((x, args) =>
        {
            var view = GlobalContext.Container.GetExportedValues<IToolView>().OfType<CodeAstView>().First();

            if (args.NewItems != null)
            {
                var cd = args.NewItems.OfType<StDocument>().FirstOrDefault();
                if (cd != m_CurrentDocument && cd != null)
                {
                    if (view.m_Subscriptions != null)
                    {
                        view.m_Subscriptions.Dispose();
                    }

                    m_CurrentDocument = cd;
                    view.CodeEditorView = x.FirstOrDefault();
                    view.m_Subscriptions = new CompoundDisposable<IDisposable>(
                        cd.Parent.AddPropertyChangedHandler(p =>
                        {
                            // Posted to the UI context for the same reason as in the lexer view; a
                            // missing AST shows "<empty>".
                            GlobalContext.UIContext.Post(_ => { view.m_Document.Text = cd.AstRoot == null ? "<empty>" : new STNodeReuseInfoDebuggerView(cd.AstRoot).StringTree; }, null);
                        }, CompilationProperties.CompilationUnitProperty.Name),
                        view.CodeEditorView.AddPropertyChangedHandler(p =>
                        {
                            // These properties all depend on the caret offset and have no change
                            // notice of their own, so each is raised by name.
                            view.RaisePropertyChanged("EnclosingNode");
                            view.RaisePropertyChanged("EnclosingEScopes");
                            view.RaisePropertyChanged("EnclosingIScopes");
                            view.RaisePropertyChanged("PrecedingNode");
                            view.RaisePropertyChanged("PrecedingEScopes");
                            view.RaisePropertyChanged("PrecedingIScopes");
                            view.RaisePropertyChanged("NearestContexts");
                            view.RaisePropertyChanged("WordOffset");
                            view.RaisePropertyChanged("ContextOffset");
                            view.RaisePropertyChanged("Word");
                            view.RaisePropertyChanged("Context");
                        }, "Offset"),
                        view.CodeEditorView.Document.AddPropertyChangedHandler(p =>
                        {
                            view.RaisePropertyChanged("EnclosingNode");
                            view.RaisePropertyChanged("EnclosingEScopes");
                            view.RaisePropertyChanged("EnclosingIScopes");
                            view.RaisePropertyChanged("PrecedingNode");
                            view.RaisePropertyChanged("PrecedingEScopes");
                            view.RaisePropertyChanged("PrecedingIScopes");
                            view.RaisePropertyChanged("NearestContexts");
                            view.RaisePropertyChanged("WordOffset");
                            view.RaisePropertyChanged("ContextOffset");
                            view.RaisePropertyChanged("Word");
                            view.RaisePropertyChanged("Context");
                        }, nameof(TextDocument.Text))
                    );
                }
            }
        });
    }

    /// <summary>
    /// Represents a ST code language folding strategy.
    /// </summary>
    partial class StLanguageFoldingStrategy
    {
        /// <summary>
        /// Create <see cref="NewFolding"/> for the given ST language document.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="astRoot"></param>
        /// <param name="firstErrorOffset"></param>
        /// <returns></returns>
        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, STNode astRoot, out int firstErrorOffset)
        {
            // Error offset is always -1, so the folding manager is never told of an error
            // position.
            firstErrorOffset = -1;//no op

            return CreateNewFoldings(document, astRoot);
        }

        /// <summary>
        /// Create <see cref="NewFolding"/> for the given ST language document.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="astRoot"></param>
        /// <returns></returns>
        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, STNode astRoot)
        {
            var foldings = new List<NewFolding>();

            WalkTree(astRoot, document, ref foldings);

            // Foldings are sorted by start offset because the folding manager expects them in that
            // order.
            return foldings.OrderBy(x => x.StartOffset);
        }

        /// <summary>
        /// Update folding status from the given document.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="document"></param>
        /// <param name="astRoot"></param>
        public void UpdateFoldings(FoldingManager manager, TextDocument document, STNode astRoot)
        {
            try
            {
                var newFoldings = CreateNewFoldings(document, astRoot, out int firstErrorOffset);
                // Any failure while walking the tree or updating is swallowed, so the previous
                // foldings stay in place.
                manager.UpdateFoldings(newFoldings, firstErrorOffset);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clear all folding block for the given document.
        /// </summary>
        /// <param name="manager"></param>
        public void ClearFolding(FoldingManager manager)
        {
            try
            {
                // Passing no foldings removes all existing ones.
                manager.UpdateFoldings(new NewFolding[] { }, 0);
            }
            catch (Exception)
            {
                // Avoiding NPE
            }
        }
    }

    /// <summary>
    /// A <see cref="IBackgroundRenderer"/> for error generation at caret when <see cref="ViewModelBase.IsActive"/> is set to true.
    /// </summary>
    sealed public class ErrorHighlightGenerator : ITextViewConnect, IBackgroundRenderer, IDisposable
    {
        IDisposable m_Subscription;

        bool m_Disposed;
        StDocument m_Document;
        CodeEditorView m_DocumentView;
        DispatcherTimer m_Timer;
        public static readonly Brush DefaultTextBrush = Brushes.Red;
        private static Brush textBrush = DefaultTextBrush;

        public ErrorHighlightGenerator(CodeEditorView docview)
        {
            m_Document = docview.WrappedItem;
            m_DocumentView = docview;
        }

        /// <summary>
        /// The tick handler is attached only when the timer is first made; later calls, such as the
        /// one passing null, just start or stop the existing timer.
        /// </summary>
        void UpdateTimer(EventHandler action)
        {
            if (m_Timer == null)
            {
                m_Timer = new DispatcherTimer();
                m_Timer.Tick += action;
                // Redraws every two seconds so error marks follow the error list without a redraw
                // on each edit.
                m_Timer.Interval = TimeSpan.FromSeconds(2);
            }

            // The timer runs only while the editor view is active and the default editing mode is
            // current; otherwise it is stopped so hidden editors stop redrawing.
            if (m_DocumentView.IsActive && EditingModes.Default.IsCurrent())
            {
                m_Timer.Start();
            }
            else if (m_Timer != null)
            {
                m_Timer.Stop();
            }
        }

        /// <inherited/>
        public void AddToTextView(TextView textView)
        {
            UpdateTimer((s, args) =>
            {
                // Redraws at Loaded priority so the error marks are repainted after layout work
                // queued at higher priority.
                textView.Redraw(DispatcherPriority.Loaded);
            });

            // Watches IsActive so the timer starts and stops as the editor gains or loses
            // activity.
            m_Subscription = new[] {
                m_DocumentView.AddPropertyChangedHandler(documentView => 
                {
                    UpdateTimer(null);
                }, "IsActive")
            }.ToDisposable();
        }

        /// <inherited/>
        public void RemoveFromTextView(TextView textView)
        {
        }

        /// <inherited/>
        public void Dispose()
        {
            // A second Dispose does nothing, so the subscription and timer are released only once.
            if (m_Disposed) { return; }

            m_Disposed = true;

            if (m_Subscription != null)
            {
                m_Subscription.Dispose();
            }
            m_Subscription = null;

            m_Document = null;

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
        }

        /// <inherited/>
        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            // Draw reads m_Document, which Dispose sets to null; the renderer must be removed from
            // the view before it is disposed.
            foreach (TextAnchor anchor in m_Document.Errors)
            {
                // Anchors whose text was deleted no longer point at a valid place and are skipped.
                if (anchor.IsDeleted) { continue; }

                // It is one of the errors from the generation.
                var visualLine = textView.GetVisualLine(anchor.Line);
                // GetVisualLine returns null for lines not currently built, such as lines scrolled
                // out of view, so their errors are not drawn.
                if (visualLine != null)
                {
                    int visualColumn = 0;
                    if (textView.Options.ShowSpaces || textView.Options.ShowTabs)
                    {
                        // With spaces or tabs shown, some visual elements differ in length from
                        // the text they stand for; only elements whose document and visual lengths
                        // match count toward the anchor column. The loop stops at the end of the
                        // line's elements if the column runs past them.
                        for (int j = anchor.Column; visualColumn < visualLine.Elements.Count && j > 0; visualColumn++)
                        {
                            if (visualLine.Elements[visualColumn].DocumentLength == visualLine.Elements[visualColumn].VisualLength)
                            {
                                j--;
                            }
                        }
                    }
                    else
                    {
                        // Without visible whitespace marks, document columns map one to one onto
                        // visual columns.
                        visualColumn = anchor.Column;
                    }

                    // GetVisualPosition gives document coordinates; subtracting the scroll offsets
                    // turns them into view coordinates for drawing.
                    var visualStartPos = visualLine.GetVisualPosition(visualColumn, VisualYPosition.LineBottom) - new Vector(textView.HorizontalOffset, textView.VerticalOffset);
                    // Draws a short red mark, 5 units wide and 2 thick, under the error start
                    // instead of underlining the whole span.
                    drawingContext.DrawLine(new Pen(Brushes.Red, 2), visualStartPos, visualStartPos + new Vector(5, 0));
                }
            }
        }

        /// <inherited/>
        public KnownLayer Layer
        {
            get { return KnownLayer.Background; }
        }
    }
}
