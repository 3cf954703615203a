/*
 * Backs an editor dialog for a parser template: it holds the edited text document, one editor view
 * per processor type, and the diagnostics, commands and folding that the active view supplies. On
 * each text change the document's text, up to 500000 characters, is copied into a pooled char
 * buffer. A UTF-8 copy of that buffer is made lazily when bytes are asked for, and is marked stale
 * again on the next copy. Switching the processor type stores the outgoing view in a cache, so
 * switching back reuses it. A background renderer underlines the view's error segments and redraws
 * every two seconds while the dialog is active. The result object asks the current view for the
 * template only on its first property read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Windows.Input;
using RALROVO.Core.JPath.Utility;
using System.Buffers;
using Action = System.Action;
using RALROVO.ApplicationModel;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// Draws a dashed red underline beneath each error segment that the dialog reports, as a
    /// background layer of an AvalonEdit text view.
    /// </summary>
    public class ErrorHighlightGenerator : ITextViewConnect, IBackgroundRenderer, IDisposable
    {
        /// <summary>
        /// Freezing makes the shared pen unmodifiable, so every instance can use it. WPF dash
        /// lengths are multiples of pen thickness, so at 1.5 thickness the pattern gives 0.75-unit
        /// dashes and 3-unit gaps.
        /// </summary>
        static ErrorHighlightGenerator()
        {
            m_LinePen = new Pen(Brushes.Red, 1.5);
            m_LinePen.DashStyle = new DashStyle(new double[] { 0.5, 2 }, 0);
            m_LinePen.Freeze();
        }
        public ErrorHighlightGenerator(MqttParserEditorDialog dialog)
        {
            m_Dialog = dialog;
        }
        /// <summary>
        /// The timer is created on the first call only, so only the handler passed then is
        /// attached. Later calls pass null and only start or stop the timer to follow the dialog's
        /// IsActive state.
        /// </summary>
        private void UpdateTimer(EventHandler action)
        {
            if (m_Timer == null)
            {
                m_Timer = new System.Windows.Threading.DispatcherTimer();
                m_Timer.Tick += action;
                m_Timer.Interval = TimeSpan.FromSeconds(2);
            }
            if (m_Dialog.IsActive)
            {
                m_Timer.Start();
            }
            else
            {
                m_Timer.Stop();
            }
        }
        /// <summary>
        /// Error segments can change without any edit, so the periodic tick forces a redraw and
        /// Draw runs again. The IsActive subscription stops the ticks while the dialog is inactive
        /// and restarts them when it becomes active again.
        /// </summary>
        public void AddToTextView(TextView textView)
        {
            UpdateTimer((s, args) =>
            {
                textView.Redraw(System.Windows.Threading.DispatcherPriority.Loaded);
            });
            m_Subscription = m_Dialog.AddPropertyChangedHandler(p =>
            {
                UpdateTimer(null);
            }, "IsActive");
        }

        /// <summary>
        /// Only the IsActive subscription is released here; the timer is stopped in Dispose.
        /// </summary>
        public void RemoveFromTextView(TextView textView)
        {
            m_Subscription?.Dispose();
        }

        /// <summary>
        /// The flag makes repeated calls no-ops, and the dialog reference is dropped so the
        /// renderer does not keep it alive.
        /// </summary>
        public void Dispose()
        {
            if (m_Disposed)
                return;

            m_Disposed = true;
            m_Subscription?.Dispose();
            m_Subscription = null;
            m_Dialog = null;
            m_Timer?.Stop();
            m_Timer = null;
        }

        /// <summary>
        /// GetRectsForSegment yields one rectangle per visual line the segment covers, so an error
        /// that spans two lines gets two separate underlines. Each underline runs along the bottom
        /// edge of its rectangle, for the rectangle's full width.
        /// </summary>
        public void Draw(TextView textView, System.Windows.Media.DrawingContext drawingContext)
        {
            var errors = m_Dialog.GetErrorSegments();
            foreach (var error in errors)
            {
                foreach (var rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, error))
                {
                    drawingContext.DrawLine(m_LinePen, rect.BottomLeft, rect.BottomLeft + new System.Windows.Vector(rect.Width, 0));
                }
            }
        }

        /// <summary>
        /// The background layer is drawn before the text, so the underline never covers the glyphs.
        /// </summary>
        public KnownLayer Layer => KnownLayer.Background;
        private IDisposable m_Subscription;
        private bool m_Disposed;
        private static Pen m_LinePen;
        private MqttParserEditorDialog m_Dialog;
        private System.Windows.Threading.DispatcherTimer m_Timer;
    }

    /// <summary>
    /// Dialog logic for editing a processor template, exposing document, view, highlighting and
    /// message properties for binding.
    /// </summary>
    public class MqttParserEditorDialog : DialogLogicBase<MqttParserEditorDialogResult>, ICommandable, IGuiContextProvider, IActivable, ILocallyCommandable
    {
        /// <summary>
        /// Upper bound on characters copied for preview and parsing; a 600000-character document
        /// only has its first 500000 characters in the buffers.
        /// </summary>
        public const int MaxDocumentPreviewSize = 500000;

        public TextDocument Document { get; private set; }
        public Item Group { get; private set; }
        public Item[] DataPoints { get; private set; }

        public ProcessorType ProcessorType
        {
            get { return m_ProcessorType; }
            set { ChangeProperty(ref m_ProcessorType, value, nameof(ProcessorType)); }
        }

        public IObservableList<ProcessorType> ProcessorTypes => m_ProcessorTypes;

        public IMqttParserEditorView ProcessorView
        {
            get { return m_ProcessorView; }
            set { ChangeProperty(ref m_ProcessorView, value, nameof(ProcessorView)); }
        }

        public ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition HighlightingDefinition
        {
            get { return m_HighlightingDefinition; }
            set { ChangeProperty(ref m_HighlightingDefinition, value, nameof(HighlightingDefinition)); }
        }

        /// <summary>
        /// Rented from ArrayPool&lt;char&gt;, so it may be longer than the text; m_DocumentLength
        /// holds the count of valid characters.
        /// </summary>
        private char[] m_DocumentBuffer;
        private byte[] m_Utf8Buffer;
        private int m_DocumentLength;
        /// <summary>
        /// -1 marks the UTF-8 copy as stale; any other value is the valid byte count in
        /// m_Utf8Buffer.
        /// </summary>
        private int m_ByteDocumentLength;
        private FoldingManager m_FoldingManager;


        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { ChangeProperty(ref m_ErrorMessage, value, nameof(ErrorMessage)); }
        }

        public string WarningMessage
        {
            get { return m_WarningMessage; }
            set { ChangeProperty(ref m_WarningMessage, value, nameof(WarningMessage)); }
        }

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { ChangeProperty(ref m_HintMessage, value, nameof(HintMessage)); }
        }

        public int CaretOffset
        {
            get { return m_CaretOffset; }
            set { ChangeProperty(ref m_CaretOffset, value, nameof(CaretOffset)); }
        }

        /// <summary>
        /// Show/hide control characters.
        /// </summary>
        public bool ShowAllCharacters
        {
            get { return m_ShowAllCharacters; }
            set { ChangeProperty(ref m_ShowAllCharacters, value, nameof(ShowAllCharacters)); }
        }

        public bool HasTrailingEmptyChar
        {
            get { return m_HasTrailingChars; }
            set
            {
                ChangeProperty(ref m_HasTrailingChars, value, nameof(HasTrailingEmptyChar));
            }
        }

        public TextEditorOptions TextEditorOptions { get; private set; }

        /// <summary>
        /// Count of commands the dialog itself owns; every entry after this index in CommandList
        /// belongs to the current view.
        /// </summary>
        private int m_LocalCommandCount;

        /// <summary>
        /// Commands are set up before any view is assigned, so the local command count excludes
        /// view commands. The processor type is written to its field directly because the
        /// ProcessorType change handlers use m_CachedViews, which is still null at this point.
        /// </summary>
        public MqttParserEditorDialog(IProcessorTemplate template, Item group, Item[] dataPoints)
        {
            Item device = group.ParentsFirstOrDefault("device");
            m_NamesInScope = SolutionRules.GetNamesInScope(device, dataPoints, "datapoint", StringComparer.InvariantCultureIgnoreCase);

            Group = group;
            DataPoints = dataPoints;

            InitializeCommands();
            TextEditorOptions = new TextEditorOptions()
            {
                EnableHyperlinks = false,
                EnableEmailHyperlinks = false,
                ConvertTabsToSpaces = false
            };

            // Raising the change pushes the current flag (false by default) into the four
            // whitespace display options.
            OnPropertyChanged(nameof(ShowAllCharacters));

            if (template == null)
            {
                // When no template is given, a null group or any group that is not a text group
                // gets a JPath template; text groups get a text formatter template.
                if (group == null || DataPointProperties.GroupTypeProperty.Get(group) != GroupTypeEnum.GroupText)
                    template = new SimpleJPathTemplate();
                else
                    template = new SimpleTextTemplate();
            }

            switch (template)
            {
                case SimpleJPathTemplate jpathTemplate:
                    m_ProcessorType = ProcessorType.SimpleJPath;
                    // Assigning through the property runs the ProcessorView handlers
                    // (highlighting, commands, context list, OnTextChanged) while Document is
                    // still null, so the buffer ends up empty at this stage.
                    ProcessorView = new SimpleJPathParserEditorView(jpathTemplate, this);
                    break;
                case SimpleTextTemplate formatterTemplate:
                    m_ProcessorType = ProcessorType.TextFormatter;
                    ProcessorView = new TextFormatterEditorView(formatterTemplate, this);
                    break;
                default:
                    throw new NotImplementedException(template?.GetType()?.ToString());
            }

            m_PreviousType = m_ProcessorType;
            // The document comes from the template when it has one; otherwise editing starts from
            // an empty document.
            if (!ProcessorView.ParserTemplate.TryGetDocument(out var document))
                document = new TextDocument();

            Document = document;
            Result = new MqttParserEditorDialogResult(this);

            // The first fill from the real document, so the view and the trailing-character flag
            // see the initial text.
            OnTextChanged();
            m_CachedViews = new Dictionary<ProcessorType, IMqttParserEditorView>();
        }

        /// <summary>
        /// Runs before the backing field changes, so ProcessorType and ProcessorView still return
        /// the outgoing values. On a type change, the outgoing view is cached under the outgoing
        /// type. For example, going from SimpleJPath to TextFormatter stores the JPath view under
        /// SimpleJPath. A different view cached earlier under that key is disposed before it is
        /// replaced.
        /// </summary>
        protected override void OnPropertyChanging(string propertyName)
        {
            base.OnPropertyChanging(propertyName);

            switch (propertyName)
            {
                case nameof(ProcessorView):
                    if (ProcessorView != null)
                        ContextsList.Remove(ProcessorView);
                    break;
                case nameof(ProcessorType):
                    var previousType = ProcessorType;
                    var previousView = ProcessorView;
                    if (m_CachedViews.TryGetValue(previousType, out var cachedView) && !ReferenceEquals(cachedView, previousView))
                        cachedView.Dispose();
                    m_CachedViews[previousType] = previousView;
                    break;
            }
        }

        /// <summary>
        /// A type change takes the cached view for the new type, or creates one with an empty
        /// template. Assigning it to ProcessorView then cascades into the ProcessorView branch. A
        /// newly created view only enters the cache when the type is switched away from it.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(ProcessorView):
                    HighlightingDefinition = ProcessorView?.CreateHighlightingDefinition();
                    AppendEvaluatorCommands(ProcessorView?.Commands);

                    if (ProcessorView != null)
                    {
                        ContextsList.Add(ProcessorView);
                        OnTextChanged();
                    }

                    break;
                case nameof(ProcessorType):
                    var processorType = ProcessorType;
                    if (!m_CachedViews.TryGetValue(processorType, out var cachedView))
                    {
                        cachedView = processorType switch
                        {
                            ProcessorType.SimpleJPath => new SimpleJPathParserEditorView(new SimpleJPathTemplate(), this),
                            ProcessorType.TextFormatter => new TextFormatterEditorView(new SimpleTextTemplate(), this),
                            _ => throw new NotImplementedException(propertyName.ToString())
                        };
                    }
                    ProcessorView = cachedView;
                    break;
                case nameof(ShowAllCharacters):
                    // All four whitespace markers follow the single ShowAllCharacters flag.
                    TextEditorOptions.ShowEndOfLine =
                    TextEditorOptions.ShowSpaces =
                    TextEditorOptions.ShowTabs =
                    TextEditorOptions.ShowBoxForControlCharacters = ShowAllCharacters;
                    break;
            }
        }

        /// <summary>
        /// Registers the refresh command, which re-runs the view's results and is enabled only
        /// while a view is present.
        /// </summary>
        private void InitializeCommands()
        {
            CommandList.AddRange(
                new RoutedCommandModel<object>(BaseCommands.Refresh, (object parameter) =>
                {
                    ProcessorView?.RefreshResults();
                }, (object parameter) =>
                {
                    return ProcessorView != null;
                })
            );

            m_LocalCommandCount = CommandList.Count;
        }

        /// <summary>
        /// Trims from the end down to the local count, so the previous view's commands are replaced
        /// rather than accumulated; a null list leaves only the dialog's own commands.
        /// </summary>
        private void AppendEvaluatorCommands(IReadOnlyList<ICommand> commands)
        {
            while (CommandList.Count > m_LocalCommandCount)
                CommandList.RemoveAt(CommandList.Count - 1);

            if (commands != null)
                CommandList.AddRange(commands);
        }

        /// <summary>
        /// The char buffer is encoded to UTF-8 only when the byte length is -1. Later calls return
        /// the cached bytes until the text is copied again. For example, the single character "é"
        /// gives 2 bytes. The returned span points into a pooled array and is valid only until the
        /// next buffer update.
        /// </summary>
        internal ReadOnlySpan<byte> EnsureByteBuffer()
        {
            int textLength = Document?.TextLength ?? 0;
            var chars = m_DocumentBuffer.AsSpan(0, Math.Min(textLength, MaxDocumentPreviewSize));

            ReadOnlySpan<byte> bytes;
            if (m_ByteDocumentLength == -1)
            {
                bytes = UTF8Helpers.ConvertToBytes(chars, ref m_Utf8Buffer, ArrayPool<byte>.Shared);
                m_ByteDocumentLength = bytes.Length;
            }
            else
            {
                bytes = m_Utf8Buffer.AsSpan(0, m_ByteDocumentLength);
            }

            return bytes;
        }


        /// <summary>
        /// Folding is recomputed at once, so the editor shows folds for the text already loaded.
        /// </summary>
        internal void RegisterFoldingManager(FoldingManager foldingManager)
        {
            m_FoldingManager = foldingManager;
            UpdateFoldings();
        }

        internal void ClearFolding()
        {
            // An empty folding list removes all folds, and -1 as first error offset means no error
            // position.
            m_FoldingManager?.UpdateFoldings(Array.Empty<NewFolding>(), -1);
        }

        private void UpdateFoldings()
        {
            if (m_FoldingManager == null)
                return;

            // Without a view every fold is cleared; otherwise the view builds the folds from its
            // own parse.
            var folds = ProcessorView;
            if (folds == null)
                m_FoldingManager.UpdateFoldings(Array.Empty<NewFolding>(), -1);
            else
                folds.UpdateFoldings(m_FoldingManager);
        }

        internal void UpdatePosition(int line, int offset)
        {
            // Only the offset is kept; the line argument is not stored.
            CaretOffset = offset;
        }

        /// <summary>
        /// While the byte copy is stale, the existing char buffer is returned as it is. Otherwise
        /// the document is copied again first, and that copy also marks the byte copy stale.
        /// </summary>
        internal Memory<char> EnsureCharBuffer()
        {
            int textLength = Document?.TextLength ?? 0;
            if (m_ByteDocumentLength == -1)
                return m_DocumentBuffer.AsMemory(0, Math.Min(textLength, MaxDocumentPreviewSize));

            var document = Document;
            UpdateCharBuffer(document);
            return m_DocumentBuffer.AsMemory(0, Math.Min(textLength, MaxDocumentPreviewSize));
        }
        /// <summary>
        /// The buffer is refreshed before the trailing check and the view notification, so both see
        /// the current text. For a document over the limit, the checked character is the last
        /// copied one, not the document's true end.
        /// </summary>
        internal void OnTextChanged()
        {
            var document = Document;

            UpdateCharBuffer(document);
            HasTrailingEmptyChar = m_DocumentLength > 0 && IsEmptyChar(m_DocumentBuffer[m_DocumentLength - 1]);

            ProcessorView?.OnTextChanged();
            UpdateFoldings();
        }

        /// <summary>
        /// Zero-width space is added because char.IsWhiteSpace does not count U+200B, yet it is
        /// invisible in the editor.
        /// </summary>
        private static bool IsEmptyChar(char ch)
        {
            if (char.IsWhiteSpace(ch) || char.IsControl(ch))
                return true;

            switch (ch)
            {
                case '\u200B':
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// The current buffer is reused when it is large enough. Otherwise it goes back to the pool
        /// and a new one is rented, which may be longer than requested. A new array invalidates the
        /// UTF-8 copy.
        /// </summary>
        private char[] EnsureBuffer(int minimumTextLength)
        {
            if (m_DocumentBuffer != null)
            {
                if (m_DocumentBuffer.Length >= minimumTextLength)
                    return m_DocumentBuffer;

                ArrayPool<char>.Shared.Return(m_DocumentBuffer);
            }

            m_DocumentBuffer = ArrayPool<char>.Shared.Rent(minimumTextLength);
            this.m_ByteDocumentLength = -1;
            return m_DocumentBuffer;
        }
        /// <summary>
        /// With a null document only an empty-capable buffer is ensured. Otherwise up to the capped
        /// length is copied through PeekBuffers with MeasureAndCopy, and the state's TextOffset
        /// after the copy gives the number of characters actually written.
        /// </summary>
        private void UpdateCharBuffer(TextDocument document)
        {
            if (document == null)
            {
                EnsureBuffer(0);
                m_ByteDocumentLength = -1;
                return;
            }

            int documentLength = document.TextLength;
            if (documentLength > MaxDocumentPreviewSize)
                documentLength = MaxDocumentPreviewSize;

            var buffer = EnsureBuffer(documentLength);
            m_ByteDocumentLength = -1;
            BufferPeeker peeker;
            ICSharpCode.AvalonEdit.Document.TextDocumentPeekers.MeasureCopyState measureCopyState;
            measureCopyState = new ICSharpCode.AvalonEdit.Document.TextDocumentPeekers.MeasureCopyState()
            {
                MaxCopyLength = documentLength,
                TextBuffer = buffer
            };

            peeker = ICSharpCode.AvalonEdit.Document.TextDocumentPeekers.MeasureAndCopy;
            document.PeekBuffers(peeker, measureCopyState);
            m_DocumentLength = measureCopyState.TextOffset;
        }

        /// <summary>
        /// Searches the embedded resources of the SolutionDocument assembly for a name ending in
        /// "{key}_{theme}.xshd", ignoring case. For example, key "Json" with theme "Dark" matches a
        /// resource ending "Json_Dark.xshd". Without a match it falls back to AvalonEdit's built-in
        /// definition of that key, and a null key gives null.
        /// </summary>
        public static IHighlightingDefinition LoadHighlightingDefinition(string highlightKey, string currentThemeName)
        {
            if (highlightKey == null)
                return null;

            var executingAssembly = typeof(RALROVO.ApplicationModel.Infrastructure.Document.SolutionDocument).Assembly;
            var resourceName = executingAssembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(String.Format("{0}_{1}.xshd", highlightKey, currentThemeName), StringComparison.InvariantCultureIgnoreCase));
            if (resourceName != null)
            {
                //load the AvalonEdit xshd highlighting
                using (var xshd = XmlReader.Create(executingAssembly.GetManifestResourceStream(resourceName)))
                {
                    return HighlightingLoader.Load(xshd, HighlightingManager.Instance);
                }
            }
            else
            {
                //fallback to builtin themes
                return HighlightingManager.Instance.GetDefinition(highlightKey);
            }
        }

        internal void SetResult(bool hasResult, string errorMessage, string warningMessage)
        {
            // The trailing-character warning is added when the view asks for the check or when
            // there is no view at all. It comes first, and any existing warning follows on a new
            // line after CRLF.
            if (HasTrailingEmptyChar && (ProcessorView?.CheckEmptyTrailingCharacters ?? true))
                warningMessage = GT._("Template has empty trailing characters") + (!string.IsNullOrWhiteSpace(warningMessage) ? "\r\n" + warningMessage : null);

            this.ErrorMessage = errorMessage;
            this.WarningMessage = warningMessage;
            this.HasResult = hasResult;
        }

        /// <summary>
        /// A selected item of type T wins. Otherwise the first filtered item whose name matches the
        /// filter text is taken, and with no filter text the result is default.
        /// </summary>
        public static T FindSelectedView<T>(ISelectorView<T> selector)
        {
            if (selector.SelectedItem is T result)
                return result;

            var variableName = selector.FilterText;
            if (!String.IsNullOrEmpty(variableName))
                return selector.FilteredItems.FirstOrDefault(v => selector.CompareName(v, variableName, true));

            return default(T);
        }

        /// <summary>
        /// Two passes so a full-name match anywhere in the type list takes precedence over a
        /// short-name match that appears earlier.
        /// </summary>
        public static LibraryElementReference FindType(string typeString)
        {
            var typeNameSpan = typeString.AsSpan();

            foreach (RALROVO.SharkPLC.Compiler.STLib.Type type in TypeManager.Current.Types)
            {
                if (type.FullNameIdentifier.CanonicalEquals(typeNameSpan))
                    return type.GetRef();
            }

            foreach (RALROVO.SharkPLC.Compiler.STLib.Type type in TypeManager.Current.Types)
            {
                if (type.NameIdentifier.CanonicalEquals(typeNameSpan))
                    return type.GetRef();
            }

            return null;
        }

        /// <summary>
        /// Each cached view is disposed. Interlocked.Exchange clears each buffer field before its
        /// array goes back to the pool, so a second call finds null and returns nothing twice.
        /// </summary>
        protected override void OnDisposing()
        {
            base.OnDisposing();

            foreach (var cachedView in m_CachedViews.Values)
                cachedView.Dispose();

            var buffer = System.Threading.Interlocked.Exchange(ref m_DocumentBuffer, null);
            if (buffer != null)
                ArrayPool<char>.Shared.Return(buffer);

            var utf8Buffer = System.Threading.Interlocked.Exchange(ref m_Utf8Buffer, null);
            if (utf8Buffer != null)
                ArrayPool<byte>.Shared.Return(utf8Buffer);

            TextEditor = null;
        }

        public TextView TextView => TextArea.TextView;
        public TextArea TextArea => TextEditor?.TextArea;
        public TextEditor TextEditor { get; private set; }
        /// <summary>
        /// Called by the view side to attach the editor; OnDisposing sets it back to null.
        /// </summary>
        internal void SetTextEditor(TextEditor textEditor)
        {
            this.TextEditor = textEditor;
        }
        /// <summary>
        /// The fixed set of types offered for selection, shared by all dialogs.
        /// </summary>
        private static readonly DummyObservable<ProcessorType> m_ProcessorTypes = DummyObservable<ProcessorType>.Create(new[] { ProcessorType.SimpleJPath, ProcessorType.TextFormatter });
        private int m_CaretOffset;

        /// <summary>
        /// An empty array when no view is set, so the renderer can always iterate the result.
        /// </summary>
        public ISegment[] GetErrorSegments()
        {
            return m_ProcessorView?.GetErrorSegments() ?? Array.Empty<ISegment>();
        }

        /// <summary>
        /// Tries the desired name first, then appends the counter formatted with DuplicitFormat,
        /// starting at 0 and increasing by one. It stops at the first candidate found neither in
        /// the parent scope nor among the local names.
        /// </summary>
        public string DetermineNonCollidingNewName(string desiredName, IEnumerable<string> localNames)
        {
            var localSet = new HashSet<string>(localNames);

            int counter = 0;
            string result = desiredName;
            while (m_NamesInScope.Contains(result) || localSet.Contains(result))
            {
                result = desiredName + SH.Format(SolutionRules.DuplicitFormat, counter);
                ++counter;
            }

            return result;
        }

        /// <summary>
        /// Checks only the names collected from the device scope at construction, not local names.
        /// </summary>
        public bool IsNameInParentScope(string value) => m_NamesInScope.Contains(value);

        /// <summary>
        /// Global namespace, what can't be redefined.
        /// </summary>
        public HashSet<string> NamesInScope => m_NamesInScope;

        private IMqttParserEditorView m_ProcessorView;
        private ProcessorType m_ProcessorType;
        private IHighlightingDefinition m_HighlightingDefinition;
        private string m_ErrorMessage;
        private string m_WarningMessage;
        private string m_HintMessage;
        private ProcessorType m_PreviousType;
        private Dictionary<ProcessorType, IMqttParserEditorView> m_CachedViews;
        private HashSet<string> m_NamesInScope;
        private bool m_HasTrailingChars;
        private bool m_ShowAllCharacters;
    }

    /// <summary>
    /// Holds the dialog's outcome, built from the owner's view on first read of any property.
    /// </summary>
    public class MqttParserEditorDialogResult
    {
        public IProcessorTemplate Template
        {
            get
            {
                EnsureResult();
                return m_Template;
            }
        }

        public FactoryPrototype[] NewDataPoints
        {
            get
            {
                EnsureResult();
                return m_NewDataPoints;
            }
        }

        public FactoryPrototypeSetter[][] NewDataPointParametersPoints
        {
            get
            {
                EnsureResult();
                return m_NewDataPointParameters;
            }
        }

        /// <summary>
        /// The owner is swapped out for null, so only the first caller that takes it builds the
        /// template and data point lists. Every later read returns the stored values without
        /// consulting the dialog.
        /// </summary>
        private void EnsureResult()
        {
            var owner = System.Threading.Interlocked.Exchange(ref m_Owner, null);
            if (owner != null)
                m_Template = owner.ProcessorView.CreateResult(out m_NewDataPoints, out m_NewDataPointParameters);
        }

        public MqttParserEditorDialogResult(MqttParserEditorDialog owner)
        {
            this.m_Owner = owner;
        }

        private MqttParserEditorDialog m_Owner;
        private IProcessorTemplate m_Template;
        private FactoryPrototype[] m_NewDataPoints;
        private FactoryPrototypeSetter[][] m_NewDataPointParameters;
    }
}
