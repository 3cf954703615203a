/*
 * Lazily creates and clears the one value editor that each text parser evaluator view exposes. The
 * interlocked operations let callers racing on the same holder field share a single editor
 * instance.
 */
using System.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview
{
  public static class EvaluatorViewHelpers
  {
    public static IViewModel GetCreateValueEditor(ref IViewModel valueHolder,
      ITextParserEvaluatorView owner, PropertyDefinitionBase valueProperty)
    {
      var result = valueHolder;
      if (result is null)
      {
        var t = SimplePropertyGrid.GenerateSingle(owner, owner, valueProperty);
        // CompareExchange stores t only while the slot is still null and returns the previous
        // value. That value is null when this call won, so the ?? falls back to t.
        result = Interlocked.CompareExchange(ref valueHolder, t, null) ?? t;
        // The caller lost the race: the winner's editor is returned and ResetRulesAndTarget is
        // called on the discarded one.
        if (!ReferenceEquals(t, result) && t is SimplePropertyView s)
          s.ResetRulesAndTarget();
      }
      return result;
    }

    public static void ClearValueEditor(ref IViewModel valueHolder)
    {
      // Exchange detaches the editor and leaves null behind in one step, so the next
      // GetCreateValueEditor builds a fresh editor. The detached editor then has its rules and
      // target reset.
      if (Interlocked.Exchange(ref valueHolder, null) is SimplePropertyView s)
        s.ResetRulesAndTarget();
    }
  }
}
