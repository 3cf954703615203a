/*
 * Previews a JPath expression against the owner dialog's JSON text, and supplies syntax
 * highlighting and folding for the preview editor. Setting JPathFormula parses it into tokens and
 * a recursion stack, then reports validity and the matching factory settings to the owner.
 * OnTextChanged re-lexes the text with JsonLexer for colours and folds. RefreshResults streams the
 * owner's UTF-8 bytes through Utf8JsonReader, tracks the path to each token, and lists every
 * scalar the expression selects. Refreshes also run on their own whenever AutoRefresh is true.
 * HighlightLine colours tokens only after SetInnerHighlighting has supplied the definition that
 * provides the named colours.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Core.Collections;
using RALROVO.Core.JPath;
using RALROVO.Core.JPath.Tokens;
using RALROVO.Core.JPath.Utility;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Utility;
using static RALROVO.Core.Utility.JsonLexer;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview
{
  public class JPathEvaluatorView : ComplexHighlightingRuleSet, ITextParserEvaluatorView
  {
    /// <summary>
    /// Binds the value editor to JPathFormula through these getter and setter lambdas, so an edit
    /// in the editor goes through the setter and triggers a reparse.
    /// </summary>
    public static TemporaryPropertyDefinition<string, JPathEvaluatorView> JPathFormulaProperty =
      new TemporaryPropertyDefinition<string, JPathEvaluatorView>(
        "Temporary.JPathEvaluatorView.JPathFormula",
        x => x.JPathFormula,
        (x, value) => x.JPathFormula = value);

    private string m_JPathExpression;
    private bool m_AutoRefresh;
    private IHighlightingDefinition m_InnerDefinition;
    /// <summary>
    /// The two lexer outputs describe the current preview text and are replaced by each
    /// UpdateLexerTokens call.
    /// </summary>
    private FoldToken[] m_FoldTokens;
    private HighlightToken[] m_HighlightTokens;
    private TextParserPreviewDialog m_Owner;
    /// <summary>
    /// These hold whatever TryParseJPath last produced; RefreshResults skips evaluation while the
    /// tokens are null.
    /// </summary>
    private JPathTokenBase[] m_JPathTokens;
    private BitStack64 m_IsRecursiveStack;
    private IViewModel m_ValueEditor;


    public string JPathFormula
    {
      get => m_JPathExpression;
      set => DoPropertyChange(ref m_JPathExpression, nameof(JPathFormula), value);
    }

    public bool AutoRefresh
    {
      get => m_AutoRefresh;
      set => DoPropertyChange(ref m_AutoRefresh, nameof(AutoRefresh), value);
    }

    public IViewModel ValueEditor => EvaluatorViewHelpers.GetCreateValueEditor(ref m_ValueEditor, this,
      JPathFormulaProperty);

    public IObservableList<ValidationResult> ValidationResults { get; }
    public IObservableList<TextParserItemView> ParserResults { get; }
    public event PropertyChangedEventHandler PropertyChanged;

    public JPathEvaluatorView(TextParserPreviewDialog owner, string expression)
    {
      m_Owner = owner;

      ValidationResults = new ObservableCollectionImpl<ValidationResult>();
      ParserResults = new ObservableCollectionImpl<TextParserItemView>();

      // Assigning through the property, not the field, runs UpdateExpression at once, unless
      // IsChange sees no change from the initial null. That is why m_Owner and both lists must
      // already be set: UpdateExpression clears the lists and calls m_Owner.SetResult.
      JPathFormula = expression;
    }

    /// <summary>
    /// A value is stored and its side effects run only when IsChange reports a difference, so
    /// assigning the same formula again neither reparses nor refreshes.
    /// </summary>
    private void DoPropertyChange<T>(ref T valueHolder, string propertyName, T newValue)
    {
      if (PropertyChangedNotifierBase.IsChange(valueHolder, newValue))
      {
        valueHolder = newValue;
        RaisePropertyChanged(propertyName);
      }
    }

    private void RaisePropertyChanged(string propertyName)
    {
      // The side effects run before PropertyChanged is raised, so listeners already see the
      // updated validation and parser results.
      switch (propertyName)
      {
        case nameof(JPathFormula):
          UpdateExpression();
          if (AutoRefresh)
            RefreshResults();
          break;

        case nameof(AutoRefresh):
          if (AutoRefresh)
            RefreshResults();
          break;
      }

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void OnSelected()
    {
      UpdateExpression();
    }

    /// <summary>
    /// Clears both result lists, reparses the formula, stores the new tokens, and tells the owner
    /// whether parsing succeeded together with setters for the evaluator type and the JPath text.
    /// </summary>
    private void UpdateExpression()
    {
      var result = false;
      var pattern = JPathFormula;

      ValidationResults.Clear();
      ParserResults.Clear();

      if (PropertyValueValidatorsTextParser.TryParseJPath(pattern, out var jPathTokens, out var isRecursiveStack,
        out var validationResult))
        result = true;

      // The validation result is added whether or not parsing succeeded.
      ValidationResults.Add(validationResult);

      m_IsRecursiveStack = isRecursiveStack;
      m_JPathTokens = jPathTokens;

      m_Owner.SetResult(result, new[] {
        new FactoryPrototypeSetter(TextParserGroupParameters.EvaluatorTypeProperty,
          TextEvaluatorType.JPath), new FactoryPrototypeSetter(TextParserGroupParameters.JPathProperty, pattern) },
        ValidationResults);
    }

    public void OnTextChanged()
    {
      // Lexing runs on every text change, whatever AutoRefresh is, so colours and folds follow the
      // text even when results are not refreshed.
      var chars = m_Owner.EnsureCharBuffer().Span;
      UpdateLexerTokens(chars);
      if (AutoRefresh)
        RefreshResults();
    }

    public void RefreshResults()
    {
      var data = m_Owner.EnsureByteBuffer();
      // Results are cleared before the null check, so an unparsable expression leaves an empty
      // list rather than stale matches.
      ParserResults.Clear();
      if (m_JPathTokens is null)
        return;

      EvaluateJPath(data, m_JPathTokens, m_IsRecursiveStack, out var matches);

      // Index is the match's position in document order. SubIndex is 0 because a JPath match has
      // no groups.
      for (var index = 0; index < matches.Count; index++)
        ParserResults.Add(new TextParserItemView(matches[index].Value, index, 0, matches[index].Line,
          matches[index].LineOffset));
    }

    public void UpdateFoldings(FoldingManager manager)
    {
      // Copied to a local so a concurrent UpdateLexerTokens cannot swap the array mid-loop.
      var currentTokens = m_FoldTokens;
      if (currentTokens is not null)
      {
        var newList = new List<NewFolding>();
        for (var index = 0; index < currentTokens.Length; index++)
        {
          var foldToken = currentTokens[index];
          var startOffset = foldToken.Offset;
          var endOffset = foldToken.EndOffset;
          var type = foldToken.Type;
          // Only array, object and comment regions become foldings; other fold types are skipped.
          switch (type)
          {
            case FoldType.Array:
            case FoldType.Object:
            case FoldType.Comment:
              newList.Add(new NewFolding(startOffset, endOffset));
              break;
          }
        }

        // AvalonEdit reads -1 as the first error offset meaning no parse error.
        manager.UpdateFoldings(newList, -1);
      }
      else
        manager.UpdateFoldings(Array.Empty<NewFolding>(), -1);
    }

    public void UpdateLexerTokens(Span<char> documentChars)
    {
      // Cleared first so a failing lex cannot leave tokens from earlier text. The exception is
      // swallowed so that malformed JSON never breaks editing; it only leaves fewer colours and
      // folds.
      m_HighlightTokens = Array.Empty<HighlightToken>();
      m_FoldTokens = Array.Empty<FoldToken>();
      try
      {
        JsonLexer.ParseLexerTokens(documentChars, out m_FoldTokens,
          out m_HighlightTokens);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Holds the text of one matched scalar. Line and LineOffset are not assigned anywhere in this
    /// file, so they stay 0.
    /// </summary>
    private struct MatchNode
    {
      public string Value;
      public int Line;
      public int LineOffset;

      public MatchNode(string value)
      {
        // Zeroes every field before Value is set, which is why Line and LineOffset come out as 0.
        this = default;
        Value = value;
      }
    }


    /// <summary>
    /// currentScope[d] describes the container, property or array item at depth d, so the slice
    /// 0..depth is the path from the root to the current token. Each scalar is tested against the
    /// JPath tokens with that path; matches are appended in document order.
    /// </summary>
    private static void EvaluateJPath(ReadOnlySpan<byte> buffer, JPathTokenBase[] tokens, BitStack64 isRecursiveStack,
      out List<MatchNode> matches)
    {
      matches = new List<MatchNode>();

      var reader = new Utf8JsonReader(buffer, JsonExtensions.DefaultOptions);
      // Sized to the reader's MaxDepth plus one, so currentScope[depth] stays in range for any depth
      // the reader accepts.
      Span<JNode> currentScope = stackalloc JNode[JsonExtensions.DefaultOptions.MaxDepth + 1];
      currentScope[0].SetAsRoot();
      int propertyLength, arrayIndex, nextValue, openParenthesis;
      while (reader.ReadSafe())
      {
        var depth = reader.CurrentDepth;
        switch (reader.TokenType)
        {
          case JsonTokenType.StartObject:
          case JsonTokenType.StartArray:
            currentScope[depth].ArrayCounter = reader.TokenType == JsonTokenType.StartArray ? 0 : -1;
            currentScope[depth].StartIndex = (int)reader.TokenStartIndex;
            // A container nested inside an array also takes the index that IncrementArrayElement
            // reports, so paths through arrays carry element positions.
            if (JNode.IncrementArrayElement(depth, currentScope, out arrayIndex))
              currentScope[depth].SetAsArrayItem(arrayIndex);
            break;
          case JsonTokenType.EndArray:
          case JsonTokenType.EndObject:
            // Clearing the slot when its container closes keeps its state from leaking into the
            // next sibling at the same depth.
            currentScope[depth].Reset();
            break;
          case JsonTokenType.PropertyName:
            // A property's value token arrives at the same depth as its name, so the path
            // evaluated for that value ends with this name.
            currentScope[depth].SetAsProperty(reader.FindEscapedString(buffer, out propertyLength), propertyLength);
            break;
          case JsonTokenType.String:
            if (JNode.IncrementArrayElement(depth, currentScope, out openParenthesis))
              currentScope[depth].SetAsArrayItem(openParenthesis);
            if (JPathRunner.EvaluateJPath(tokens, isRecursiveStack, currentScope.Slice(0, depth + 1), buffer))
            {
              // A string's text is cut from the buffer at the start and length that
              // FindEscapedString reports.
              var value = UTF8Helpers.GetUTF8String(buffer.Slice(reader.FindEscapedString(buffer, out nextValue), nextValue));
              matches.Add(new MatchNode(value));
            }

            break;
          case JsonTokenType.True:
          case JsonTokenType.False:
          case JsonTokenType.Number:
          case JsonTokenType.Null:
            if (JNode.IncrementArrayElement(depth, currentScope, out arrayIndex))
              currentScope[depth].SetAsArrayItem(arrayIndex);
            if (JPathRunner.EvaluateJPath(tokens, isRecursiveStack, currentScope.Slice(0, depth + 1), buffer))
            {
              // Numbers, true, false and null are taken as their literal bytes, from
              // TokenStartIndex for ValueSpan.Length bytes.
              var value = UTF8Helpers.GetUTF8String(buffer.Slice((int)reader.TokenStartIndex, reader.ValueSpan.Length));
              matches.Add(new MatchNode(value));
            }

            break;
        }
      }
    }

    /// <summary>
    /// Rebuilds the line's sections from the lexer tokens and clips each overlapping token to the
    /// line. For example, a line spanning 10..20 and a token spanning 15..30 give a section at 15
    /// with length 5. The break assumes the tokens are in ascending offset order.
    /// </summary>
    public override void HighlightLine(HighlightedLine highlightedLine)
    {
      if (highlightedLine is null)
        return;

      var docLine = highlightedLine.DocumentLine;
      var tokens = m_HighlightTokens;

      if (tokens is null || tokens.Length == 0)
      {
        highlightedLine.Sections.Clear();
        return;
      }

      var lineStart = docLine.Offset;
      var lineEnd = docLine.EndOffset;

      highlightedLine.Sections.Clear();

      for (var k = 0; k < tokens.Length; k++)
      {
        var token = tokens[k];

        if (lineStart > token.EndOffset)
          continue;

        if (lineEnd <= token.Offset)
          break;

        var startOffset = token.Offset;
        if (startOffset < lineStart)
          startOffset = lineStart;

        var endOffset = token.EndOffset;
        if (endOffset > lineEnd)
          endOffset = lineEnd;

        var colorName = token.Type switch
        {
          HighlightType.Comment => "Comment",
          HighlightType.String => "String",
          HighlightType.PropertyName => "FieldName",
          HighlightType.Punctuation => "Punctuation",
          HighlightType.Number => "Number",
          HighlightType.Null => "Null",
          HighlightType.Bool => "Bool",
          _ => default
        };

        // A token gets no section when its type has no colour name, when no inner definition is
        // set, or when the definition lacks that named colour.
        var color = colorName is not null ? m_InnerDefinition?.GetNamedColor(colorName) : null;

        if (color is not null)
          highlightedLine.Sections.Add(new HighlightedSection
          {
            Offset = startOffset,
            Color = color,
            Length = endOffset - startOffset
          });
      }
    }

    /// <summary>
    /// Must be called before highlighting can produce any colours.
    /// </summary>
    internal void SetInnerHighlighting(IHighlightingDefinition highlightingDefinition)
    {
      m_InnerDefinition = highlightingDefinition;
    }

    public void Dispose()
    {
      EvaluatorViewHelpers.ClearValueEditor(ref m_ValueEditor);
    }
  }
}
