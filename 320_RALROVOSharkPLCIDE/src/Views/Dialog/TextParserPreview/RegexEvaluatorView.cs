/*
 * Previews a regular expression against the owner dialog's text. It lists each match's groups,
 * capped at 256 groups per match and 255 matches. A pattern change reparses and revalidates
 * through TryParseRegex. A flag change only rebuilds the last compiled regex with new options and
 * keeps the existing validation results. Both kinds of change report the pattern, flags and
 * evaluator type to the owner, and refresh the results when AutoRefresh is true. The constructor
 * sets fields directly, so nothing compiles until OnSelected or a later property change.
 */
using System;
using System.Text.RegularExpressions;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser.Regex;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using ICSharpCode.AvalonEdit.Folding;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview
{
  public class RegexEvaluatorView : ITextParserEvaluatorView
  {
    /// <summary>
    /// Lets the value editor read and write RegexFormula, and so triggers a reparse on each edit.
    /// </summary>
    public static TemporaryPropertyDefinition<string, RegexEvaluatorView> RegexFormulaProperty =
      new TemporaryPropertyDefinition<string, RegexEvaluatorView>(
        "Temporary.RegexEvaluatorView.RegexFormula",
        x => x.RegexFormula,
        (x, value) => x.RegexFormula = value);

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private string m_RegexExpression;
    private TextParserPreviewDialog m_Owner;
    private RegexFlags m_RegexFlags;
    private ObservableCollectionImpl<ValidationResult> m_ValidationResults;
    private ObservableCollectionImpl<TextParserItemView> m_ParserResults;
    private bool m_AutoRefresh;
    private Regex m_Regex;
    /// <summary>
    /// Holds a copy of the preview text, read once after each text change; OnTextChanged clears it
    /// so the next refresh reads the text again.
    /// </summary>
    private string m_CachedString;
    private IViewModel m_ValueEditor;

    public bool AutoRefresh
    {
      get => m_AutoRefresh;
      set => DoPropertyChange(ref m_AutoRefresh, nameof(AutoRefresh), value);
    }

    public string RegexFormula
    {
      get => m_RegexExpression;
      set => DoPropertyChange(ref m_RegexExpression, nameof(RegexFormula), value);
    }


    /// <summary>
    /// True means the IgnoreCase flag is clear; setting it to false sets the flag.
    /// </summary>
    public bool CaseSensitive
    {
      get => !m_RegexFlags.HasFlag(RegexFlags.IgnoreCase);
      set => SetRegexFlag(RegexFlags.IgnoreCase, !value, nameof(CaseSensitive));
    }

    public bool CultureInvariant
    {
      get => m_RegexFlags.HasFlag(RegexFlags.CultureInvariant);
      set => SetRegexFlag(RegexFlags.CultureInvariant, value, nameof(CultureInvariant));
    }

    public bool Singleline
    {
      get => m_RegexFlags.HasFlag(RegexFlags.Singleline);
      set => SetRegexFlag(RegexFlags.Singleline, value, nameof(Singleline));
    }

    public bool Multiline
    {
      get => m_RegexFlags.HasFlag(RegexFlags.Multiline);
      set => SetRegexFlag(RegexFlags.Multiline, value, nameof(Multiline));
    }

    public IViewModel ValueEditor =>
      EvaluatorViewHelpers.GetCreateValueEditor(ref m_ValueEditor, this, RegexFormulaProperty);


    public IObservableList<ValidationResult> ValidationResults => m_ValidationResults;
    public IObservableList<TextParserItemView> ParserResults => m_ParserResults;

    public RegexEvaluatorView(TextParserPreviewDialog owner, RegexFlags flags, string expression)
    {
      m_Owner = owner;
      m_RegexFlags = flags;
      m_RegexExpression = expression;

      m_ValidationResults = new ObservableCollectionImpl<ValidationResult>();
      m_ParserResults = new ObservableCollectionImpl<TextParserItemView>();
    }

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
      switch (propertyName)
      {
        case nameof(AutoRefresh):
          if (AutoRefresh)
            RefreshResults();
          break;
        case nameof(CaseSensitive):
        case nameof(CultureInvariant):
        case nameof(Singleline):
        case nameof(Multiline):
        case nameof(RegexFormula):
          // Only a pattern change reparses and revalidates; the four flag properties reuse the
          // pattern of the current m_Regex.
          UpdateRegex(propertyName == nameof(RegexFormula));
          if (AutoRefresh)
            RefreshResults();
          break;
      }

      PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    public void OnSelected()
    {
      UpdateRegex(true);
    }

    private void UpdateRegex(bool updatePattern)
    {
      var pattern = RegexFormula;
      var flags = m_RegexFlags;
      var result = false;

      ParserResults.Clear();
      if (updatePattern)
      {
        ValidationResults.Clear();

        if (!PropertyValueValidatorsTextParser.TryParseRegex(pattern, flags, out m_Regex, out var validationResult))
          ValidationResults.Add(validationResult);
        else
          result = true;
      }
      else
      {
        var local = m_Regex;
        if (local is not null)
        {
          // Regex.ToString returns the pattern the regex was built from, so only the options
          // change. With no compiled regex, result stays false.
          m_Regex = new Regex(local.ToString(), PropertyValueValidatorsTextParser.GetRegexOptions(flags));
          result = true;
        }
      }


      // The owner receives the success flag together with the current pattern, flags and evaluator
      // type.
      m_Owner.SetResult(result, new[] {
        new FactoryPrototypeSetter(TextParserGroupParameters.RegexProperty, pattern),
        new FactoryPrototypeSetter(TextParserGroupParameters.RegexFlagsProperty, flags),
        new FactoryPrototypeSetter(TextParserGroupParameters.EvaluatorTypeProperty, TextEvaluatorType.Regex) },
        ValidationResults
      );
    }

    /// <summary>
    /// Sets or clears one bit and raises a change only when the flags actually differ. For example,
    /// setting Multiline while it is already set does nothing.
    /// </summary>
    private void SetRegexFlag(RegexFlags flag, bool value, string propertyName)
    {
      var regexFlags = m_RegexFlags;
      if (value)
        regexFlags |= flag;
      else
        regexFlags &= ~flag;

      if (regexFlags != m_RegexFlags)
      {
        m_RegexFlags = regexFlags;
        RaisePropertyChanged(propertyName);
      }
    }

    public void UpdateFoldings(FoldingManager manager)
    {
      // Regex previews have no foldable regions, so any existing foldings are cleared.
      manager.UpdateFoldings(Array.Empty<NewFolding>(), -1);
    }

    public void Dispose()
    {
      EvaluatorViewHelpers.ClearValueEditor(ref m_ValueEditor);
    }

    public void OnTextChanged()
    {
      m_CachedString = null;
      if (AutoRefresh)
        RefreshResults();
    }

    public void RefreshResults()
    {
      var regex = m_Regex;
      if (regex is null)
        return;

      // The early return leaves the list untouched, but UpdateRegex already clears the results
      // whenever the pattern or flags change.
      ParserResults.Clear();

      var content = m_CachedString ?? (m_CachedString = m_Owner.PreviewDocument.Text);
      var match = regex.Match(content);
      // i numbers the matches and k numbers the groups, group 0 being the whole match. Tracing the
      // caps: groups 0 through 255 are added before the break at k == 255, and matches 0 through
      // 254 are listed before ++i reaches 255.
      for (int i = 0; match.Success;)
      {
        for (int k = 0; k < match.Groups.Count; k++)
        {
          var group = match.Groups[k];
          // Regex results carry no line position, so Line and LineOffset are 0.
          ParserResults.Add(new TextParserItemView(group.Value, i, k, 0, 0));
          if (k == byte.MaxValue)
            break;
        }

        match = match.NextMatch();

        if (++i == byte.MaxValue)
          break;
      }
    }
  }
}
