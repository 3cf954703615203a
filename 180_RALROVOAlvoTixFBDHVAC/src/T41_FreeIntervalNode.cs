/*
 * Declares two enums: one places a moment relative to an interval, and one names fixed interval
 * lengths.
 */
using RALROVO.JalmeDor.SCADA;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.AlvoTix.FBDHVAC
{
  enum T41_IntervalMatch { Before, Inside, After, Outside };
  enum T41_FixedIntervalKind { Quarter, Hour, Day, Week, Month, Year };
}
