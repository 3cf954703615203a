/*
 * Maps a numeric segment value to a state id by exact match. Each mapping becomes a decimal-keyed
 * entry, and the mapping flagged as the unknown value supplies the id used when no entry matches.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using System.Collections.Generic;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
  public class ValueStateEvaluator<TTarget> : NumericEvaluatorBase<TTarget, string>, IStateEvaluator<TTarget, string>
  {
    public ValueStateEvaluator(HmiGraphicStateMappings mappings, ICommunicationValueSegment segment, TTarget target, Action<TTarget, string> setter)
      : base(segment, target, setter)
    {
      // A second mapping with the same Value makes Dictionary.Add throw; with several
      // unknown-value mappings, the last one wins.
      KnownStates = new Dictionary<decimal, string>();
      foreach (var state in mappings)
      {
        string stateId = StateMappingHelper.GetStateId(state, m_BaseType);
        if (state.IsUnknownValue)
            UnknownStateId = stateId;
        else
            KnownStates.Add(state.Value, stateId);
      }
    }

    /// <summary>
    /// Leaves KnownStates and UnknownStateId null until they are assigned, so until then every
    /// evaluation sets null.
    /// </summary>
    public ValueStateEvaluator(ICommunicationValueSegment segment, TTarget target, Action<TTarget, string> setter)
      : base(segment, target, setter)
    { }

    public string UnknownStateId { get; set; }

    public Dictionary<decimal, string> KnownStates { get; set; }

    protected override void Evaluate(Value value)
    {
      var getter = new DecimalGetter{ Value = value };
      decimal intermediateValue = m_BaseType.DispatchTo<DecimalGetter, decimal>(ref getter);
      // For example, with mappings 0 to Off, 1 to On and unknown Err, the value 2 gives Err.
      string result = UnknownStateId;
      if (KnownStates != null && KnownStates.TryGetValue(intermediateValue, out string state))
      {
        result = state;
      }
      Setter(m_Target, result);
    }
  }
}
