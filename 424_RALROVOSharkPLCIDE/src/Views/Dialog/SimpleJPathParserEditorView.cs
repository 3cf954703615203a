/*
 * Drives the JSON template editor pane of the processor template dialog and acts as its own
 * highlighting rule set. When the text changes, it lexes the characters into highlight and fold
 * tokens, then `RefreshResults` lets `SimpleJPathTemplate` match data point names, keys and string
 * patterns against the bytes. It pushes the resulting errors and warnings to the parent dialog.
 * `HighlightLine` splits lexer tokens at the bounds of the key tokens and colours each part with
 * restyled copies of the theme's named colours, which are kept in a static cache that is rebuilt
 * on theme change. Caret-driven commands and the data point, key and string child views all work
 * through the shared key tokens and the name-to-view map.
 */
using System;
using System.Buffers;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text;
using System.Text.Json;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Specialized;
using Bindable.Linq;
using Microsoft.Practices.Composite.Presentation.Events;
using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Solution;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using Path = System.IO.Path;
using BColor = System.Windows.Media.Color;


namespace RALROVO.SharkPLC.IDE.Views.Dialog {
    public class SimpleJPathParserEditorView : ComplexHighlightingRuleSet, IProcessorTemplateEditorView, IChild<ProcessorTemplateEditorDialog>, IParentInfo<ProcessorTemplateEditorDialog>, INotifyPropertyChanged, IDisposable {
        /// <summary>
        /// The dictionary is replaced whole, never cleared, on each theme change. `TryGetColor`
        /// locks whichever instance it read, and colours built from old brushes drop out with the
        /// old instance.
        /// </summary>
        static Dictionary<(String, JsonLexer.HighlightType), HighlightingColor> m_HighlightCache; // cache for cloned colors for SimpleJPath highlighting colors mapping in multithread context
        /// <summary>
        /// Null when the theme lacks the resource as a solid colour brush; restyled colours then
        /// get a null background.
        /// </summary>
        static SimpleHighlightingBrush m_SuggestionBackgroundBrush;
        /// <summary>
        /// Null when the theme lacks the resource as a solid colour brush; mapping colours then get
        /// a null foreground.
        /// </summary>
        static SimpleHighlightingBrush m_DataPointMappingForegroundBrush;

        /// <summary>
        /// Type-wide theme subscription, created once in the static constructor and shared by every
        /// instance.
        /// </summary>
        [EventSubscription]
        static readonly IDisposable ThemeChanged;

        /// <summary>
        /// The three child views are built from the same template, and each holds this view as its
        /// owner.
        /// </summary>
        SimpleJPathParserDataPointsView m_DataPointsView;
        SimpleJPathParserKeysView m_KeysView;
        SimpleJPathParserStringsView m_StringsView;
        /// <summary>
        /// Holds the four routed commands built by `InitializeCommands`, in add-string,
        /// remove-string, add-key, remove-key order.
        /// </summary>
        ICommand[] m_Commands;
        ProcessorTemplateEditorDialog m_Parent;
        /// <summary>
        /// Maps a data point name as written in the template to its mapping view. `UpdateNameMap`
        /// only adds entries, so a renamed view's old name stays until `UpdateDataPointName`
        /// removes it.
        /// </summary>
        Dictionary<string, SimpleJPathMappingView> m_NameToViewMap;
        /// <summary>
        /// Set by `InvalidateDataPointNames` and cleared by `UpdateNameMap`, so the map is rebuilt
        /// lazily at the next `RefreshResults`.
        /// </summary>
        bool m_ViewNamesInvalidated;
        SimpleJPathTemplate m_Pattern;
        /// <summary>
        /// Lexer output, reset to empty and refilled on each text change by `UpdateLexerTokens`.
        /// </summary>
        JsonLexer.FoldToken[] m_FoldTokens;
        /// <summary>
        /// Searched by `TryFindHighlight` with a binary search and walked in order by
        /// `HighlightLine`, so the tokens must be ordered by offset.
        /// </summary>
        JsonLexer.HighlightToken[] m_HighlightTokens;
        /// <summary>
        /// Set only by `CreateHighlightingDefinition`; until then `TryGetColor` finds no named
        /// colours and nothing is highlighted.
        /// </summary>
        IHighlightingDefinition m_InnerDefinition;
        /// <summary>
        /// Produced by `CreatePatterns` in `RefreshResults`. `TryFindKey` and `GetKeyNode` both
        /// rely on these being ordered by offset.
        /// </summary>
        SimpleJPathTemplate.KeyToken[] m_KeyTokens;
        /// <summary>
        /// Position of the JSON read error found by `CheckValidJsonDocumentEnd`, or null; returned
        /// by `GetErrorSegments`.
        /// </summary>
        ISegment m_InvalidSegment;

