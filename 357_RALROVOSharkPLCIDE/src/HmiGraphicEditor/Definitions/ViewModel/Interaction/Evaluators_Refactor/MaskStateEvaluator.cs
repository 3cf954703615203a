using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
  /// <summary>
  /// Picks a state id by testing the value against bit masks; the first listed mask that matches
  /// wins, so the order of the mappings sets the priority.
  /// </summary>
  public sealed class MaskStateEvaluator<TTarget> : NumericEvaluatorBase<TTarget, string>, IStateEvaluator<TTarget, string>
  {
    private Dispatcher m_Dispatcher;

    private readonly List<MaskState> m_KnownStates;
    private readonly string          m_DefaultStateId;

    public MaskStateEvaluator(HmiGraphicStateMappings mappings, ICommunicationValueSegment segment, TTarget target, Action<TTarget, string> setter)
      : base(segment, target, setter)
    {
      //  Knowing the perimeters of the segment, we take the state map of the templates
      m_KnownStates = new List<MaskState>(mappings.Count);
      //copy the state values
      foreach (var state in mappings)
      {
        // The id is taken for every mapping, default included, before the unknown-value check
        // below can skip it.
        string stateId = StateMappingHelper.GetStateId(state, m_BaseType);
        if (state.IsDefaultState)
        {
          // If several mappings are marked default, the last one seen wins.
          m_DefaultStateId = stateId;
          // The default state cannot be an Unknown state
          if (state.IsUnknownValue)
            continue;
        }

        // A default state that is not the unknown value stays in the list, so it can also match by
        // its mask.
        var maskState = new MaskState(state, stateId);
        m_KnownStates.Add(maskState);
      }

      // shrink to fit
      m_KnownStates.TrimExcess();
    }


    protected override void Evaluate(Value value)
    {
      // Null value has the precedent over everything
      if (value?.Data == null)
      {
        // With no default state, a null value leaves the target showing whatever it showed before.
        if (m_DefaultStateId != null)
        {
          Setter(m_Target, m_DefaultStateId);
        }

        return;
      }

      m_Dispatcher.Data = value.Data;
      // Smaller types land in the low bytes of a zeroed ulong, so a byte 0x05 reads as 5 and the
      // masks compare as unsigned.
      ulong numericValue = m_BaseType.DispatchTo<Dispatcher, ulong>(ref m_Dispatcher);

      for (int index = 0, count = m_KnownStates.Count; index < count; ++index)
      {
        MaskState state = m_KnownStates[index];
        // A mask of 0 with a value of 0 matches everything, so such a state catches every value
        // and hides any state listed after it.
        if ((numericValue & state.Mask) == state.Value)
        {
          Setter(m_Target, state.StateId);
          return;
        }
      }

      // No matched value found, or no value conditions available
      if (m_DefaultStateId != null)
      {
        Setter(m_Target, m_DefaultStateId);
      }
    }


    //  This structure is an type-safe bridge between CommValue semantics and real type
    //  and this is why an unsafe cast is used with an unboxed object
    private struct Dispatcher : IPrimitiveTypeDispatcher<ulong>
    {
      public object Data;
      public ulong  Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
      {
        //  Reinterpret the unboxed value in the low bytes of a zeroed result
        ulong result = default;
        // The result is zeroed first, so the bytes above the size of TClrType stay 0.
        ref TClrType asTClrType = ref System.Runtime.CompilerServices.Unsafe.As<ulong, TClrType>(ref result);
        asTClrType = System.Runtime.CompilerServices.Unsafe.Unbox<TClrType>(Data);

        return result;
      }
    }
  }
}
