/*
 * Backs an editor dialog for a processor template. The template text lives in an AvalonEdit
 * TextDocument, and a processor-specific view is chosen for it: simple JPath or text formatter.
 * Switching ProcessorType parks the outgoing view in a cache per type and restores or creates the
 * view for the new type, which re-wires highlighting, commands and foldings. Each text change
 * copies at most MaxDocumentPreviewSize characters into a pooled char buffer; a pooled UTF-8 copy
 * is encoded on demand. ProcessorTemplateEditorResult asks the active view to build the final
 * template the first time any of its values is read.
 */
using RALROVO.SharkPLC.Compiler.Utilities; // CanonicalEquals
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using System.Xml;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.JPath.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Rendering;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class ProcessorTemplateEditorDialog : DialogLogicBase<ProcessorTemplateEditorResult>
    {
        /// <summary>
        /// Max buffer for document preview.
        /// </summary>
        public const int MaxDocumentPreviewSize = 500_000;

        /// <summary>
        /// The edited text. It is taken from the template when the view's ParserTemplate can supply
        /// one, otherwise it starts as a new empty document.
        /// </summary>
        public TextDocument Document { get; private set; }
        /// <summary>
        /// Pooled copy of the document text, capped at MaxDocumentPreviewSize characters. The array
        /// may be longer than the text it holds.
        /// </summary>
        private char[] m_DocumentBuffer;
        /// <summary>
        /// Pooled UTF-8 encoding of the char buffer, filled lazily by EnsureByteBuffer.
        /// </summary>
        private byte[] m_Utf8Buffer;
        /// <summary>
        /// Number of characters actually copied into m_DocumentBuffer by the last UpdateCharBuffer.
        /// </summary>
        private int m_DocumentLength;
        /// <summary>
        /// Valid byte count in m_Utf8Buffer, or -1 when the UTF-8 copy is stale and must be
        /// re-encoded.
        /// </summary>
        private int m_ByteDocumentLength;

        private FoldingManager m_FoldingManager;

        private IProcessorTemplateEditorView m_ProcessorView;
        private ProcessorType m_ProcessorType;
        private IHighlightingDefinition m_HighlightingDefinition;

        public Item Group { get; private set; }
        public Item[] DataPoints { get; private set; }

        public ProcessorType ProcessorType
        {
            get { return m_ProcessorType; }
            set { ChangeProperty(ref m_ProcessorType, value); }
        }

        private static readonly DummyObservable<ProcessorType> m_ProcessorTypes = DummyObservable<ProcessorType>.Create(
            new[]
            {
                ProcessorType.SimpleJPath,
                ProcessorType.TextFormatter
            });

        public IObservableList<ProcessorType> ProcessorTypes
        {
            get { return m_ProcessorTypes; }
        }

        public IProcessorTemplateEditorView ProcessorView
        {
            get { return m_ProcessorView; }
            set { ChangeProperty(ref m_ProcessorView, value); }
        }

        public IHighlightingDefinition HighlightingDefinition
        {
            get { return m_HighlightingDefinition; }
            set { ChangeProperty(ref m_HighlightingDefinition, value); }
        }

        private string m_ErrorMessage;
        private string m_WarningMessage;

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { ChangeProperty(ref m_ErrorMessage, value); }
        }

        public string WarningMessage
        {
            get { return m_WarningMessage; }
            set { ChangeProperty(ref m_WarningMessage, value); }
        }

        private string m_HintMessage;

        public string HintMessage
        {
            get { return m_HintMessage; }
            set { ChangeProperty(ref m_HintMessage, value); }
        }

        private int m_CaretOffset;

        public int CaretOffset
        {
            get { return m_CaretOffset; }
            set { ChangeProperty(ref m_CaretOffset, value); }
        }

        private TextEditorOptions m_TextEditorOptions;
        /// <summary>
        /// Number of commands the dialog registers itself. Commands beyond this index belong to the
        /// current view and are replaced when the view changes.
        /// </summary>
        private int m_LocalCommandCount;
        private ProcessorType m_PreviousType;
        /// <summary>
        /// Holds the view last used for each processor type, so switching back restores its state
        /// instead of starting from an empty template.
        /// </summary>
        private Dictionary<ProcessorType, IProcessorTemplateEditorView> m_CachedViews;

        private bool m_ShowAllCharacters;
        private bool m_HasTrailingChars;
        /// <summary>
        /// Datapoint names in the device scope, compared case-insensitively
        /// (InvariantCultureIgnoreCase). It backs both the collision checks and
        /// IsNameInParentScope.
        /// </summary>
        private HashSet<string> m_NamesInScope;

        public bool ShowAllCharacters
        {
            get { return m_ShowAllCharacters; }
            set { ChangeProperty(ref m_ShowAllCharacters, value); }
        }

        public bool HasTrailingEmptyChar
        {
            get => m_HasTrailingChars;
            set => ChangeProperty(ref m_HasTrailingChars, value);
        }

        public TextEditorOptions TextEditorOptions
        {
            get => m_TextEditorOptions;
            private set => m_TextEditorOptions = value;
        }

        public HashSet<string> NamesInScope => m_NamesInScope;

        /// <summary>
        /// Create a dialog for specific item.
        /// </summary>
        public ProcessorTemplateEditorDialog(IProcessorTemplate template, Item group, Item[] dataPoints)
        {
            // Names are collected from the enclosing device so a new datapoint name can be checked
            // against its siblings, not only the group.
            var device = group.ParentsFirstOrDefault("device");
            m_NamesInScope = SolutionRules.GetNamesInScope(device, dataPoints, "datapoint", StringComparer.InvariantCultureIgnoreCase);
            Group = group;
            DataPoints = dataPoints;
            // Must run before any ProcessorView is assigned, so m_LocalCommandCount counts only
            // the dialog's own commands and the view's commands are appended after them.
            InitializeCommands();
            TextEditorOptions = new TextEditorOptions
            {
                EnableHyperlinks = false,
                EnableEmailHyperlinks = false,
                ConvertTabsToSpaces = false
            };
            // Applies the initial ShowAllCharacters value (false) to the freshly created options,
            // keeping the whitespace markers in sync with the flag.
            OnPropertyChanged(nameof(ShowAllCharacters));
            if (template == null)
            {
                // With no template given, a group of type Text gets a text formatter template and
                // every other case gets a JPath template.
                template = group != null && DataPointProperties.GroupTypeProperty.Get(group) == GroupTypeEnum.Text
                    ? new SimpleTextTemplate()
                    : (IProcessorTemplate)new SimpleJPathTemplate();
            }

            switch (template)
            {
                case SimpleJPathTemplate jPathTemplate:
                    // The field is set directly rather than through the property, so no
                    // ProcessorType change handling runs while m_CachedViews is still unassigned.
                    m_ProcessorType = ProcessorType.SimpleJPath;
                    ProcessorView = new SimpleJPathParserEditorView(jPathTemplate, this);
                    break;
                case SimpleTextTemplate textTemplate:
                    m_ProcessorType = ProcessorType.TextFormatter;
                    ProcessorView = new TextFormatterEditorView(textTemplate, this);
                    break;
                default:
                    throw new NotImplementedException(template?.GetType()?.ToString());
            }

            m_PreviousType = m_ProcessorType;

            TextDocument editedTemplate;
            if (!ProcessorView.ParserTemplate.TryGetDocument(out editedTemplate))
                editedTemplate = new TextDocument();

            Document = editedTemplate;
            // The result only keeps a reference to the dialog. The template is built later, when a
            // result property is first read.
            Result = new ProcessorTemplateEditorResult(this);
            // Document is assigned only after the view, so this call fills the buffers and
            // notifies the view with the real text.
            OnTextChanged();
            m_CachedViews = new Dictionary<ProcessorType, IProcessorTemplateEditorView>();
        }

        /// <inheritdoc />
        protected override void OnPropertyChanging(string propertyName)
        {
            base.OnPropertyChanging(propertyName);
            switch (propertyName)
            {
                // The outgoing view is taken out of ContextsList here; the incoming one is added
                // in OnPropertyChanged.
                case nameof(ProcessorView):
                    if (ProcessorView != null)
                        ContextsList.Remove(ProcessorView);
                    break;
                case nameof(ProcessorType):
                    // ProcessorType and ProcessorView are read as they currently stand, so the
                    // current view is saved under the current type. A different view already
                    // cached for that type is disposed so it is not lost undisposed.
                    var type = ProcessorType;
                    var view = ProcessorView;
                    if (m_CachedViews.TryGetValue(type, out var savedView))
                    {
                        if (savedView != view)
                            savedView.Dispose();
                    }

                    m_CachedViews[type] = view;
                    break;
            }
        }

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(ProcessorView):
                    // Each view change rebuilds highlighting, replaces the view-specific commands
                    // and re-runs text processing so the new view sees the current document.
                    HighlightingDefinition = ProcessorView?.CreateHighlightingDefinition();
                    AppendEvaluatorCommands(ProcessorView?.Commands);
                    if (ProcessorView != null)
                    {
                        ContextsList.Add(ProcessorView);
                        OnTextChanged();
                    }

                    break;
                case nameof(ProcessorType):
                    var type = ProcessorType;
                    IProcessorTemplateEditorView processorView;
                    // A type never visited before gets a view over a new empty template of that
                    // type. Otherwise the cached view and its state are reused.
                    if (!m_CachedViews.TryGetValue(type, out processorView))
                    {
                        switch (type)
                        {
                            case ProcessorType.SimpleJPath:
                                processorView = new SimpleJPathParserEditorView(new SimpleJPathTemplate(), this);
                                break;
                            case ProcessorType.TextFormatter:
                                processorView = new TextFormatterEditorView(new SimpleTextTemplate(), this);
                                break;
                            default:
                                throw new NotImplementedException(propertyName.ToString());
                        }
                    }

                    ProcessorView = processorView;

                    break;
                case nameof(ShowAllCharacters):
                    // One flag drives all four whitespace and control-character markers together.
                    TextEditorOptions.ShowEndOfLine = ShowAllCharacters;
                    TextEditorOptions.ShowSpaces = ShowAllCharacters;
                    TextEditorOptions.ShowTabs = ShowAllCharacters;
                    TextEditorOptions.ShowBoxForControlCharacters = ShowAllCharacters;
                    break;
            }
        }

        private void InitializeCommands()
        {
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(BaseCommands.Refresh,
                    parameter => { ProcessorView?.RefreshResults(); }, parameter => ProcessorView != null)
            });

            m_LocalCommandCount = CommandList.Count;
        }

        private void AppendEvaluatorCommands(IReadOnlyList<ICommand> commands)
        {
            // Trims back to the dialog's own commands before adding the new view's commands, so
            // commands from earlier views never pile up. Null commands just leaves the dialog's
            // own.
            while (CommandList.Count > m_LocalCommandCount)
                CommandList.RemoveAt(CommandList.Count - 1);

            if (commands != null)
                CommandList.AddRange(commands);
        }

        /// <summary>
        /// Returns the UTF-8 form of the char buffer, encoding only when m_ByteDocumentLength is
        /// -1. Otherwise the cached bytes are reused. For example, a two-character text "aé" needs
        /// 3 bytes.
        /// </summary>
        internal ReadOnlySpan<byte> EnsureByteBuffer()
        {
            var documentLength = Document?.TextLength ?? 0;
            var documentText = m_DocumentBuffer.AsSpan(0, Math.Min(documentLength, MaxDocumentPreviewSize));
            if (m_ByteDocumentLength == -1)
            {
                var buffer = m_Utf8Buffer;
                var minimumLength = UTF8Helpers.GetUTF8ByteCount(documentText);
                // A pooled array is replaced only when too small. The CompareExchange makes sure
                // the old array is returned to the pool once, and only if it is still the current
                // one.
                if (buffer == null || buffer.Length < minimumLength)
                {
                    if (buffer != null && Interlocked.CompareExchange(ref m_Utf8Buffer, null, buffer) == buffer)
                        ArrayPool<byte>.Shared.Return(buffer);
                    m_Utf8Buffer = buffer = ArrayPool<byte>.Shared.Rent(minimumLength);
                }

                var result = buffer.AsSpan(0, UTF8Helpers.GetUTF8Bytes(documentText, buffer));
                // Caching the length marks the bytes valid until UpdateCharBuffer or EnsureBuffer
                // resets it to -1.
                m_ByteDocumentLength = result.Length;
                return result;
            }

            return ((ReadOnlySpan<byte>) m_Utf8Buffer).Slice(0, m_ByteDocumentLength);
        }

        /// <summary>
        /// Applies foldings right away so the editor shows them without waiting for the next text
        /// change.
        /// </summary>
        internal void RegisterFoldingManager(FoldingManager foldingManager)
        {
            m_FoldingManager = foldingManager;
            UpdateFoldings();
        }

        internal void ClearFolding()
        {
            // Passing an empty list removes every folding; -1 tells AvalonEdit there is no first
            // error offset.
            m_FoldingManager?.UpdateFoldings(Array.Empty<NewFolding>(), -1);
        }

        private void UpdateFoldings()
        {
            var manager = m_FoldingManager;
            if (manager == null)
                return;

            var editView = ProcessorView;
            if (editView == null)
            {
                // Without a view there is nothing to fold, so existing foldings are cleared rather
                // than left stale.
                manager.UpdateFoldings(Array.Empty<NewFolding>(), -1);
                return;
            }

            editView.UpdateFoldings(manager);
        }

        /// <summary>
        /// Only the offset is kept; the line argument is not used.
        /// </summary>
        internal void UpdatePosition(int line, int offset)
        {
            CaretOffset = offset;
        }


        /// <summary>
        /// When the byte cache is marked valid, the char buffer is refilled from the document
        /// first, which also marks the bytes stale again. The returned slice is capped at
        /// MaxDocumentPreviewSize.
        /// </summary>
        internal Memory<char> EnsureCharBuffer()
        {
            var document = Document;
            var documentLength = document?.TextLength ?? 0;
            if (m_ByteDocumentLength == -1)
                return m_DocumentBuffer.AsMemory(0, Math.Min(documentLength, MaxDocumentPreviewSize));
            UpdateCharBuffer(document);
            return m_DocumentBuffer.AsMemory(0, Math.Min(documentLength, MaxDocumentPreviewSize));
        }

        internal void OnTextChanged()
        {
            // The buffer must be refreshed first, because the trailing-character check and the
            // view both read the copied text.
            UpdateCharBuffer(Document);
            // For example, "abc\n" ends in a whitespace character, so the flag is set. An empty
            // document never sets it.
            HasTrailingEmptyChar = m_DocumentLength > 0 && IsEmptyChar(m_DocumentBuffer[m_DocumentLength - 1]);
            ProcessorView?.OnTextChanged();
            UpdateFoldings();
        }

        private static bool IsEmptyChar(char ch)
        {
            if (char.IsWhiteSpace(ch) || char.IsControl(ch))
                return true;
            // The code point 0x200B is checked separately because char.IsWhiteSpace and
            // char.IsControl do not report it.
            if (ch == 0x200B)
                return true;
            return false;
        }

        /// <summary>
        /// Reuses the current array when it is big enough. Otherwise the old one goes back to the
        /// pool and a new one is rented, which may be larger than requested.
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
            // A new array holds none of the previous text, so the UTF-8 copy is marked stale.
            m_ByteDocumentLength = -1;
            return m_DocumentBuffer;
        }

        private void UpdateCharBuffer(TextDocument document)
        {
            // With no document, a buffer is still ensured, so later span calls have an array to
            // slice.
            if (document == null)
            {
                EnsureBuffer(0);
                m_ByteDocumentLength = -1;
                return;
            }

            var length = document.TextLength;
            // Texts over 500,000 characters are copied only up to that limit, so previews and
            // encodings see a truncated prefix.
            if (length > MaxDocumentPreviewSize)
                length = MaxDocumentPreviewSize;
            var buffer = EnsureBuffer(length);
            m_ByteDocumentLength = -1;

            var state = new TextDocumentPeekers.MeasureCopyState
            {
                MaxCopyLength = length,
                TextBuffer = buffer
            };
            document.PeekBuffers(
                TextDocumentPeekers.MeasureAndCopy,
                state
            );

            // TextOffset is the number of characters MeasureAndCopy actually wrote, which may be
            // less than the requested length.
            m_DocumentLength = state.TextOffset;
        }

        public static IHighlightingDefinition LoadHighlightingDefinition(
            string highlightKey,
            string currentThemeName)
        {
            if (highlightKey == null)
                return null;

            var assembly = typeof(SolutionDocument).Assembly;
            // Looks for a themed definition embedded in the assembly that holds SolutionDocument,
            // matching the end of the resource name without regard to case. For example, key
            // "JPath" with theme "Dark" matches a resource ending in "JPath_Dark.xshd".
            var resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(string.Format("{0}_{1}.xshd", highlightKey, currentThemeName),
                    StringComparison.InvariantCultureIgnoreCase));
            // Without a themed resource, the definition registered under the bare key in
            // AvalonEdit's HighlightingManager is used.
            if (resource == null)
                return HighlightingManager.Instance.GetDefinition(highlightKey);

            using (var xmlReader = XmlReader.Create(assembly.GetManifestResourceStream(resource)))
                return HighlightingLoader.Load(xmlReader, HighlightingManager.Instance);
        }

        internal void SetResult(bool hasResult, string errorMessage, string warningMessage)
        {
            if (HasTrailingEmptyChar)
            {
                // A missing view counts as wanting the check. The trailing-character warning goes
                // first, and any other non-blank warning follows on a new line. For example, "X"
                // becomes the trailing warning, then "\r\nX".
                if (ProcessorView?.CheckEmptyTrailingCharacters ?? true)
                    warningMessage =
                        GT._("Template has empty trailing characters") + (string.IsNullOrWhiteSpace(warningMessage)
                            ? null
                            : "\r\n" + warningMessage);
            }

            ErrorMessage = errorMessage;
            WarningMessage = warningMessage;
            // The messages are set before HasResult, so they are already in place when the result
            // state changes.
            HasResult = hasResult;
        }

        public static T FindSelectedView<T>(ISelectorView<T> selector)
        {
            // A selected item of type T wins. Otherwise the first filtered item whose name matches
            // the typed filter text is used, and default(T) is returned when there is neither.
            var selectedValue = selector.SelectedItem;
            if (selectedValue is T typedValue)
                return typedValue;

            var variableName = selector.FilterText;
            if (!string.IsNullOrEmpty(variableName))
                return selector.FilteredItems.FirstOrDefault(v => selector.CompareName(v, variableName, true));

            return default(T);
        }

        public static LibraryElementReference FindType(string typeString)
        {
            var typeSpan = typeString.AsSpan();

            // Full names are searched over all types before short names, so an exact full-name
            // match wins over a type whose short name happens to equal the string. Null is
            // returned when neither pass matches.
            foreach (var type in TypeManager.Current.Types)
            {
                if (type.FullNameIdentifier.CanonicalEquals(typeSpan))
                    return type.GetRef();
            }

            foreach (var type in TypeManager.Current.Types)
            {
                if (type.NameIdentifier.CanonicalEquals(typeSpan))
                    return type.GetRef();
            }

            return null;
        }

        protected override void OnDisposing()
        {
            base.OnDisposing();
            // Every cached view is disposed, and the active view only if it is not also in the
            // cache, so no view is disposed twice here.
            foreach (var editorView in m_CachedViews.Values)
                editorView.Dispose();
            var activeView = ProcessorView;
            if (activeView != null && !m_CachedViews.ContainsValue(activeView))
                activeView.Dispose();

            // Exchange nulls each field before its array is returned, so each pooled array goes
            // back to the ArrayPool at most once.
            var documentBuffer = Interlocked.Exchange(ref m_DocumentBuffer, null);
            if (documentBuffer != null)
                ArrayPool<char>.Shared.Return(documentBuffer);
            var utf8Buffer = Interlocked.Exchange(ref m_Utf8Buffer, null);
            if (utf8Buffer != null)
                ArrayPool<byte>.Shared.Return(utf8Buffer);
            TextEditor = null;
        }

        /// <summary>
        /// Active text view.
        /// </summary>
        public TextView TextView => TextArea.TextView;

        /// <summary>
        /// Active text area.
        /// </summary>
        public TextArea TextArea => TextEditor?.TextArea;

        /// <summary>
        /// Active editor,
        /// </summary>
        public TextEditor TextEditor { get; private set; }

        /// <summary>
        /// Called by the hosting view to attach its editor control; TextArea and TextView are
        /// reached through it.
        /// </summary>
        internal void SetTextEditor(TextEditor textEditor)
        {
            TextEditor = textEditor;
        }

        public ISegment[] GetErrorSegments()
        {
            // Yields an empty array when there is no view or the view returns null, so callers
            // never get null.
            return m_ProcessorView?.GetErrorSegments() ?? Array.Empty<ISegment>();
        }

        /// <summary>
        /// Tries desiredName, then desiredName plus the DuplicitFormat suffix for index 0, 1, 2 and
        /// so on, until the name is free. Each suffix is added to the original name, not to the
        /// previous attempt.
        /// </summary>
        public string DetermineNonCollidingNewName(string desiredName, IEnumerable<string> localNames)
        {
            int index;
            // This set uses the default string comparer, so local names must match exactly, while
            // scope names match without regard to case.
            var localNamesHash = new HashSet<string>(localNames);
            var name = desiredName;
            for (index = 0;
                 m_NamesInScope.Contains(name) || localNamesHash.Contains(name);
                 index++)
            {
                name = desiredName + SH.Format(SolutionRules.DuplicitFormat, index);
            }

            return name;
        }

        public bool IsNameInParentScope(string value)
        {
            // Case-insensitive, because of the comparer passed to GetNamesInScope in the
            // constructor.
            return m_NamesInScope.Contains(value);
        }

        public static Protocol ResolveProtocol(ProcessorTemplateEditorDialog dialog)
        {
            // Any null along the chain (dialog, group, group parameters or defining protocol)
            // falls back to DummyProtocol.Key, so the result is never null.
            Protocol protocol = dialog?.Group?.Get(DataPointProperties.GroupParameters)?.DefiningProtocol;
            if (protocol == null)
                protocol = DummyProtocol.Key;
            return protocol;
        }
    }

    /// <summary>
    /// Lazily captured outcome of the dialog. All three values are produced together from the view
    /// that is active when one is first read.
    /// </summary>
    public class ProcessorTemplateEditorResult
    {
        private ProcessorTemplateEditorDialog m_Owner;
        private IProcessorTemplate m_Template;
        private FactoryPrototype[] m_NewDataPoints;
        private FactoryPrototypeSetter[][] m_NewDataPointParameters;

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
        /// Exchange clears the owner, so CreateResult runs at most once and the dialog is released.
        /// Reads after the first return the stored values, even if the dialog changes later.
        /// </summary>
        private void EnsureResult()
        {
            var owner = Interlocked.Exchange(ref m_Owner, null);
            if (owner != null)
            {
                m_Template = owner.ProcessorView.CreateResult(out m_NewDataPoints, out m_NewDataPointParameters);
            }
        }

        public ProcessorTemplateEditorResult(ProcessorTemplateEditorDialog owner)
        {
            m_Owner = owner;
        }
    }
}
