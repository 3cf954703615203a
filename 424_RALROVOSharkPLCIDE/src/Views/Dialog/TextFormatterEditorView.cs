/*
 * Drives the dialog's text editor for a text template whose data point names sit between a start
 * marker and an end marker. It splits the dialog's document into highlight tokens, colours them as
 * the main highlighting rule set, and checks which data point mappings the text uses. Text edits
 * and marker edits both rebuild the tokens and call RefreshResults, which sends errors and notes
 * to the parent through SetResult. A name-to-mapping dictionary ties names in the text to mapping
 * views: InvalidateDataPointNames marks it for a lazy rebuild, and UpdateDataPointName rewrites it
 * on rename. LinkDataPoint edits the text from the current tokens, and CreateResult turns the
 * mappings into new data point prototypes and a saved template.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.MessageProcessors;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;

using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	/// <summary>
	/// Serves as its own highlighting rule set: HighlightingDefinition returns this instance, and
	/// CreateHighlightingDefinition installs it as MainRuleSet, so AvalonEdit calls HighlightLine
	/// here for every visible line.
	/// </summary>
	public class TextFormatterEditorView : ComplexHighlightingRuleSet,
		IProcessorTemplateEditorView,
		IChild<ProcessorTemplateEditorDialog>, IParentInfo<ProcessorTemplateEditorDialog>,
		INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Holds an empty array after construction, so Commands exposes no commands.
		/// </summary>
		private ICommand[] m_Commands;
		private ProcessorTemplateEditorDialog m_Parent;

		/// <summary>
		/// Maps each data point name found in the mapping list to its view. UpdateNameMap only adds
		/// names that are missing, so the first view with a given name wins. Old names leave the
		/// map only through UpdateDataPointName.
		/// </summary>
		private readonly Dictionary<string, TextFormatterMappingView> m_NameToViewMap;
		/// <summary>
		/// Set by InvalidateDataPointNames and cleared by UpdateNameMap, so RefreshResults rebuilds
		/// the name map only when a change has been signalled.
		/// </summary>
		private bool m_ViewNamesInvalidated;

		/// <summary>
		/// Shared by all instances and locked in TryGetColor. The theme-change handler replaces it
		/// with an empty dictionary, so derived colours are rebuilt with the new theme's brush.
		/// </summary>
		private static Dictionary<(string Theme, HighlightType Type), HighlightingColor> m_HighlightCache;
		private SimpleTextTemplate m_Pattern;
		private static SimpleHighlightingBrush m_SuggestionBackgroundBrush;
		private static SimpleHighlightingBrush m_DataPointMappingForegroundBrush;
		/// <summary>
		/// Contiguous tokens in ascending offset order, covering the text the parser read.
		/// HighlightLine and TryFindHighlight rely on that order for early exit and binary search.
		/// Only UpdateLexerTokens replaces the array.
		/// </summary>
		private HighlightToken[] m_HighlightTokens;
		/// <summary>
		/// Set only by CreateHighlightingDefinition, and TryGetColor reads its "Punctuation"
		/// colour, so that method must run before any line is highlighted.
		/// </summary>
		private IHighlightingDefinition m_InnerDefinition;


		[EventSubscription]
		private static readonly IDisposable ThemeChanged;

		private string m_StartMarker;
		private string m_EndMarker;
		private bool m_CanRefactorNames;

		/// <summary>
		/// Reads the mapping foreground brush once at type load and again on every theme change, on
		/// the UI thread. If the resource is missing or is not a SolidColorBrush, the brush is null
		/// and mapping colours keep no foreground of their own.
		/// </summary>
		static TextFormatterEditorView()
		{
			ThemeChanged = SolutionEvents.ThemeChangedEvent.Subscribe(x =>
			{
				SolidColorBrush color = Application.Current.TryFindResource("MqttParserEditor_DataPointMappingForeground") as SolidColorBrush;

				m_DataPointMappingForegroundBrush = color != null ? new SimpleHighlightingBrush(color.Color) : null;
				m_HighlightCache = new Dictionary<(string, HighlightType), HighlightingColor>();
			}, ThreadOption.UIThread);

			SolidColorBrush a = Application.Current.TryFindResource("MqttParserEditor_DataPointMappingForeground") as SolidColorBrush;

			m_DataPointMappingForegroundBrush = a != null ? new SimpleHighlightingBrush(a.Color) : null;
			m_HighlightCache = new Dictionary<(string, HighlightType), HighlightingColor>();
		}

		public TextFormatterDataPointsView DataPointsView { get; private set; }

		#region Interface

		public IReadOnlyList<ICommand> Commands
		{
			get => m_Commands;
		}

		public ICSharpCode.AvalonEdit.Highlighting.HighlightingRuleSet HighlightingDefinition
		{
			get => this;
		}

		public IProcessorTemplate ParserTemplate
		{
			get => m_Pattern;
		}

		public bool CheckEmptyTrailingCharacters => true;

		#endregion


		/// <summary>
		/// Setting a different value goes through ChangeProperty into RaisePropertyChanged, which
		/// re-validates, re-lexes and redraws the editor.
		/// </summary>
		public string StartMarker
		{
			get => m_StartMarker;
			set => ChangeProperty(ref m_StartMarker, value);
		}

		
		public string EndMarker
		{
			get => m_EndMarker;
			set => ChangeProperty(ref m_EndMarker, value);
		}

		public bool CanRefactorNames
		{
			get => m_CanRefactorNames;
			set => ChangeProperty(ref m_CanRefactorNames, value);
		}
		
		RALROVO.ApplicationModel.IParentInfo<ProcessorTemplateEditorDialog> IChild<ProcessorTemplateEditorDialog>.ParentInfo
		{
			get { return this; }
		}

		ProcessorTemplateEditorDialog IParentInfo<ProcessorTemplateEditorDialog>.Parent
		{
			get { return m_Parent; }
		}

		object IParentInfo<ProcessorTemplateEditorDialog>.ParentSetter
		{
			set { m_Parent = (ProcessorTemplateEditorDialog)value; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// DataPointsView must exist before CanRefactorNames is assigned. A true value raises
		/// RaisePropertyChanged, and its CanRefactorNames branch walks DataPointsView.DataPoints.
		/// </summary>
		public TextFormatterEditorView(SimpleTextTemplate formatter, ProcessorTemplateEditorDialog parent)
		{
			this.m_Parent = parent;
			this.m_Pattern = formatter;
			this.m_StartMarker = formatter.StartMarker;
			this.m_EndMarker = formatter.EndMarker;

			this.m_NameToViewMap = new Dictionary<string, TextFormatterMappingView>();

			this.DataPointsView = new TextFormatterDataPointsView(parent.DataPoints, this);

			// Name refactoring is possible only when both markers are non-empty, because renaming
			// finds names by their surrounding markers.
			CanRefactorNames = !String.IsNullOrEmpty(StartMarker) && !String.IsNullOrEmpty(EndMarker);

			UpdateNameMap();
			InitializeCommands();
		}

		internal void InvalidateDataPointNames()
		{
			m_ViewNamesInvalidated = true;
		}

		/// <summary>
		/// Duplicate names in the list keep the first view seen; later views with the same name are
		/// not reachable by name.
		/// </summary>
		private void UpdateNameMap()
		{
			foreach (TextFormatterMappingView view in DataPointsView.DataPoints)
			{
				string name = view.Name;

				if (!m_NameToViewMap.ContainsKey(name))
				{
					m_NameToViewMap[name] = view;
				}
			}

			m_ViewNamesInvalidated = false;
		}

		private void InitializeCommands()
		{
			m_Commands = new ICommand[0];
		}

		/// <summary>
		/// Walks every token of the current text and counts how often each mapping view is used. It
		/// then builds one error text and one info text, separated by line breaks, and passes them
		/// to the parent, where success means no error was found.
		/// </summary>
		public void RefreshResults()
		{
			ReadOnlySpan<char> documentChars = this.m_Parent.EnsureCharBuffer().Span;

			if (m_ViewNamesInvalidated)
			{
				UpdateNameMap();
			}

			var requiredNameList = m_NameToViewMap.Keys;

			// Seeded only with views in the current list. A name still in the map whose view has
			// left the list fails the second lookup and is reported as unknown.
			var viewUsageLookup = new Dictionary<TextFormatterMappingView, int>();
			foreach (TextFormatterMappingView v in this.DataPointsView.DataPoints)
			{
				viewUsageLookup[v] = 0;
			}

			var duplicateList = new List<string>();
			var unknownList = new List<string>();

			bool isInvalid = false;
			GroupTypeEnum groupType = DataPointProperties.GroupTypeProperty.Get(m_Parent.Group);
			// The flag is true when TryCreateParser succeeds; tokens are read only in that case.
			// The fourth argument is the start marker repeated twice.
			bool hasParserError =
				SimpleTextTemplate.Parser.TryCreateParser
				(
					documentChars,
					StartMarker.AsSpan(), EndMarker.AsSpan(), (StartMarker + StartMarker).AsSpan(), 
					out var parser
				);

			while (hasParserError && parser.ReadNextToken())
			{
				switch (parser.TokenKind)
				{
					case SimpleTextTemplate.Parser.Kind.EscapedDataPoints:
						string[] names = parser.GetDataPointNames();
						for (int i = 0; i < names.Length; i++)
						{
							if (m_NameToViewMap.TryGetValue(names[i], out var view) && viewUsageLookup.TryGetValue(view, out int useCount))
							{
								// Each use overwrites Offset, so a view ends with the offset of
								// its last use; views that are never used are set to -1 further
								// down.
								view.Offset = parser.Offset;
								// The count before this use is compared, so the
								// second and later uses of a name are reported, and only when the
								// group type is Library; in other groups a name may be used many
								// times.
								viewUsageLookup[view] = useCount + 1;
								if (useCount > 0 && groupType == GroupTypeEnum.Library)
								{
									duplicateList.Add(view.Name);
								}
							}
							else
							{
								unknownList.Add(names[i]);
							}
						}
						break;

					case SimpleTextTemplate.Parser.Kind.Invalid:
						isInvalid = true;
						break;
				}
			}

			StringBuilder infoBuilder = new StringBuilder();
			StringBuilder errorBuilder = new StringBuilder();

			// Runs when the parser could not be created. Empty markers are reported one by one;
			// the flag stays true only when both markers are set, and then a general parse failure
			// is reported instead.
			if (!hasParserError)
			{
				bool anyEmptyMarker = true;
				if (String.IsNullOrEmpty(StartMarker))
				{
					anyEmptyMarker = false;
					AppendMessage(errorBuilder, SH.Format(GT._("Start marker cannot be empty")));
				}
				if (String.IsNullOrEmpty(EndMarker))
				{
					anyEmptyMarker = false;
					AppendMessage(errorBuilder, SH.Format(GT._("End marker cannot be empty")));
				}

				if (anyEmptyMarker)
				{
					AppendMessage(errorBuilder, SH.Format(GT._("Failed to parse DataPoints")));
				}
			}
			
			if (isInvalid)
			{
				AppendMessage(errorBuilder, SH.Format(GT._("Failed to parse DataPoints")));
			}

			// Any mapping that still has its own validation errors blocks success, whatever the
			// text contains.
			if (DataPointsView.DataPoints.Any(v => v.HasErrors))
			{
				AppendMessage(errorBuilder, SH.Format(GT._("DataPoint errors must be resolved")));
			}

			if (duplicateList.Count > 0)
			{
				AppendMessage(errorBuilder, SH.Format(GT._("Duplicitly mapped datapoint(s): {0}"), String.Join(", ", duplicateList)));
			}

			// Unused and unknown names are only notes, not errors. They are computed only when
			// parsing ran, because otherwise every count would still be zero and every mapping
			// would look unused.
			if (hasParserError)
			{
				var unusedList = viewUsageLookup.Where(kvp => kvp.Value == 0).Select(kvp => kvp.Key).ToList();

				if (unusedList.Count > 0)
				{
					AppendMessage(infoBuilder, SH.Format(GT._("Unused datapoint(s): {0}"), String.Join(", ", unusedList.Select(v => v.Name))));
					foreach (TextFormatterMappingView view in unusedList)
					{
						view.Offset = -1;
					}
				}

				if (unknownList.Count > 0)
				{
					AppendMessage(infoBuilder, SH.Format(GT._("Unknown datapoint(s): {0}"), String.Join(", ", unknownList)));
				}
			}

			// Empty builders become null, so SetResult gets null rather than an empty message when
			// there is nothing to report.
			string infoMsg = infoBuilder.Length > 0 ? infoBuilder.ToString() : null;
			string errorMsg = errorBuilder.Length > 0 ? errorBuilder.ToString() : null;
			
			m_Parent.SetResult(errorMsg == null, errorMsg, infoMsg);
		}

		/// <summary>
		/// Adds a line break only between messages, so the result has no leading or trailing blank
		/// line.
		/// </summary>
		private static void AppendMessage(StringBuilder stringBuilder, string message)
		{
			if (stringBuilder.Length > 0)
			{
				stringBuilder.AppendLine();
			}

			stringBuilder.Append(message);
		}

		/// <summary>
		/// Clips each token to the line's range. For a line spanning 10 to 20, a token from 5 to 15
		/// becomes a section from 10 to 15, and a token from 18 to 30 becomes 18 to 20. Tokens
		/// ending before the line are skipped, and the loop stops at the first token starting at or
		/// after the line end.
		/// </summary>
		public override void HighlightLine(HighlightedLine highlightedLine)
		{
			if (highlightedLine == null)
				return;

			var documentLine = highlightedLine.DocumentLine;

			var tokens = m_HighlightTokens;

			if (tokens == null || tokens.Length == 0)
			{
				highlightedLine.Sections.Clear();
				return;
			}

			int lineStart = documentLine.Offset;
			int lineEnd = documentLine.EndOffset;

			// Sections are cleared before any are added, so a re-highlighted line keeps no
			// sections from earlier passes.
			highlightedLine.Sections.Clear();

			for (int i = 0; i < tokens.Length; i++)
			{
				var token = tokens[i];

				if (lineStart > token.EndOffset)
					continue;

				if (lineEnd <= token.Offset)
					break;

				int start = token.Offset;
				if (start <= lineStart)
				{
					start = lineStart;
				}

				int end = token.EndOffset;
				if (end >= lineEnd)
				{
					end = lineEnd;
				}

				if (TryGetColor(token.Type, start, end, out var color))
				{
					highlightedLine.Sections.Add(new HighlightedSection()
					{
						Offset = start,
						Length = end - start,
						Color = color,
					});
				}
			}
		}

		/// <summary>
		/// Every token type starts from the definition's "Punctuation" colour. Data point tokens
		/// get a cached, frozen italic copy with the mapping foreground instead. The method returns
		/// false only when no colour is found, and then no section is added.
		/// </summary>
		private bool TryGetColor(HighlightType type, int highlightStart, int highlightEnd, out HighlightingColor color)
		{
			color = m_InnerDefinition.GetNamedColor("Punctuation");

			switch (type)
			{
				case HighlightType.DataPoints:
					ReadOnlyMemory<char> documentMemory = m_Parent.EnsureCharBuffer();

					// Ensures the token still fits inside the current buffer before that slice is
					// taken.
					if (documentMemory.Length >= highlightEnd)
					{
						ReadOnlySpan<char> highlighedChars = documentMemory.Slice(highlightStart, highlightEnd - highlightStart).Span;

						// The cache is static and shared by every editor, so lookup and insertion
						// run under its lock. Freezing the colour lets one instance be shared
						// between lines.
						lock (m_HighlightCache)
						{
							if (!m_HighlightCache.TryGetValue(("DataPointMapping", type), out var priorColor))
							{
								priorColor = color.Clone();
								priorColor.FontStyle = System.Windows.FontStyles.Italic;
								priorColor.Foreground = m_DataPointMappingForegroundBrush;
								priorColor.Name = priorColor.Name + "_DataPointMapping";
								priorColor.Freeze();

								m_HighlightCache.Add(("DataPointMapping", type), priorColor);
							}

							color = priorColor;
						}
					}

					break;
				default:
					break;
			}

			return color != null;
		}

		IHighlightingDefinition IProcessorTemplateEditorView.CreateHighlightingDefinition()
		{
			// Starts from the JSON highlighting definition for the current theme and makes this
			// object its main rule set, so all highlighting goes through HighlightLine.
			IHighlightingDefinition hd = ProcessorTemplateEditorDialog.LoadHighlightingDefinition("JSON", ThemeManager.Current.CurrentThemeName);

			hd.MainRuleSet = this;
			this.m_InnerDefinition = hd;

			return hd;
		}

		void IProcessorTemplateEditorView.UpdateFoldings(FoldingManager foldingManager)
		{
			// Passing an empty folding list clears all folds; this template format has none.
			foldingManager.UpdateFoldings(Array.Empty<NewFolding>(), -1);
		}

		/// <summary>
		/// Tokens are rebuilt before results are refreshed, so highlighting and validation both
		/// reflect the same edited text.
		/// </summary>
		void IProcessorTemplateEditorView.OnTextChanged()
		{
			var documentCharsMemory = m_Parent.EnsureCharBuffer();
			var documentCharsSpan = documentCharsMemory.Span;

			UpdateLexerTokens(documentCharsSpan);

			RefreshResults();
		}

		private void UpdateLexerTokens(ReadOnlySpan<char> documentChars)
		{
			// Resetting to empty first means a failing tokenizer leaves no highlights and no error
			// segments, rather than tokens from older text.
			m_HighlightTokens = Array.Empty<HighlightToken>();

			try
			{
				m_HighlightTokens = CreateHighlightTokens(documentChars);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Offsets are the running sum of token lengths from 0. For tokens of lengths 3 and 5 this
		/// gives ranges 0–3 and 3–8, which assumes the parser returns tokens that cover the text in
		/// order. If the parser cannot be created, no tokens are returned.
		/// </summary>
		private HighlightToken[] CreateHighlightTokens(ReadOnlySpan<char> documentChars)
		{
			if (!SimpleTextTemplate.Parser.TryCreateParser(documentChars, this.StartMarker.AsSpan(), this.EndMarker.AsSpan(), (StartMarker + StartMarker).AsSpan(), out var parser))
				return Array.Empty<HighlightToken>();

			List<HighlightToken> tokens = new List<HighlightToken>();

			int index = 0;

			while (parser.ReadNextToken())
			{
				int tokenStart = index;
				int tokenEnd = tokenStart + parser.Current.Length;

				SimpleTextTemplate.Parser.Kind kind = parser.TokenKind;

				switch (kind)
				{
					case SimpleTextTemplate.Parser.Kind.EscapedDataPoints:
						tokens.Add(new HighlightToken() { Offset = index, EndOffset = tokenEnd, Type = HighlightType.DataPoints, });
						break;
					case SimpleTextTemplate.Parser.Kind.Invalid:
						tokens.Add(new HighlightToken() { Offset = index, EndOffset = tokenEnd, Type = HighlightType.Invalid, });
						break;
					default:
						tokens.Add(new HighlightToken() { Offset = index, EndOffset = tokenEnd, Type = HighlightType.None, });
						break;
				}

				index += parser.Current.Length;
			}
			
			return tokens.ToArray();
		}

		

		private struct HighlightToken
		{
			public HighlightType Type;
			public int Offset;
			/// <summary>
			/// Exclusive end. HighlightLine and LinkDataPoint use EndOffset minus Offset as the
			/// length.
			/// </summary>
			public int EndOffset;
		}

		private enum HighlightType
		{
			None,
			Invalid,
			DataPoints,
		}

		/// <summary>
		/// Every mapping, new or existing, goes into the name/reference list passed to CreateSave.
		/// New mappings get a fresh GUID reference and a prototype with the formatter-type setter.
		/// The two out arrays are parallel, with one setter array at each prototype's index.
		/// </summary>
		RALROVO.SharkPLC.IDE.Definitions.Processors.IProcessorTemplate IProcessorTemplateEditorView.CreateResult(out FactoryPrototype[] newDataPoints, out FactoryPrototypeSetter[][] newDataPointParameters)
		{
			var newPrototypeList = new List<FactoryPrototype>();
			var setterList = new List<FactoryPrototypeSetter[]>();

			var document = this.m_Parent;

			var duplicates = new List<(string Name, ItemReference DataPointRef)>();

			foreach (TextFormatterMappingView mapping in DataPointsView.DataPoints)
			{
				var defDtpRef = mapping.IsNew ? ItemReference.Create(Guid.NewGuid()) : mapping.DataPoint.GetRef();

				duplicates.Add((mapping.Name, defDtpRef));

				if (mapping.IsNew)
				{
					var parameters = new List<FactoryPrototypeSetter>();

					var newPrototype = FactoryPrototype
						.Create("datapoint", ItemProperties.IdProperty, defDtpRef.ItemId, ItemProperties.NameProperty, mapping.Name, DataPointProperties.CommValueTypeProperty, mapping.CommValueType, DataPointProperties.TypeProperty, mapping.Type, DataPointProperties.GroupProperty, document.Group.GetName());

					parameters.Add(new FactoryPrototypeSetter(GenericParserParameters.FormatterTypeProperty, ParserType.SimpleText));

					newPrototypeList.Add(newPrototype);
					setterList.Add(parameters.ToArray());
				}
			}

			newDataPoints = newPrototypeList.ToArray();
			newDataPointParameters = setterList.ToArray();

			return m_Pattern.CreateSave(document.Document, document.Group, duplicates.ToArray(), StartMarker, EndMarker);
		}

		/// <summary>
		/// Compares with PropertyChangedNotifierBase.IsChange, so assigning an equal value raises
		/// no event and none of the follow-up work.
		/// </summary>
		private void ChangeProperty<T>(ref T valueHolder, T newValue, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
		{
			bool changed = PropertyChangedNotifierBase.IsChange(valueHolder, newValue);

			if (changed)
			{
				valueHolder = newValue;

				RaisePropertyChanged(propertyName);
			}
		}

		private void RaisePropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

			switch (propertyName)
			{
				// A marker change can flip CanRefactorNames, which re-enters this method first.
				// Validation and re-lexing then run before Redraw, so the redrawn editor shows the
				// new tokens.
				case nameof(StartMarker):
				case nameof(EndMarker):
					{
						CanRefactorNames = !String.IsNullOrEmpty(StartMarker) && !String.IsNullOrEmpty(EndMarker);

						RefreshResults();
						
						UpdateLexerTokens(m_Parent.EnsureCharBuffer().Span);

						this.m_Parent?.TextView.Redraw();
					}
					break;

				case nameof(CanRefactorNames):
					// Once refactoring becomes possible, mappings that show a name error are asked
					// to re-check it.
					if (CanRefactorNames)
					{
						foreach (TextFormatterMappingView dataPointView in DataPointsView.DataPoints)
						{
							if (!String.IsNullOrEmpty(dataPointView.NameError))
							{
								dataPointView.InvalidateNameError();
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Binary search that matches a token when Offset &lt;= caret &lt;= EndOffset, so a caret
		/// on a boundary can match either neighbour. With tokens 0–3 and 3–8 and caret 3, the first
		/// probe is index 0, which matches. An empty token array returns false at once.
		/// </summary>
		private bool TryFindHighlight(int caretOffset, out HighlightToken highlight)
		{
			HighlightToken[] tokens = m_HighlightTokens;

			int start = 0;
			int end = tokens.Length - 1;

			while (start <= end)
			{
				int index = (end + start) / 2;

				highlight = tokens[index];

				if (highlight.EndOffset < caretOffset)
				{
					start = index + 1;
				}
				else if (highlight.Offset > caretOffset)
				{
					end = index - 1;
				}
				else
				{
					return true;
				}
			}

			highlight = default;

			return false;
		}

		/// <summary>
		/// With the caret inside a data point link that starts and ends with the markers, the name
		/// is added before the end marker with a "|" separator. With markers "&lt;" and "&gt;",
		/// link "&lt;a&gt;" and name "b", the result is "&lt;a|b&gt;". Any other data point token
		/// is replaced with a new link.
		/// </summary>
		internal void LinkDataPoint(TextFormatterMappingView mapping)
		{
			TextArea textArea = m_Parent.TextArea;
			TextDocument document = m_Parent.Document;
			int caretOffset = m_Parent.CaretOffset;

			var documentChars = m_Parent.EnsureCharBuffer().Span;

			// The text inserted for a new link at a caret or selection is the name enclosed by
			// the start and end markers.
			var newText = (StartMarker + mapping.Name + EndMarker);

			try
			{
				// The edits run between BeginUpdate and EndUpdate, so they land as a single
				// document update, and the finally block closes that update even if an edit
				// throws.
				document.BeginUpdate();

				// A caret outside the buffer, or at its very end, appends the link to the end of
				// the document.
				if (caretOffset >= 0 && caretOffset < documentChars.Length)
				{
					if (TryFindHighlight(caretOffset, out var highlight) &&
						highlight.Type == HighlightType.DataPoints)
					{
						ReadOnlySpan<char> link = documentChars.Slice(highlight.Offset, highlight.EndOffset - highlight.Offset);

						if (link.StartsWith(StartMarker.AsSpan()) && link.EndsWith(EndMarker.AsSpan()))
						{
							document.Insert(highlight.EndOffset - EndMarker.Length, $"|{mapping.Name}");
						}
						else
						{
							document.Replace(new TextSegment { StartOffset = highlight.Offset, EndOffset = highlight.EndOffset }, StartMarker + mapping.Name + EndMarker);
						}
					}
					else if (textArea.Selection is Selection selection && selection.Length > 0)
					{
						// for multiselect

						foreach (var selectionSegment in selection.Segments)
						{
							document.Replace(selectionSegment, newText);
						}
					}
					else
					{
						document.Insert(caretOffset, newText);
					}
				}
				else
				{
					document.Insert(document.TextLength, newText);
				}
			}
			finally
			{
				document.EndUpdate();
			}
		}

		/// <summary>
		/// Collects every old key that still points to this view under another name. The markers
		/// are used to rewrite those names everywhere in the text. The old keys are then swapped
		/// for the new name and results are refreshed. Renaming "temp" to "temp2" gives one rename
		/// entry from temp to temp2.
		/// </summary>
		internal void UpdateDataPointName(TextFormatterMappingView mappingView)
		{
			string newName = mappingView.Name;

			var lookup = m_NameToViewMap;
			var chars = m_Parent.EnsureCharBuffer().Span;
			var document = m_Parent.Document;

			Dictionary<string, string> renameLookup = new Dictionary<string, string>();

			foreach (KeyValuePair<string, TextFormatterMappingView> kvp in lookup)
			{
				if (kvp.Value == mappingView && kvp.Key != newName)
				{
					renameLookup.Add(kvp.Key, newName);
				}
			}

			try
			{
				document.BeginUpdate();

				TemplateHelpers.UpdateDataPointNames(document, chars, StartMarker, EndMarker, (StartMarker + StartMarker), renameLookup);
			}
			finally
			{
				document.EndUpdate();
			}

			if (renameLookup.Count > 0)
			{
				foreach (KeyValuePair<string, string> kvp in renameLookup)
				{
					lookup.Remove(kvp.Key);
				}
			}

			// Runs even when nothing was renamed, so the current name is always in the map
			// afterwards.
			lookup[newName] = mappingView;

			RefreshResults();
		}

		internal bool TryGetDataPointFromName(string value, out TextFormatterMappingView view)
		{
			return m_NameToViewMap.TryGetValue(value, out view);
		}

		/// <summary>
		/// Returns the ranges of tokens the parser marked invalid, or an empty array when there are
		/// none.
		/// </summary>
		public ISegment[] GetErrorSegments()
		{
			var segments = new List<ISegment>();

			HighlightToken[] tokens = m_HighlightTokens;
			for (int i = 0; i < tokens.Length; i++)
			{
				if (tokens[i].Type == HighlightType.Invalid)
				{
					segments.Add(new TextSegment() { StartOffset = tokens[i].Offset, EndOffset = tokens[i].EndOffset });
				}
			}

			return segments.Count > 0 ? segments.ToArray() : Array.Empty<ISegment>();
		}

		/// <summary>
		/// Only the data points view is disposed; the theme-change subscription is static and
		/// shared by all instances.
		/// </summary>
		public void Dispose()
		{
			DataPointsView.Dispose();
		}
	}
}
