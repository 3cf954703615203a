/*
 * Backs the XPath page of a text-parser preview dialog by checking an XPath formula, reporting the
 * outcome and parser settings to the owner dialog, building XML foldings for the preview text and
 * listing what the expression yields. A change to XPathFormula re-parses it in UpdateExpression,
 * which clears both result lists, stores the compiled expression and calls the owner's SetResult.
 * RefreshResults then runs that stored expression against the owner's PreviewDocument. While
 * AutoRefresh is true, a refresh follows a formula change, a text change or the switching on of
 * AutoRefresh itself. OnTextChanged rebuilds foldings, which UpdateFoldings later hands to an
 * AvalonEdit FoldingManager.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Collections;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels.Text;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Editor;
using RALROVO.SharkPLC.IDE.Infrastructure.ValueEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using ICSharpCode.AvalonEdit.Folding;
using RALROVO.SharkPLC.IDE.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview {
  public class XPathEvaluatorView : ITextParserEvaluatorView {
    TextParserPreviewDialog m_Owner;

    string m_XPathFormula;
    bool m_AutoRefresh;

    XmlFoldingStrategy m_FoldingStrategy;
    int m_ErrorOffset;
    NewFolding[] m_FoldingNodes;

    XPathExpression m_XPathExpression;

    IViewModel m_ValueEditor;

    /// <summary>
    /// ValueEditor passes this definition to the helper, so the editor it creates reads and writes
    /// XPathFormula.
    /// </summary>
    public static TemporaryPropertyDefinition<string, XPathEvaluatorView> XPathFormulaProperty =
      new TemporaryPropertyDefinition<string, XPathEvaluatorView>(
          "Temporary.XPathEvaluatorView.XPathFormula"
        , x => x.XPathFormula
        , (x, value) => { x.XPathFormula = value; }
        );

    public event PropertyChangedEventHandler PropertyChanged;

    public string XPathFormula {
      get => m_XPathFormula;
      set => DoPropertyChange(ref m_XPathFormula, nameof(XPathFormula), value);
    }

    public bool AutoRefresh {
      get => m_AutoRefresh;
      set => DoPropertyChange(ref m_AutoRefresh, nameof(AutoRefresh), value);
    }

    public IViewModel ValueEditor {
      // Created lazily on first read and kept in m_ValueEditor until Dispose clears it.
      get => EvaluatorViewHelpers.GetCreateValueEditor(ref m_ValueEditor, this, XPathFormulaProperty);
    }

    public RALROVO.Core.Collections.IObservableList<ValidationResult> ValidationResults { get; }

    public RALROVO.Core.Collections.IObservableList<TextParserItemView> ParserResults { get; }

    public XPathEvaluatorView(TextParserPreviewDialog owner, string expression) {
      m_Owner = owner;
      m_XPathFormula = expression;
      m_FoldingStrategy = new XmlFoldingStrategy() { ShowAttributesWhenFolded = false };
      m_FoldingNodes = Array.Empty<NewFolding>();
      ValidationResults = new RALROVO.Core.Collections.ObservableCollectionImpl<ValidationResult>();
      ParserResults = new RALROVO.Core.Collections.ObservableCollectionImpl<TextParserItemView>();
    }

    /// <summary>
    /// Side effects run only on a real change, so assigning an equal value re-parses and refreshes
    /// nothing.
    /// </summary>
    void DoPropertyChange<T>(ref T valueHolder, string propertyName, T newValue) {
      if (PropertyChangedNotifierBase.IsChange(valueHolder, newValue)) {
        valueHolder = newValue;
        RaisePropertyChanged(propertyName);
      }
    }

    /// <summary>
    /// The side effects run before PropertyChanged is raised, so listeners already see the new
    /// validation and results. UpdateExpression must come before RefreshResults because the refresh
    /// reads the expression it stores.
    /// </summary>
    void RaisePropertyChanged(string propertyName) {
      switch (propertyName) {
        case nameof(XPathFormula):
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

    public void OnSelected() {
      UpdateExpression();
    }

    /// <summary>
    /// The validation result is added whether parsing succeeded or not. The stored expression is
    /// whatever the parser outputs, and RefreshResults skips evaluation when it is null.
    /// </summary>
    void UpdateExpression() {
      var ok = false;

      var expression = XPathFormula;

      ValidationResults.Clear();
      ParserResults.Clear();

      if (PropertyValueValidatorsTextParser.TryParseXPath(expression, out var xPath, out var validationResult)) {
        ok = true;
      }
      ValidationResults.Add(validationResult);

      m_XPathExpression = xPath;

      // The owner gets the success flag, setters that select the XPath evaluator with the raw
      // formula, and the current validation list.
      m_Owner.SetResult(ok,
        new[] {
          new FactoryPrototypeSetter(TextParserGroupParameters.EvaluatorTypeProperty, TextEvaluatorType.XPath),
          new FactoryPrototypeSetter(TextParserGroupParameters.XPathProperty, expression)
        },
        ValidationResults
        );
    }

    public void OnTextChanged() {
      var document = m_Owner.PreviewDocument;
      using (TextReader reader = document.CreateReader()) {
        using (var invalidElementSkipReader = new RALROVO.SharkPLC.NetDriver.TextParser.Evaluators.XPathEvaluator.BadElementSkippingXmlReader(reader)) {
          try {
            // Reads through a reader that skips bad elements. Any exception leaves no foldings and
            // an error offset of zero, so the editor shows no folds and does not fail.
            m_FoldingNodes = m_FoldingStrategy.CreateNewFoldings(document, invalidElementSkipReader, out var firstErrorOffset).ToArray();
          }
          catch {
            m_FoldingNodes = Array.Empty<NewFolding>();
            m_ErrorOffset = 0;
          }
        }
      };

      if (AutoRefresh)
        RefreshResults();
    }

    public void UpdateFoldings(FoldingManager manager) {
      manager.UpdateFoldings(m_FoldingNodes, m_ErrorOffset);
    }

    public void RefreshResults() {
      ParserResults.Clear();

      // No expression to run, so the list stays empty.
      if (m_XPathExpression == null)
        return;

      List<MatchNode> results;
      try {
        EvaluateXPath(m_Owner.PreviewDocument, m_XPathExpression, out results);
      }
      catch (System.Xml.XmlException) {
        return;
      }
      for (int i = 0; i < results.Count; i++) {
        // Each match gets its position i as index, with subindex 0.
        ParserResults.Add(new TextParserItemView(
          results[i].Value,
          i,
          0,
          results[i].Line,
          results[i].LineOffset)
          );
      }
    }

    /// <summary>
    /// Scalar return types give exactly one match. Node-set queries give one match per node, up to
    /// 255. For example, "count(//item)" over three items is a Number, evaluates to 3.0 and becomes
    /// one match with value "3".
    /// </summary>
    void EvaluateXPath(ICSharpCode.AvalonEdit.Document.TextDocument document, XPathExpression xpathExpression, out List<MatchNode> matches) {
      matches = new List<MatchNode>();

      using (TextReader reader = document.CreateReader()) {
        using (var invalidElementSkipReader = new RALROVO.SharkPLC.NetDriver.TextParser.Evaluators.XPathEvaluator.BadElementSkippingXmlReader(reader)) {
          var xmlDoc = new XPathDocument(invalidElementSkipReader);
          var navigator = xmlDoc.CreateNavigator();

          switch (xpathExpression.ReturnType) {
            case XPathResultType.Number:
            case XPathResultType.String:
            case XPathResultType.Boolean:
            case XPathResultType.Error:
              var result = navigator.Evaluate(xpathExpression);
              if (result != null) {
                matches.Add(MatchNode.CreateFromEvaluation(navigator, result));
              }
              break;

            default:
              var res = navigator.Select(xpathExpression);
              while (res.MoveNext()) {
                matches.Add(MatchNode.Create(res.Current));
                // The limit of 255 keeps a broad query from filling the list without bound.
                if (matches.Count == 255)
                  break;
              }
              break;
          }
        }
      };

    }

    /// <summary>
    /// Holds the text of one match.
    /// </summary>
    private struct MatchNode {
      public static MatchNode Create(XPathNavigator navigator) {
        return new MatchNode { Value = navigator.Value };
      }

      internal static MatchNode CreateFromEvaluation(XPathNavigator navigator, object evaluationResult) {
        // Strings stay as they are, and other results are turned into text by ToString, so a
        // Boolean true becomes "True".
        if (evaluationResult is string s) {
          return new MatchNode { Value = s };
        }
        else {
          return new MatchNode { Value = evaluationResult.ToString() };
        }
      }

      public string Value { get; set; }
      public int Line { get; internal set; }
      public int LineOffset { get; internal set; }
    }


    public void Dispose() {
      // Releases the lazily created value editor through the same helper that made it.
      EvaluatorViewHelpers.ClearValueEditor(ref m_ValueEditor);
    }
  }
}
