/*
 * Maps a numeric segment value to an integer, such as a percentage, by clamping it to a linear
 * transform's range, applying the transform and rounding. A dispatcher struct carries the
 * transform and the current raw data into the type dispatch.
 */
using System;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Transforms;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
  public sealed class ProgressEvaluator<TTarget> : NumericEvaluatorBase<TTarget, int>
  {

    private ProgressDispatcher m_Dispatcher;

    public ProgressEvaluator(ICommunicationValueSegment segment, TTarget target, Action<TTarget, int> setter, LinearTransform transform)
      : base(segment, target, setter)
    {
      m_Dispatcher = new ProgressDispatcher { Transform = transform };
    }

    protected override void Evaluate(Value value)
    {
      m_Dispatcher.Data = value.Data;
      int percentValue = m_BaseType.DispatchTo<ProgressDispatcher, int>(ref m_Dispatcher);
      Setter(m_Target, percentValue);
    }

    private struct ProgressDispatcher : IPrimitiveTypeDispatcher<int>
    {
      public LinearTransform Transform;
      public object          Data;

      public int Dispatch<TClrType>(IPrimitiveType<TClrType> type) where TClrType : unmanaged
      {
        var      convertedValue = Convert.ToDouble(Data);
        //  Input perimeters should match with data (taking in account potential offset), but cut for precaution
        double   clampedValue   = MathOperations.Clamp(convertedValue, Transform.Min, Transform.Max);
        //  Transforms have precedence over weird decimal tricks with symbolics
        double   valueAfterTransform = Transform.Apply(clampedValue);

        //  Round safely and cast to destination type (int)
        return (int)Math.Round(valueAfterTransform, MidpointRounding.AwayFromZero);
      }
    }
  }
}