        /// <summary>
        /// Loads the two theme brushes now, and again on the UI thread after every theme change.
        /// Each time it also starts a fresh colour cache, so no cached style keeps an old brush.
        /// </summary>
        static SimpleJPathParserEditorView() {
            ThemeChanged = RALROVO.SharkPLC.IDE.Definitions.Events.SolutionEvents.ThemeChangedEvent.Subscribe(_ => {
                // A missing resource, or one that is not a `SolidColorBrush`, yields a null brush
                // rather than an exception.
                if(Application.Current.TryFindResource("MqttParserEditor_KeySuggestionBackground") is SolidColorBrush cb)
                    m_SuggestionBackgroundBrush = new SimpleHighlightingBrush(cb.Color);
                else
                    m_SuggestionBackgroundBrush = null;
                if(Application.Current.TryFindResource("MqttParserEditor_DataPointMappingForeground") is SolidColorBrush fb)
                    m_DataPointMappingForegroundBrush = new SimpleHighlightingBrush(fb.Color);
                else
                    m_DataPointMappingForegroundBrush = null;
                // A new instance, so renders already holding the old dictionary keep locking that
                // one.
                m_HighlightCache = new Dictionary<(string, JsonLexer.HighlightType), HighlightingColor>();
            }, ThreadOption.UIThread, null);
            // Same lookups as the handler, run once so the brushes exist before any theme change
            // is published.
            if(Application.Current.TryFindResource("MqttParserEditor_KeySuggestionBackground") is SolidColorBrush cb)
                m_SuggestionBackgroundBrush = new SimpleHighlightingBrush(cb.Color);
            else
                m_SuggestionBackgroundBrush = null;
            if(Application.Current.TryFindResource("MqttParserEditor_DataPointMappingForeground") is SolidColorBrush fb)
                m_DataPointMappingForegroundBrush = new SimpleHighlightingBrush(fb.Color);
            else
                m_DataPointMappingForegroundBrush = null;
            m_HighlightCache = new Dictionary<(string, JsonLexer.HighlightType), HighlightingColor>();
        }

        /// <summary>
        /// Order matters: the data points view needs `parent.DataPoints`, `UpdateNameMap` reads
        /// that view's data points, and the commands read the child views and the parent's caret.
        /// </summary>
        public SimpleJPathParserEditorView(SimpleJPathTemplate pattern, ProcessorTemplateEditorDialog parent) {
            m_Parent = parent;
            m_Pattern = pattern;
            m_NameToViewMap = new Dictionary<string, SimpleJPathMappingView>();
            m_DataPointsView = new SimpleJPathParserDataPointsView(pattern, parent.DataPoints, this);
            m_KeysView = new SimpleJPathParserKeysView(pattern, this);
            m_StringsView = new SimpleJPathParserStringsView(pattern, this);
            UpdateNameMap();
            InitializeCommands();
        }

        public SimpleJPathParserDataPointsView DataPointsView {
            get => m_DataPointsView;
            private set => m_DataPointsView = value;
        }

        public SimpleJPathParserKeysView KeysView {
            get => m_KeysView;
            private set => m_KeysView = value;
        }

        public SimpleJPathParserStringsView StringsView {
            get => m_StringsView;
            private set => m_StringsView = value;
        }

        /// <summary>
        /// Both read the group type of the parent's group; they compare against different enum
        /// values, so at most one of them is true.
        /// </summary>
        public bool ShowStrings => Definitions.SolutionModel.DataPointProperties.GroupTypeProperty.Get(m_Parent.Group) == Definitions.SolutionModel.GroupTypeEnum.StringMapping;
        public bool ShowKeys => Definitions.SolutionModel.DataPointProperties.GroupTypeProperty.Get(m_Parent.Group) == Definitions.SolutionModel.GroupTypeEnum.KeyMapping;

        public IReadOnlyList<ICommand> Commands => m_Commands;

        /// <summary>
        /// Returns itself, so the editor's line highlighting calls `HighlightLine` below.
        /// </summary>
        public HighlightingRuleSet HighlightingDefinition => this;

        public IProcessorTemplate ParserTemplate => m_Pattern;

        public bool CheckEmptyTrailingCharacters => false;

        IParentInfo<ProcessorTemplateEditorDialog> IChild<ProcessorTemplateEditorDialog>.ParentInfo => this;
        ProcessorTemplateEditorDialog IParentInfo<ProcessorTemplateEditorDialog>.Parent => m_Parent;
        /// <summary>
        /// Casts the assigned value; a value that is not a `ProcessorTemplateEditorDialog` throws
        /// `InvalidCastException`.
        /// </summary>
        object IParentInfo<ProcessorTemplateEditorDialog>.ParentSetter { set => m_Parent = (ProcessorTemplateEditorDialog)value; }

        /// <summary>
        /// Only marks the map as stale; the work happens in the next `RefreshResults`.
        /// </summary>
        internal void InvalidateDataPointNames() {
            m_ViewNamesInvalidated = true;
        }

        /// <summary>
        /// Adds each data point under its name only if the name is not already mapped. With two
        /// views both named "A", the first one enumerated wins. Existing entries are never replaced
        /// or removed here.
        /// </summary>
        void UpdateNameMap() {
            foreach(var mapping in m_DataPointsView.DataPoints) {
                var name = mapping.Name;
                if(!m_NameToViewMap.ContainsKey(name)) {
                    m_NameToViewMap[name] = mapping;
                }
            }
            m_ViewNamesInvalidated = false;
        }

