/*
 * Picks the state evaluator for a mapping set by its mapping type: Value mappings get exact-value
 * lookup, and Mask mappings get bit-mask matching.
 */
using System;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
  public static class StateEvaluatorFactory
  {
    /// <summary>
    /// The returned evaluator subscribes to the segment as it is built, so the caller must Dispose
    /// it to stop updates.
    /// </summary>
    public static IStateEvaluator<TTarget, string> Create<TTarget>(HmiGraphicStateMappings mappings, ICommunicationValueSegment segment, TTarget target, Action<TTarget, string> setter)
    {
      switch(mappings.MappingType)
      {
        case StateMappingType.Value: return new ValueStateEvaluator<TTarget>(mappings, segment, target, setter);
        case StateMappingType.Mask:  return new MaskStateEvaluator<TTarget>(mappings, segment, target, setter);
        default:
          // Any other MappingType value throws.
          throw Exceptions.UnhandledEnumValue(nameof(mappings.MappingType), mappings.MappingType);
      }
    }
  }
}
