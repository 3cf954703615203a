/*
 * Previews how a text parser expression (regex, JPath or XPath) evaluates against text the user
 * edits, and builds the dialog result from the chosen group setters and byte limit. Changing the
 * selected evaluator fetches or creates a cached evaluator view, then reloads highlighting and
 * foldings. Each text change copies at most 500,000 characters into a pooled char buffer and
 * measures the byte length, then lets the evaluator re-run and re-fold. UTF-8 bytes are encoded
 * lazily from that buffer on demand. Disposal disposes all cached views, returns both pooled
 * arrays and hands the preview document back to a static single-slot cache.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Text;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Infrastructure;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Xml;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview
{
    public class TextParserPreviewDialog : DialogLogicBase<TextParserDialogResult>, ILocallyCommandable
    {
        /// <summary>
        /// One spare TextDocument shared by all dialog instances; it is taken and returned with
        /// Interlocked so two dialogs never end up with the same document.
        /// </summary>
        private static TextDocument m_CachedDocument;

        /// <summary>
        /// Views are cached per evaluator type, so switching back to a type keeps its formula and
        /// options; every cached view is disposed in OnDisposing.
        /// </summary>
        private Dictionary<TextEvaluatorType, ITextParserEvaluatorView> m_CachedOptions;
        private IObservableList<TextEvaluatorType> m_AvailableEvaluators;
        private TextEvaluatorType m_SelectedEvaluator;
        private ITextParserEvaluatorView m_EvaluatorOptionsView;
        private FoldingManager m_FoldingManager;
        private TextDocument m_PreviewDocument;
        private IHighlightingDefinition m_HighlightingDefinition;
        private int m_ByteLength;
        private int m_ByteLimit;
        private float m_ByteLengthPct;

        /// <summary>
        /// Pooled snapshot of the document's first characters, capped at MaxDocumentPreviewSize; a
        /// rented array may be longer than requested, so only the leading part is valid.
        /// </summary>
        private char[] m_DocumentBuffer;
        private byte[] m_Utf8Buffer;
        /// <summary>
        /// -1 means the UTF-8 bytes are stale and must be re-encoded; otherwise it is the count of
        /// valid bytes at the start of m_Utf8Buffer.
        /// </summary>
        private int m_ByteDocumentLength;
        private string m_ErrorMessage;
        private string m_WarningMessage;

        private TextDocument GetCreatePreviewDocument()
        {
            // Taking the document also empties the slot, so a second dialog opened meanwhile gets
            // a new document.
            var preview = Interlocked.Exchange(ref m_CachedDocument, null);

            if (preview == null)
            {
                preview = new TextDocument();
            }

            return preview;
        }

        private void ReturnPreviewDocument(TextDocument document)
        {
            if (document != null)
            {
                // The document is stored only when the slot is empty; if another document is
                // already cached, this one is simply dropped.
                Interlocked.CompareExchange(ref m_CachedDocument, document, null);
            }
        }

        /// <summary>
        /// Text beyond this many characters is neither copied nor evaluated; a 600,000-character
        /// document is previewed from its first 500,000 characters.
        /// </summary>
        private const int MaxDocumentPreviewSize = 500_000;

        public IObservableList<TextEvaluatorType> AvailableEvaluators
        { 
            get { return m_AvailableEvaluators; }
            set { DoPropertyChange(ref m_AvailableEvaluators, nameof(AvailableEvaluators), value); }
        }

        public TextEvaluatorType SelectedEvaluator
        {
            get { return m_SelectedEvaluator; }
            set { DoPropertyChange(ref m_SelectedEvaluator, nameof(SelectedEvaluator), value); }
        }

        public ITextParserEvaluatorView EvaluatorView
        {
            get { return m_EvaluatorOptionsView; }
            set { DoPropertyChange(ref m_EvaluatorOptionsView, nameof(EvaluatorView), value); }
        }

        public TextDocument PreviewDocument
        {
            get { return m_PreviewDocument; }
            set { DoPropertyChange(ref m_PreviewDocument, nameof(PreviewDocument), value); }
        }

        /// <summary>
        /// Key used to find the highlighting definition; Regex and any unlisted type yield null,
        /// which leaves the preview without highlighting.
        /// </summary>
        public string HighlightKey
        {
            get
            {
                switch (SelectedEvaluator)
                {
                    case TextEvaluatorType.Regex:
                        return null;

                    case TextEvaluatorType.JPath:
                        return "Json";

                    case TextEvaluatorType.XPath:
                        return "XML";
                }

                return null;
            }
        }

        public int ByteLength
        {
            get { return m_ByteLength; }
            set { DoPropertyChange(ref m_ByteLength, nameof(ByteLength), value); }
        }

        public int ByteLimit
        {
            get { return m_ByteLimit; }
            set { DoPropertyChange(ref m_ByteLimit, nameof(ByteLimit), value); }
        }

        public float ByteLengthPct
        {
            get { return m_ByteLengthPct; }
            set { DoPropertyChange(ref m_ByteLengthPct, nameof(ByteLengthPct), value); }
        }

        public IHighlightingDefinition HighlightingDefinition
        {
            get { return m_HighlightingDefinition; }
            set { DoPropertyChange(ref m_HighlightingDefinition, nameof(HighlightingDefinition), value); }
        }

        public string ErrorMessage
        {
            get { return m_ErrorMessage; }
            set { DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value); }
        }

        public string WarningMessage
        {
            get { return m_WarningMessage; }
            set { DoPropertyChange(ref m_WarningMessage, nameof(WarningMessage), value); }
        }

        /// <summary>
        /// Builds a new result on every call; the ushort cast relies on the ByteLimit case in
        /// OnPropertyChanged keeping the value within 0 to 65535. One StringBuilder serves both
        /// message lists because WriteValidationResults clears it first.
        /// </summary>
        internal void SetResult(bool isValid, FactoryPrototypeSetter[] factoryPrototypeSetters, IList<ValidationResult> validationResults)
        {
            Result = new TextParserDialogResult
            {
                GroupSetters = factoryPrototypeSetters,
                ByteLimit = (ushort) ByteLimit
            };


            StringBuilder tmp = new StringBuilder();

            ErrorMessage = WriteValidationResults(tmp, validationResults, ValidationResult.Levels.Error);
            WarningMessage = WriteValidationResults(tmp, validationResults, ValidationResult.Levels.Warning);
         

            HasResult = isValid;
        }

        /// <summary>
        /// Joins the messages whose level matches exactly, in list order and separated by newlines;
        /// returns an empty string when there is none.
        /// </summary>
        private string WriteValidationResults(StringBuilder buffer, IList<ValidationResult> validationResults, ValidationResult.Levels level)
        {
            buffer.Clear();
            for (int i = 0; i < validationResults.Count; i++)
            {
                if (validationResults[i].Level == level)
                {
                    if (buffer.Length > 0)
                        buffer.AppendLine();

                    buffer.Append(validationResults[i].Message);
                }
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Distinct drops repeated evaluator types and keeps the first occurrence order. The field
        /// is written directly and the notification raised by hand so the SelectedEvaluator case
        /// runs even when selectedType equals the field's default, which is what creates the first
        /// evaluator view.
        /// </summary>
        public TextParserPreviewDialog(TextEvaluatorType[] availableEvaluators, TextEvaluatorType selectedType, ushort byteLimit)
        {
            PreviewDocument = GetCreatePreviewDocument();

            m_CachedOptions = new Dictionary<TextEvaluatorType, ITextParserEvaluatorView>();
            m_AvailableEvaluators = DummyObservable<TextEvaluatorType>.Create(availableEvaluators.Distinct().ToArray());

            m_SelectedEvaluator = selectedType;
            OnPropertyChanged(nameof(SelectedEvaluator));

            ByteLimit = byteLimit;
            // Also written directly so the result carries the limit whether or not the ByteLimit
            // case runs for this assignment.
            Result.ByteLimit = byteLimit;

            InitializeCommands();
        }

        /// <summary>
        /// The constructor has already created the regex view, so only its options are copied from
        /// the flags here; the type check skips them if the cached view is of another kind.
        /// </summary>
        public static TextParserPreviewDialog CreateFromRegexGroup(string regexExpression, RegexFlags flags, ushort byteLimit, TextEvaluatorType[] availableEvaluators)
        {
            var preview = new TextParserPreviewDialog(availableEvaluators, TextEvaluatorType.Regex, byteLimit);

            if (preview.EvaluatorView is RegexEvaluatorView regexView)
            {
                regexView.RegexFormula = regexExpression;
                regexView.CultureInvariant = flags.HasFlag(RegexFlags.CultureInvariant);
                // dotnet's expression flags define IgnoreCase as flags, but as a pattern option, IgnoreCase defines CaseSensitive
                regexView.CaseSensitive = !flags.HasFlag(RegexFlags.IgnoreCase);
                regexView.Singleline = flags.HasFlag(RegexFlags.Singleline);
                regexView.Multiline = flags.HasFlag(RegexFlags.Multiline);
            }

            return preview;
        }

        /// <summary>
        /// Same pattern as the regex factory, but only the expression is copied into the JPath
        /// view.
        /// </summary>
        public static TextParserPreviewDialog CreateFromJPathGroup(string jpathExpression, ushort byteLimit, TextEvaluatorType[] availableEvaluators)
        {
            var preview = new TextParserPreviewDialog(availableEvaluators, TextEvaluatorType.JPath, byteLimit);

            if (preview.EvaluatorView is JPathEvaluatorView jpathView)
            {
                jpathView.JPathFormula = jpathExpression;
            }

            return preview;
        }

        /// <summary>
        /// Same pattern as the regex factory, but only the expression is copied into the XPath
        /// view.
        /// </summary>
        public static TextParserPreviewDialog CreateFromXPathGroup(string xpathExpression, ushort byteLimit, TextEvaluatorType[] availableEvaluators)
        {
            var preview = new TextParserPreviewDialog(availableEvaluators, TextEvaluatorType.XPath, byteLimit);

            if (preview.EvaluatorView is XPathEvaluatorView xpathView)
            {
                xpathView.XPathFormula = xpathExpression;
            }

            return preview;
        }

        /// <summary>
        /// Refresh re-runs the current evaluator and is enabled only while an evaluator view
        /// exists.
        /// </summary>
        void InitializeCommands()
        {
            CommandList.AddRange
            (
                new RoutedCommandModel<object>(BaseCommands.Refresh, 
                    parameter => 
                    { 
                        EvaluatorView?.RefreshResults(); 
                    }, parameter => EvaluatorView != null)
            );
        }

        /// <summary>
        /// Keeps the derived state in step: byte changes update the percentage and result limit, a
        /// new evaluator type swaps view and highlighting, and a new view re-evaluates the text.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(ByteLength):
                case nameof(ByteLimit):
                {
                    // Out-of-range limits are clamped and the handler returns early; the clamped
                    // assignment is expected to come back through this case and compute the
                    // percentage with the valid value.
                    if (ByteLimit > ushort.MaxValue)
                    {
                        ByteLimit = ushort.MaxValue;
                        return;
                    }
                    else if (ByteLimit < 0)
                    {
                        ByteLimit = 0;
                        return;
                    }

                    // With no limit there is no ratio to compute, so any content shows as 100
                    // percent and an empty document as 0.
                    if (ByteLimit == 0)
                    {
                        ByteLengthPct = ByteLength == 0 ? 0 : 100;
                    }
                    else
                    {
                        if (ByteLength == 0)
                        {
                            ByteLengthPct = 0;
                        }
                        else
                        {
                            // The ratio is rounded to three decimals before scaling, so the
                            // percentage has one decimal: 1234 bytes against 4096 gives 0.30127,
                            // rounded to 0.301, shown as 30.1. It can exceed 100, e.g. 5000
                            // against 4096 gives 122.1.
                            ByteLengthPct = (float) Math.Round((double) ByteLength / ByteLimit, 3, MidpointRounding.ToEven) * 100;
                        }
                    }

                    // Ensures that the next evaluation is within the ByteLimit range
                    Result.ByteLimit = (ushort) ByteLimit;

                    break;
                }
                case nameof(SelectedEvaluator):
                {
                    // The lambda is only the factory for a missing entry; an existing view for
                    // this type is reused with its state.
                    EvaluatorView = m_CachedOptions.GetCreate(SelectedEvaluator, () => CreateEvaluatorOptions(SelectedEvaluator));

                    // HighlightKey depends on SelectedEvaluator, so highlighting is reloaded for
                    // the new type with the current theme.
                    HighlightingDefinition = HighlightingDefinitionOverride(GetHighlightingDefinition(HighlightKey, ThemeManager.Current.CurrentThemeName));

                    UpdateFoldings();

                    break;
                }
                case nameof(EvaluatorView):
                {
                    // The new view is notified first, then the text is re-measured and evaluated
                    // with it.
                    EvaluatorView?.OnSelected();

                    OnTextChanged();

                    break;
                }
            }
        }

        /// <summary>
        /// For JPath the view wraps the loaded definition as its inner highlighting and becomes the
        /// main rule set; other views get the loaded definition unchanged.
        /// </summary>
        private IHighlightingDefinition HighlightingDefinitionOverride(IHighlightingDefinition highlightingDefinition)
        {
            if (highlightingDefinition == null)
                return null;

            // Extends the base Xshd JPath definition over the AvalonEdit default highlightingDefinition
            if (EvaluatorView is JPathEvaluatorView jpathV)
            {
                jpathV.SetInnerHighlighting(highlightingDefinition);
                highlightingDefinition.MainRuleSet = jpathV;
            }

            return highlightingDefinition;
        }

        /// <summary>
        /// A theme-specific embedded .xshd resource is preferred; without one, the definition
        /// registered under the key is used, and a null key gives no highlighting.
        /// </summary>
        private IHighlightingDefinition GetHighlightingDefinition(string highlightKey, string currentThemeName)
        {
            if (highlightKey != null)
            {
                // Adds capability of theming with diferent resource directories embebbed
                // For e.g. This Xshd'a directorys takes the themeName, for XML : XML_Theam.xshd
                var resourceName = GetSchemaResourceName(highlightKey, ThemeManager.Current.CurrentThemeName);

                if (resourceName != null)
                {
                    // The resource is read from the assembly containing SolutionDocument and
                    // parsed into a new definition on every call.
                    using (var s = XmlReader.Create(
                        typeof(SolutionDocument).Assembly.GetManifestResourceStream(resourceName)))
                    {
                        return ICSharpCode.AvalonEdit.Highlighting.HighlightingLoader.Load(s,
                            HighlightingManager.Instance);
                    }
                }

                return HighlightingManager.Instance.GetDefinition(highlightKey);
            }

            return null;
        }

        /// <summary>
        /// New views start with an empty expression, and regex defaults to IgnoreCase; any other
        /// evaluator type throws.
        /// </summary>
        private ITextParserEvaluatorView CreateEvaluatorOptions(TextEvaluatorType evaluatorType)
        {
            switch (evaluatorType)
            {
                case TextEvaluatorType.Regex:
                    return new RegexEvaluatorView(this, RegexFlags.IgnoreCase, "");

                case TextEvaluatorType.JPath:
                    return new JPathEvaluatorView(this, "");

                case TextEvaluatorType.XPath:
                    return new XPathEvaluatorView(this, "");
            }

            throw new NotImplementedException(string.Format("Unsupported type of evaluator: {0}", evaluatorType));
        }

        /// <summary>
        /// Folding can only be applied once the editor supplies its manager, so the current view's
        /// foldings are computed right away.
        /// </summary>
        internal void RegisterFoldingManager(FoldingManager foldingManager)
        {
            m_FoldingManager = foldingManager;
            UpdateFoldings();
        }

        internal void ClearFolding()
        {
            // An empty folding list with offset -1 removes every folding.
            m_FoldingManager?.UpdateFoldings(Array.Empty<NewFolding>(), -1);
        }

        /// <summary>
        /// Matches the end of the resource name without regard to case, so key "XML" with theme
        /// "Dark" finds any name ending in "xml_dark.xshd"; the first match wins, and null means
        /// none.
        /// </summary>
        public static string GetSchemaResourceName(string languageKey, string themeName)
        {
            return typeof(SolutionDocument).Assembly.GetManifestResourceNames().FirstOrDefault(n =>
                n.EndsWith(string.Format("{0}_{1}.xshd", languageKey, themeName), StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The snapshot must be refreshed before the evaluator runs, because the evaluator reads
        /// the char and byte buffers; foldings are updated last.
        /// </summary>
        public void OnTextChanged()
        {
            UpdateCharBuffer(PreviewDocument);

            EvaluatorView?.OnTextChanged();

            UpdateFoldings();
        }

        /// <summary>
        /// Both members are read into locals once, so each check and its use see the same object.
        /// </summary>
        private void UpdateFoldings()
        {
            var foldingManager = m_FoldingManager;

            if(foldingManager == null)
                return;

            var evaluator = EvaluatorView;

            if (evaluator == null)
            {
                foldingManager.UpdateFoldings(Array.Empty<NewFolding>(), -1);
                return;
            }

            evaluator.UpdateFoldings(foldingManager);
        }

        /// <summary>
        /// Interlocked.Exchange clears each buffer field while taking it, so each pooled array is
        /// returned at most once.
        /// </summary>
        protected override void OnDisposing()
        {
            base.OnDisposing();

            foreach (var evaluatorView in m_CachedOptions.Values)
            {
                evaluatorView.Dispose();
            }

            var doc = Interlocked.Exchange(ref m_DocumentBuffer, null);

            if (doc != null)
            {
                ArrayPool<char>.Shared.Return(doc);
            }

            var bytes = Interlocked.Exchange(ref m_Utf8Buffer, null);

            if (bytes != null)
            {
                ArrayPool<byte>.Shared.Return(bytes);
            }

            // The field is cleared directly, without a change notification, before the document
            // goes back to the static cache.
            var document = m_PreviewDocument;
            m_PreviewDocument = null;
            ReturnPreviewDocument(document);
        }

        /// <summary>
        /// Copies up to the capped length into the char buffer and marks the UTF-8 bytes stale;
        /// ByteLength comes from the scan state after PeekBuffers, before any exact encoding.
        /// </summary>
        private void UpdateCharBuffer(TextDocument document)
        {
            int measureLength = document.TextLength;

            if (measureLength > MaxDocumentPreviewSize)
            {
                measureLength = MaxDocumentPreviewSize;
            }

            var buffer = EnsureBuffer(measureLength);
            m_ByteDocumentLength = -1; 
            
            TextDocumentPeekers.MeasureCopyState myScan = new TextDocumentPeekers.MeasureCopyState()
            {
                MaxCopyLength = measureLength,
                TextBuffer = buffer,
            };

            document.PeekBuffers(TextDocumentPeekers.MeasureAndCopy, myScan);

            ByteLength = myScan.ByteLength;
        }

        /// <summary>
        /// Requires UpdateCharBuffer to have filled m_DocumentBuffer. Encodes the snapshot to UTF-8
        /// only while the cached length is -1, then returns the same span on each later call until
        /// the char buffer changes.
        /// </summary>
        internal ReadOnlySpan<byte> EnsureByteBuffer()
        {
            var document = PreviewDocument;

            var buffer = m_DocumentBuffer.AsSpan(0, Math.Min(document.TextLength, MaxDocumentPreviewSize));

            ReadOnlySpan<byte> bytes;

            if (m_ByteDocumentLength == -1)
            {
                var byteBuffer = m_Utf8Buffer;
                int byteLength = RALROVO.Core.JPath.Utility.UTF8Helpers.GetUTF8ByteCount(buffer);

                // The byte buffer is replaced only when it is missing or too small for the exact
                // UTF-8 count.
                if (byteBuffer == null || byteBuffer.Length < byteLength)
                {
                    // The field is cleared only if it still holds this array, so the array is
                    // returned to the pool once.
                    if (byteBuffer != null && Interlocked.CompareExchange(ref m_Utf8Buffer, null, byteBuffer) == byteBuffer)
                    {
                        ArrayPool<byte>.Shared.Return(byteBuffer);
                    }

                    m_Utf8Buffer = byteBuffer = ArrayPool<byte>.Shared.Rent(byteLength);
                }

                bytes = byteBuffer.AsSpan(0, RALROVO.Core.JPath.Utility.UTF8Helpers.GetUTF8Bytes(buffer, byteBuffer));
                m_ByteDocumentLength = bytes.Length;

                // The exact encoded count replaces the length taken from the scan.
                ByteLength = bytes.Length;
            }
            else
            {
                bytes = m_Utf8Buffer.AsSpan(0, m_ByteDocumentLength);
            }

            return bytes;
        }

        /// <summary>
        /// Returns a view over the shared snapshot without copying; it stays valid only until the
        /// next buffer resize or disposal returns the array to the pool.
        /// </summary>
        internal Memory<char> EnsureCharBuffer()
        {
            var document = PreviewDocument;

            var buffer = m_DocumentBuffer.AsMemory(0, Math.Min(document.TextLength, MaxDocumentPreviewSize));

            return buffer;
        }

        /// <summary>
        /// Keeps the current array if it is big enough; otherwise returns it and rents a larger
        /// one, marking the bytes stale because the characters will be rewritten.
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
            m_ByteDocumentLength = -1;
            return m_DocumentBuffer;
        }
    }

    /// <summary>
    /// Returned to the caller: the group setters and the byte limit as confirmed in the dialog.
    /// </summary>
    public class TextParserDialogResult
    {
        public FactoryPrototypeSetter[] GroupSetters;
        public ushort ByteLimit;
    }
}