        /// <summary>
        /// Each command has an execute action and a can-execute check. The add commands act only
        /// when the caret lies inside a key token of type `Mapping` (strings) or `SuggestedKey`
        /// (keys). The remove commands take either an `Int32` list index or a caret inside a
        /// `StringMapping` or `UsedKey` token.
        /// </summary>
        void InitializeCommands() {
            m_Commands = new ICommand[] {
                new RoutedCommandModel<Object>(ProcessorTemplateEditorCommands.AddStringPattern,
                        _ => {
                            if(TryFindKey(m_Parent.CaretOffset, out var key) &&
                                            key.Type == SimpleJPathTemplate.KeyType.Mapping) {
                                m_StringsView.AddPattern(key.Pattern);
                            }
                        },
                        _ => TryFindKey(m_Parent.CaretOffset, out var key) &&
                                            key.Type == SimpleJPathTemplate.KeyType.Mapping
                ),
                new RoutedCommandModel<Object>(ProcessorTemplateEditorCommands.RemoveStringPattern,
                        arg => {
                            // While the strings list has focus, execute does nothing, even though
                            // the check below reports the command as available.
                            if(m_StringsView.IsFocused)
                                return;
                            // The index is used without a range check here; the can-execute check
                            // accepts only 0 to Count-1.
                            if(arg is Int32 index) {
                                m_StringsView.RemoveAt(index);
                            } else if(TryFindKey(m_Parent.CaretOffset, out var key) &&
                                                key.Type == SimpleJPathTemplate.KeyType.StringMapping) {
                                m_StringsView.RemovePattern(key.Pattern);
                            }
                        },
                        arg => {
                            if(m_StringsView.IsFocused)
                                return true;
                            // An in-range index makes the command available regardless of where
                            // the caret is.
                            if((arg is Int32 index) && index >= 0 && index < m_StringsView.Strings.Count)
                                return true;
                            return TryFindKey(m_Parent.CaretOffset, out var key) &&
                                            key.Type == SimpleJPathTemplate.KeyType.StringMapping;
                        }
                ),
                new RoutedCommandModel<Object>(ProcessorTemplateEditorCommands.AddSimpleKey,
                        _ => {
                            if(TryFindKey(m_Parent.CaretOffset, out var key) &&
                                            key.Type == SimpleJPathTemplate.KeyType.SuggestedKey) {
                                m_KeysView.AddPattern(key.Pattern);
                            }
                        },
                        _ => TryFindKey(m_Parent.CaretOffset, out var key) &&
                                            key.Type == SimpleJPathTemplate.KeyType.SuggestedKey
                ),
                new RoutedCommandModel<Object>(ProcessorTemplateEditorCommands.RemoveSimpleKey,
                        arg => {
                            // While the keys list has focus, execute does nothing, even though the
                            // check below reports the command as available.
                            if(m_KeysView.IsFocused)
                                return;
                            // The index is used without a range check here; the can-execute check
                            // accepts only 0 to Count-1.
                            if(arg is Int32 index) {
                                m_KeysView.RemoveAt(index);
                            } else if(TryFindKey(m_Parent.CaretOffset, out var key) &&
                                                key.Type == SimpleJPathTemplate.KeyType.UsedKey) {
                                m_KeysView.RemovePattern(key.Pattern);
                            }
                        },
                        arg => {
                            if(m_KeysView.IsFocused)
                                return true;
                            // An in-range index makes the command available regardless of where
                            // the caret is.
                            if((arg is Int32 index) && index >= 0 && index < m_KeysView.Keys.Count)
                                return true;
                            return TryFindKey(m_Parent.CaretOffset, out var key) &&
                                            key.Type == SimpleJPathTemplate.KeyType.UsedKey;
                        }
                ),
            };
        }

        /// <summary>
        /// Recomputes the matches first, so `m_KeyTokens` reflects the changed collection. It then
        /// redraws only the visual lines of key tokens whose pattern was added, replaced or
        /// removed; a `Reset` redraws the lines of every key token.
        /// </summary>
        internal void UpdateAfterPatternsCollectionChange(Object sender, NotifyCollectionChangedEventArgs e) {
            RefreshResults();
            var document = m_Parent.Document;
            var textView = m_Parent.TextView;
            if(e.Action == NotifyCollectionChangedAction.Reset) {
                // `lastLine` is shared across the loop, so a line spanned by several tokens is not
                // redrawn again and again.
                var lastLine = -1;
                for(int i = 0; i < m_KeyTokens.Length; i++) {
                    RedrawKeyTokenLines(m_KeyTokens[i], document, textView, ref lastLine);
                }
            } else {
                // `Add` and `Replace` are handled through the new items; the removed-items branch
                // runs only when this condition fails.
                if(e.NewItems != null && (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)) {
                    for(int newIndex = 0; newIndex < e.NewItems.Count; newIndex++) {
                        if(e.NewItems[newIndex] is IJPathPatternView patternView) {
                            var lastLine = -1;
                            for(int i = 0; i < m_KeyTokens.Length; i++) {
                                var token = m_KeyTokens[i];
                                // Patterns are strings (they are also stored in a
                                // `HashSet<String>`), so this compares by value.
                                if(token.Pattern == patternView.Pattern) {
                                    RedrawKeyTokenLines(token, document, textView, ref lastLine);
                                }
                            }
                        }
                    }
                } else if(e.OldItems != null && (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)) {
                    for(int oldIndex = 0; oldIndex < e.OldItems.Count; oldIndex++) {
                        if(e.OldItems[oldIndex] is IJPathPatternView patternView) {
                            var lastLine = -1;
                            for(int i = 0; i < m_KeyTokens.Length; i++) {
                                var token = m_KeyTokens[i];
                                if(token.Pattern == patternView.Pattern) {
                                    RedrawKeyTokenLines(token, document, textView, ref lastLine);
                                }
                            }
                        }
                    }
                }
            }
        }

