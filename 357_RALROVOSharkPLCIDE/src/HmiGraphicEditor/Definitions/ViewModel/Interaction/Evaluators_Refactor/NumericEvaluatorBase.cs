/*
 * Shared base for evaluators that turn a numeric communication segment's value into a result for a
 * target. The constructor resolves the segment's numeric type and subscribes to Value changes,
 * then routes each change to the derived Evaluate, which hands its result to Setter. Dispose ends
 * the subscription.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Evaluators_Refactor
{
  public abstract class NumericEvaluatorBase<TTarget, TResult> : INumericEvaluator<TTarget, TResult>
  {
    public Action<TTarget, TResult> Setter { get; }
    protected System.IDisposable m_SegmentSubscription;

    protected readonly INumericType m_BaseType;

    protected readonly TTarget      m_Target;

    protected abstract void Evaluate(Value value);

    protected NumericEvaluatorBase(ICommunicationValueSegment segment, TTarget target, Action<TTarget, TResult> setter)
    {
      segment.Type.TryResolveNumericType(out INumericType baseType);
      // A type that resolves to no numeric type is rejected here, before any subscription is made.
      m_BaseType = baseType ?? throw new NotSupportedException($"`{segment.Type.NameIdentifier}` is not a numeric type nor is derived from one.");
      m_Target = target;
      Setter = setter;

      // The subscription is made inside the base constructor, so it is in place before a derived
      // constructor body runs.
      m_SegmentSubscription = segment.AddPropertyChangedHandler<ICommunicationValueSegment>(OnValueChanged, nameof(ICommunicationValueSegment.Value));
    }

    private void OnValueChanged(ICommunicationValueSegment segment)
    {
      Evaluate(segment.Value);
    }

    public virtual void Dispose()
    {
      DisposeHelpers.Cleanup(ref m_SegmentSubscription);
    }
  }
}
