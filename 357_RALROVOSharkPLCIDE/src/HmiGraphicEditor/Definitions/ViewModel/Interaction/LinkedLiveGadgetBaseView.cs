/*
 * Serves as the base for live gadgets bound to a variable link. The commissioning value segment is
 * resolved lazily on first access to Segment, and the segment's value changes and its owner node's
 * status changes are watched. Each change re-raises the three status flags, and Dispose releases
 * that subscription.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ImageParser.TypeModel;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiLink;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction
{
  public abstract class LinkedLiveGadgetBaseView : LiveGadgetBaseView, IDisposable, IHmiLinkedGadget
  {
    protected ICommunicationValueSegment m_Segment;
    protected IDisposable m_StatusSubscription;

    protected LinkedLiveGadgetBaseView(GadgetBase definition, object parent, HmiCommissioningContext context)
      : base(definition, parent, context)
    {
    }

    public virtual IHmiLinkBase Link => GadgetProperties.VariableProperty.Get(Definition);

    public ICommunicationValueSegment Segment
    {
      // A null result is not cached, so resolution is retried on every access until it succeeds.
      get => m_Segment ?? (m_Segment = ResolveSegmentCore(Context));
    }

    public ITypeDefinition VariableType => Segment.Type;

    /// <summary>
    /// The status flags read the field directly, so they stay false until Segment has been accessed
    /// at least once.
    /// </summary>
    public bool IsInCommError => ((ICommissioningValueNode) m_Segment?.Owner)?.IsState(StatusFlags.IsCommError) ?? false;

    public bool IsValueToWrite => m_Segment?.ValueToWrite != null && !IsInCommError;

    public bool IsValueMissing => m_Segment?.Value == null && !IsInCommError;

    protected virtual ICommunicationValueSegment ResolveSegmentCore(HmiCommissioningContext context)
    {
      // Only dataset instance links with a valid context resolve, and every other case yields no
      // segment.
      if (!(Link is DatasetInstanceLink datasetInstanceLink) || context?.IsValid != true)
      {
        return null;
      }

      ICommissioningValueSegment createdSegment = HmiCommissioningManager.Instance.Get(context.Target, context.Platform, datasetInstanceLink);

      m_StatusSubscription = AttachToSegment(createdSegment);

      return createdSegment;
    }

    protected virtual IDisposable AttachToSegment(ICommissioningValueSegment segment)
    {
      if (segment == null)
      {
        return null;
      }

      ICommissioningValueNode valueNode = (ICommissioningValueNode) ((ICommunicationValueSegment) segment).Owner;

      // Both handlers are combined into one disposable, stored in m_StatusSubscription and
      // released by Dispose.
      return CompoundDisposable.Create(
                                       segment.AddPropertyChangedHandler(_ => RaiseStatusChanged(), nameof(ICommissioningValueSegment.Value), nameof(ICommissioningValueSegment.ValueToWrite)),
                                       valueNode.AddPropertyChangedHandler(_ => RaiseStatusChanged(), nameof(ICommissioningValueNode.Status)));
    }

    public virtual void Dispose()
    {
      DisposeHelpers.Cleanup(ref m_StatusSubscription);
    }

    /// <summary>
    /// All three flags are raised together because each one depends on both the segment values and
    /// the comm-error status.
    /// </summary>
    private void RaiseStatusChanged()
    {
      RaisePropertyChanged(nameof(IsInCommError));
      RaisePropertyChanged(nameof(IsValueMissing));
      RaisePropertyChanged(nameof(IsValueToWrite));
    }
  }
}