        void RedrawKeyTokenLines(SimpleJPathTemplate.KeyToken token, TextDocument document, TextView textView, ref Int32 lastLine) {
            var lineNumber = document.GetLineByOffset(token.Offset).LineNumber;
            var endLineNumber = document.GetLineByOffset(token.EndOffset).LineNumber;
            if(endLineNumber <= lastLine)
                return;
            if(lineNumber < lastLine)
                lineNumber = lastLine;
            for(; lineNumber <= endLineNumber; lineNumber++) {
                // `GetVisualLine` returns null for lines not currently built, such as those
                // scrolled out of view; they are rendered fresh when they appear.
                var line = textView.GetVisualLine(lineNumber);
                if(line != null)
                    textView.Redraw(line, DispatcherPriority.Background);
            }
            lastLine = endLineNumber;
        }

        /// <summary>
        /// Recomputes the data point matches and reports the outcome. It rebuilds the name map if
        /// stale, runs `CreatePatterns` over the document bytes, and updates each mapping view's
        /// pattern and match id. It then collects messages: errors for view errors, duplicates and
        /// unreadable JSON; warnings for unused and unknown data points. Finally it calls the
        /// parent's `SetResult`.
        /// </summary>
        public void RefreshResults() {

            var document = m_Parent.EnsureByteBuffer();
            if(m_ViewNamesInvalidated) {
                UpdateNameMap();
            }
            var groupType = Definitions.SolutionModel.DataPointProperties.GroupTypeProperty.Get(m_Parent.Group);
            // Includes every name ever added to the map, since `UpdateNameMap` never removes
            // entries.
            var dataPointNames = (IEnumerable<String>)m_NameToViewMap.Keys;
            // Key patterns take part only in key-mapping groups; for other group types an empty
            // sequence is passed.
            var keyPatterns = groupType == Definitions.SolutionModel.GroupTypeEnum.KeyMapping ? m_KeysView.Keys.
                Select(key => (Pattern: key.Pattern, KeyTokens: key.KeyTokens, IsRecursiveStack: key.IsRecursiveStack)) :
                Enumerable.Empty<(String Pattern, JPathTokenBase[] KeyTokens, BitStack64 IsRecursiveStack)>();
            // Starts with all string patterns. After matching, patterns used by a `StringMapping`
            // token are removed, so the set passed on holds only the unmatched ones. Example:
            // strings {"a","b"} with a token for "a" leaves {"b"}.
            var stringExclude = new HashSet<String>(m_StringsView.Strings.Select(v => v.Pattern));
            var dataPoints = SimpleJPathTemplate.CreatePatterns(document, dataPointNames, keyPatterns, stringExclude,
                out m_KeyTokens, out var unknownDataPoints, out var jsonReader);
            if(groupType == Definitions.SolutionModel.GroupTypeEnum.StringMapping) {
                foreach(var token in m_KeyTokens) {
                    if(token.Type == SimpleJPathTemplate.KeyType.StringMapping)
                        stringExclude.Remove(token.Pattern);
                }
                m_StringsView.UpdateUsedPatterns(stringExclude);
            }
            // Every view starts out unused and leaves the set when a match names it.
            var invalidDataPoints = new HashSet<SimpleJPathMappingView>(m_DataPointsView.DataPoints);
            var duplicates = new List<String>();
            for(int i = 0; i < dataPoints.Length; i++) {
                // A match whose name is not in the map updates no view; only views in the map
                // receive results.
                if(m_NameToViewMap.TryGetValue(dataPoints[i].DataPointName, out var view)) {
                    view.Pattern = dataPoints[i].Pattern;
                    view.MatchId = dataPoints[i].MatchId;
                    invalidDataPoints.Remove(view);
                }
                // A data point matched more than once is an error only in key-mapping groups; in
                // other groups repeated matches pass.
                if(dataPoints[i].Counter > 1 && groupType == Definitions.SolutionModel.GroupTypeEnum.KeyMapping)
                    duplicates.Add(dataPoints[i].DataPointName);
            }
            var warningBuilder = new StringBuilder();
            var errorBuilder = new StringBuilder();
            // Messages are joined with line breaks, errors in the order view errors, duplicates,
            // JSON read failure; warnings in the order unused, unknown.
            if(m_DataPointsView.DataPoints.Any(v => v.HasErrors)) {
                if(errorBuilder.Length > 0)
                    errorBuilder.AppendLine();
                errorBuilder.Append(GT.@_("DataPoint errors must be resolved").Format());
            }
            if(duplicates.Count > 0) {
                if(errorBuilder.Length > 0)
                    errorBuilder.AppendLine();
                errorBuilder.Append(GT.@_("Duplicitly mapped datapoint(s): {0}").Format(String.Join(", ", duplicates)));
            }
            if(invalidDataPoints.Count > 0) {
                if(warningBuilder.Length > 0)
                    warningBuilder.AppendLine();
                warningBuilder.Append(GT.@_("Unused datapoint(s): {0}").Format(String.Join(", ", invalidDataPoints.Select(v => v.Name))));
                foreach(var mappingView in invalidDataPoints) {
                    // Unmatched views are cleared to no pattern and a match id of -1, so stale
                    // results from an earlier text do not linger.
                    mappingView.Pattern = null;
                    mappingView.MatchId = -1;
                }
            }
            if(unknownDataPoints.Length > 0) {
                if(warningBuilder.Length > 0)
                    warningBuilder.AppendLine();
                warningBuilder.Append(GT.@_("Unknown datapoint(s): {0}").Format(String.Join(", ", unknownDataPoints)));
            }
            // Runs last, so its message follows the others; it also replaces `m_InvalidSegment` on
            // every refresh.
            CheckValidJsonDocumentEnd(document, jsonReader, errorBuilder, out m_InvalidSegment);

            var warning = warningBuilder.Length > 0 ? warningBuilder.ToString() : null;
            var error = errorBuilder.Length > 0 ? errorBuilder.ToString() : null;
            // Warnings alone still count as success; only a non-null error marks the result as
            // failed.
            m_Parent.SetResult(error == null, error, warning);
        }

        /// <summary>
        /// The reader arrives by value in the state `CreatePatterns` left it. One more `Read`
        /// checks whether what follows is valid JSON. A `JsonException` produces an error message
        /// and segment; any other exception is swallowed and adds nothing.
        /// </summary>
        static void CheckValidJsonDocumentEnd(ReadOnlySpan<byte> document, Utf8JsonReader reader, StringBuilder errorBuilder, out ISegment invalidSegment) {
            invalidSegment = null;
            JsonException jsonException = null;
            try {
                reader.Read();
            } catch (JsonException e) {
                jsonException = e;
            } catch (Exception) { }
            if(jsonException != null) {
                if(errorBuilder.Length > 0)
                    errorBuilder.AppendLine();
                // The exception's line number is zero-based, hence +1 for display. The segment
                // starts one character after the characters decoded from the consumed bytes.
                // Example: 10 ASCII bytes consumed gives a one-character segment at offset 11.
                if(jsonException.LineNumber is Int64 lineNumber) {
                    var charCount = UTF8Helpers.GetCharCount(document.Slice(0, (Int32)reader.BytesConsumed));
                    invalidSegment = new TextSegment { StartOffset = (Int32)charCount + 1, Length = 1 };
                    errorBuilder.Append(GT.@_("Failed to read JSON at line {0}").Format(lineNumber + 1));
                } else {
                    errorBuilder.Append(GT.@_("Failed to read JSON Template"));
                }
            }
        }

        /// <summary>
        /// Clears the line's sections, then walks the lexer tokens that overlap the line. Each
        /// token is clipped to the line and split where it meets a key token, so the part inside
        /// the key gets key styling and the rest plain styling.
        /// </summary>
        public override void HighlightLine(HighlightedLine highlightedLine) {
            if(highlightedLine == null)
                return;
            highlightedLine.Sections.Clear();
            var documentLine = highlightedLine.DocumentLine;
            var highlightNodes = m_HighlightTokens;
            var keyNodes = m_KeyTokens;
            if(highlightNodes != null && highlightNodes.Length > 0) {
                var lineStart = documentLine.Offset;
                var lineEnd = documentLine.EndOffset;
                var keyIndex = 0;
                for(int i = 0; i < highlightNodes.Length; i++) {
                    var token = highlightNodes[i];
                    // Tokens ending before the line are skipped and the first token starting at or
                    // after the line end stops the walk; both assume offset order.
                    if(lineStart > token.EndOffset)
                        continue;
                    if(lineEnd <= token.Offset)
                        break;
                    // `keyIndex` carries over between tokens, so keys are scanned once per line
                    // instead of once per token.
                    var keyNode = GetKeyNode(ref keyIndex, keyNodes, token);
                    var tokenStart = token.Offset;
                    if(tokenStart < lineStart)
                        tokenStart = lineStart;
                    var tokenEnd = token.EndOffset;
                    if(tokenEnd > lineEnd)
                        tokenEnd = lineEnd;
                    var keyType = keyNode.Type;
                    if(keyType != SimpleJPathTemplate.KeyType.None) {
                        // The part of the token before the key is coloured plainly. `tokenStart`
                        // then moves to the key start.
                        if(tokenStart < keyNode.Offset) {                           
                            if(TryGetColor(token.Type, SimpleJPathTemplate.KeyType.None, tokenStart, tokenEnd, out var tokenColor)) {
                                highlightedLine.Sections.Add(new HighlightedSection {
                                    Offset = tokenStart,
                                    Length = keyNode.Offset - tokenStart,
                                    Color = tokenColor
                                });
                            }
                            tokenStart = keyNode.Offset;
                        }
                        // When the token runs past the key, the key part is coloured with key
                        // styling and the tail falls back to plain. Example: token 10–20 with key
                        // 12–15 gives sections 10+2 plain, 12+3 key and 15+5 plain.
                        if(tokenEnd > keyNode.EndOffset) {
                            if(TryGetColor(token.Type, keyType, tokenStart, tokenEnd, out var keyMatchColor)) {
                                highlightedLine.Sections.Add(new HighlightedSection {
                                    Offset = tokenStart,
                                    Length = keyNode.EndOffset - tokenStart,
                                    Color = keyMatchColor
                                });
                            }
                            tokenStart = keyNode.EndOffset;
                            keyType = SimpleJPathTemplate.KeyType.None;
                        }
                    }
                    // Colours what is left: the whole clipped token, or the part after the key
                    // split, with key styling only if the token ended inside the key.
                    if(TryGetColor(token.Type, keyType, tokenStart, tokenEnd, out var color)) {
                        highlightedLine.Sections.Add(new HighlightedSection {
                            Offset = tokenStart,
                            Length = tokenEnd - tokenStart,
                            Color = color
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Advances `keyIndex` past keys that end before the token starts and returns the first key
        /// that overlaps the token. If the next key starts after the token, or no keys remain, it
        /// returns a default `KeyToken`. The index is not advanced past an overlapping key, so that
        /// key can serve the next token too.
        /// </summary>
        SimpleJPathTemplate.KeyToken GetKeyNode(ref int keyIndex, SimpleJPathTemplate.KeyToken[] keyNodes, JsonLexer.HighlightToken node) {
            if(keyIndex < keyNodes.Length) {
                while(true) {
                    if(keyNodes[keyIndex].EndOffset < node.Offset) {
                        keyIndex++;
                        if(keyIndex >= keyNodes.Length)
                            break;
                        continue;
                    } else if(keyNodes[keyIndex].Offset <= node.EndOffset) {
                        return keyNodes[keyIndex];
                    } else {
                        break;
                    }
                }
            }
            return default;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Maps the lexer type to a named colour of the JSON definition; it returns false for
        /// unmapped types, a missing definition or a missing name. Property names inside keys, and
        /// strings inside mapping keys, get restyled clones that are built once per style and type
        /// and then reused.
        /// </summary>
        bool TryGetColor(JsonLexer.HighlightType type, SimpleJPathTemplate.KeyType keyType, int highlightStart, int highlightEnd, out HighlightingColor color) {
            var match = type switch {
                JsonLexer.HighlightType.Comment => "Comment",
                JsonLexer.HighlightType.Number => "Number",
                JsonLexer.HighlightType.PropertyName => "FieldName",
                JsonLexer.HighlightType.Punctuation => "Punctuation",
                JsonLexer.HighlightType.String => "String",
                JsonLexer.HighlightType.Null => "Null",
                JsonLexer.HighlightType.Bool => "Bool",
                _ => null
            };
            color = match == null ? null : m_InnerDefinition?.GetNamedColor(match);
            if(color != null) {
                // Only property names get the key styles; for other token types a key type only
                // matters in the string check below.
                if(keyType != SimpleJPathTemplate.KeyType.None && type == JsonLexer.HighlightType.PropertyName) {
                    var cacheKey = keyType switch {
                        SimpleJPathTemplate.KeyType.SuggestedKey => "SuggestedKey",
                        SimpleJPathTemplate.KeyType.UsedKey => "UsedKey",
                        SimpleJPathTemplate.KeyType.StringMapping => "Mapping",
                        _ => null
                    };
                    var cache = m_HighlightCache;
                    if(cacheKey != null) {
                        lock(cache) {
                            if(!cache.TryGetValue((cacheKey, type), out var cachedColor)) {
                                // Cloned so the definition's shared named colour stays unchanged.
                                cachedColor = color.Clone();
                                switch(keyType) {
                                case SimpleJPathTemplate.KeyType.SuggestedKey:
                                    cachedColor.FontStyle = FontStyles.Italic;
                                    cachedColor.Background = m_SuggestionBackgroundBrush;
                                    cachedColor.Name += "_SuggestedKey";
                                    break;
                                case SimpleJPathTemplate.KeyType.UsedKey:
                                    cachedColor.FontWeight = FontWeights.Bold;
                                    cachedColor.Background = m_SuggestionBackgroundBrush;
                                    cachedColor.Name += "_UsedKey";
                                    break;
                                case SimpleJPathTemplate.KeyType.Mapping:
                                case SimpleJPathTemplate.KeyType.StringMapping:
                                    cachedColor.FontStyle = FontStyles.Italic;
                                    cachedColor.Foreground = m_DataPointMappingForegroundBrush;
                                    cachedColor.Name += "_DataPointMapping";
                                    break;
                                }
                                // Frozen before being cached, so the shared instance cannot be
                                // changed by any render that reads it.
                                cachedColor.Freeze();
                                cache.Add((cacheKey, type), cachedColor);
                            }
                            color = cachedColor;
                        }
                    }
                }
                // Strings inside mapping keys get the mapping style. This block works on the plain
                // colour, because the property-name block above never applies to strings.
                if(type == JsonLexer.HighlightType.String && (keyType == SimpleJPathTemplate.KeyType.Mapping || keyType == SimpleJPathTemplate.KeyType.StringMapping)) {
                    var cacheKey = "DataPointMapping";
                    var cache = m_HighlightCache;
                    lock(cache) {
                        if(!cache.TryGetValue((cacheKey, type), out var cachedColor)) {
                            cachedColor = color.Clone();
                            cachedColor.FontStyle = FontStyles.Italic;
                            cachedColor.Foreground = m_DataPointMappingForegroundBrush;
                            cachedColor.Name += "_DataPointMapping";
                            cachedColor.Freeze();
                            cache.Add((cacheKey, type), cachedColor);
                        }
                        color = cachedColor;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the JSON definition for the current theme, installs this object as its main rule
        /// set and keeps it for the named colour lookups in `TryGetColor`. The colour cache is not
        /// cleared here; it is only renewed on theme change.
        /// </summary>
        IHighlightingDefinition IProcessorTemplateEditorView.CreateHighlightingDefinition() {
            var definition = ProcessorTemplateEditorDialog.LoadHighlightingDefinition("JSON", ThemeManager.Current.CurrentThemeName);
            definition.MainRuleSet = this;
            m_InnerDefinition = definition;
            return definition;
        }

        /// <summary>
        /// Folds objects, arrays and comments, ignoring any other fold type. With no tokens yet, it
        /// clears all folds. The -1 passes no error offset to the folding manager.
        /// </summary>
        void IProcessorTemplateEditorView.UpdateFoldings(FoldingManager foldingManager) {
            var foldTokens = m_FoldTokens;
            if(foldTokens != null) {
                var newFoldings = new List<NewFolding>();
                for(int i = 0; i < foldTokens.Length; i++) {
                    var o = foldTokens[i].Offset;
                    var eo = foldTokens[i].EndOffset;
                    switch(foldTokens[i].Type) {
                    case JsonLexer.FoldType.Object:
                    case JsonLexer.FoldType.Array:
                    case JsonLexer.FoldType.Comment:
                        newFoldings.Add(new NewFolding(o, eo));
                        break;
                    }
                }
                foldingManager.UpdateFoldings(newFoldings, -1);
            } else {
                foldingManager.UpdateFoldings(Array.Empty<NewFolding>(), -1);
            }
        }

        /// <summary>
        /// The lexer tokens must be refreshed before `RefreshResults`, since highlighting and caret
        /// lookups read them alongside the new key tokens.
        /// </summary>
        void IProcessorTemplateEditorView.OnTextChanged() {
            var charBuffer = m_Parent.EnsureCharBuffer();
            UpdateLexerTokens(charBuffer.Span);
            RefreshResults();
        }

        /// <summary>
        /// Resets both arrays to empty first, then lets the lexer fill them. Any exception from the
        /// lexer is swallowed, so a broken text does not stop editing.
        /// </summary>
        void UpdateLexerTokens(ReadOnlySpan<char> documentChars) {
            m_HighlightTokens = Array.Empty<JsonLexer.HighlightToken>();
            m_FoldTokens = Array.Empty<JsonLexer.FoldToken>();
            try {
                JsonLexer.ParseLexerTokens(documentChars, out m_FoldTokens, out m_HighlightTokens);
            } catch (Exception) { }
        }

        /// <summary>
        /// Every mapping view contributes a name and reference pair. Existing data points use their
        /// own reference; new ones get a fresh id plus a prototype with id, name, value types and
        /// group. Each new prototype gets one setter choosing the SimpleJSON parser, so the two out
        /// arrays match index by index. The template itself is saved with the current text, key
        /// patterns and string patterns.
        /// </summary>
        IProcessorTemplate IProcessorTemplateEditorView.CreateResult(out FactoryPrototype[] newDataPoints, out FactoryPrototypeSetter[][] newDataPointParameters) {

            var newDataPointPrototypes = new List<FactoryPrototype>();
            var newDataPointPrototypeSetters = new List<FactoryPrototypeSetter[]>();
            var parent = m_Parent;
            var dataPointMappings = new List<(String DataPointName, Definitions.SolutionModel.ItemReference Reference)>();
            foreach(var mapping in m_DataPointsView.DataPoints) {
                var refs = mapping.IsNew ? Definitions.SolutionModel.ItemReference.Create(Guid.NewGuid()) : mapping.DataPoint.GetRef();
                dataPointMappings.Add((mapping.Name, refs));
                if(mapping.IsNew) {
                    var setters = new List<FactoryPrototypeSetter>();
                    var dataPoint = FactoryPrototype.Create("datapoint",
                        ItemProperties.IdProperty, refs.ItemId,
                        ItemProperties.NameProperty, mapping.Name,
                        Definitions.SolutionModel.DataPointProperties.CommValueTypeProperty, mapping.CommValueType, 
                        Definitions.SolutionModel.DataPointProperties.TypeProperty, mapping.Type,
                        Definitions.SolutionModel.DataPointProperties.GroupProperty, parent.Group.GetName());
                    setters.Add(new FactoryPrototypeSetter(Definitions.Hw.GenericParserParameters.FormatterTypeProperty, ExecutableImage.MessageProcessors.ParserType.SimpleJSON));
                    newDataPointPrototypes.Add(dataPoint);
                    newDataPointPrototypeSetters.Add(setters.ToArray());
                }
            }
            newDataPoints = newDataPointPrototypes.ToArray();
            newDataPointParameters = newDataPointPrototypeSetters.ToArray();
            return m_Pattern.CreateSave(parent.Document, parent.Group, dataPointMappings.ToArray(),
                    m_KeysView.Keys.Select(view => view.Pattern).ToArray(),
                    m_StringsView.Strings.Select(view => view.Pattern).ToArray());
        }

        void RaisePropertyChanged(String propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A binary search over offset-ordered, non-overlapping tokens with inclusive ends, so a
        /// caret just after a token still hits it. Example: token 5–9 with caret 9 is found; with
        /// caret 10 it is not.
        /// </summary>
        bool TryFindHighlight(Int32 caretOffset, out JsonLexer.HighlightToken highlight) {
            var tokens = m_HighlightTokens;
            var l = 0;
            var r = tokens.Length - 1;
            while(l <= r) {
                var m = (r + l) / 2;
                highlight = tokens[m];
                if(highlight.EndOffset < caretOffset) {
                    l = m + 1;
                } else if(highlight.Offset > caretOffset) {
                    r = m - 1;
                } else {
                    return true;
                }
            }
            highlight = default;
            return false;
        }

        /// <summary>
        /// The same inclusive-end binary search as `TryFindHighlight`, run over the key tokens from
        /// the last `RefreshResults`.
        /// </summary>
        bool TryFindKey(Int32 caretOffset, out SimpleJPathTemplate.KeyToken key) {
            var tokens = m_KeyTokens;
            var l = 0;
            var r = tokens.Length - 1;
            while(l <= r) {
                var m = (r + l) / 2;
                key = tokens[m];
                if(key.EndOffset < caretOffset) {
                    l = m + 1;
                } else if(key.Offset > caretOffset) {
                    r = m - 1;
                } else {
                    return true;
                }
            }
            key = default;
            return false;
        }

        /// <summary>
        /// Disposes the three child views; the static theme subscription is left alone.
        /// </summary>
        public void Dispose() {
            m_DataPointsView.Dispose();
            m_KeysView.Dispose();
            m_StringsView.Dispose();
        }

        /// <summary>
        /// Writes the quoted `{name}` placeholder for the mapping. A caret outside the text appends
        /// it at the end. A string token that already holds a placeholder gets `|name` added inside
        /// it, and other strings, numbers, nulls and bools are replaced. Any other token gets an
        /// insertion at the caret. A caret on no token changes nothing.
        /// </summary>
        internal void LinkDataPoint(SimpleJPathMappingView mapping) {
            var textArea = m_Parent.TextArea;
            var document = m_Parent.Document;
            var caretOffset = m_Parent.CaretOffset;
            var documentChars = m_Parent.EnsureCharBuffer().Span;
            if(caretOffset < 0 || caretOffset >= documentChars.Length) {
                document.Insert(document.TextLength, "\"{" + mapping.Name + "}\"");
                return;

            } else if(TryFindHighlight(caretOffset, out var highlight)) {
                switch(highlight.Type) {
                case JsonLexer.HighlightType.String:
                    var itemName = documentChars.Slice(highlight.Offset, highlight.EndOffset - highlight.Offset);
                    // Length above 4 excludes the bare quoted `{}`, which is replaced instead of
                    // extended.
                    if(itemName.StartsWith("\"{".AsSpan()) && itemName.EndsWith("}\"".AsSpan()) && itemName.Length > 4) {
                        // Inserts before the closing brace and quote. Example: a token `"{A}"` at
                        // 0–5 gets `|B` at offset 3 and becomes `"{A|B}"`.
                        document.Insert(highlight.EndOffset - 2, "|" + mapping.Name);
                    } else {
                        document.Replace(new TextSegment {
                            StartOffset = highlight.Offset,
                            EndOffset = highlight.EndOffset
                        }, "\"{" + mapping.Name + "}\"");
                    }
                    break;
                case JsonLexer.HighlightType.Number:
                case JsonLexer.HighlightType.Null:
                case JsonLexer.HighlightType.Bool:
                    document.Replace(new TextSegment {
                        StartOffset = highlight.Offset,
                        EndOffset = highlight.EndOffset
                    }, "\"{" + mapping.Name + "}\"");
                    break;
                default:
                    document.Insert(caretOffset, "\"{" + mapping.Name + "}\"");
                    break;
                }
            }
        }

        /// <summary>
        /// Collects every old name still mapped to this view that differs from its new name and
        /// rewrites those occurrences in the text in a single document update. It then re-keys the
        /// map under the new name and refreshes the matches. The character span is taken before any
        /// edit is made.
        /// </summary>
        internal void UpdateDataPointName(SimpleJPathMappingView mappingView) {
            var newName = mappingView.Name;
            var nameViewMap = m_NameToViewMap;
            var documentChars = m_Parent.EnsureCharBuffer().Span;
            var document = m_Parent.Document;
            var renameCandidates = new Dictionary<string, string>();
            foreach(var kv in nameViewMap) {
                if(kv.Value == mappingView && kv.Key != newName) {
                    renameCandidates.Add(kv.Key, newName);
                }
            }
            try {
                document.BeginUpdate();
                TemplateHelpers.UpdateDataPointNames(document, documentChars, "\"{", "}\"", "\"{{", renameCandidates);
            } finally {
                // The `finally` block ends the update even if the rename helper throws, so the
                // document is not left inside an open update.
                document.EndUpdate();
            }
            if(renameCandidates.Count > 0) {
                foreach(var kv in renameCandidates) {
                    nameViewMap.Remove(kv.Key);
                }
            }
            // Assigns by index, so a different view already mapped under the new name is replaced.
            nameViewMap[newName] = mappingView;
            RefreshResults();
        }

        internal bool TryGetDataPointFromName(String value, out SimpleJPathMappingView view) => m_NameToViewMap.TryGetValue(value, out view);

        /// <summary>
        /// Returns at most one segment: the JSON read error position from the last refresh.
        /// </summary>
        public ISegment[] GetErrorSegments() {
            return m_InvalidSegment != null ? new ISegment[] { m_InvalidSegment } : Array.Empty<ISegment>();
        }
    }
}
