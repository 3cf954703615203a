/*
 * Presents one data point of the table and exposes the device name and variable path of its
 * variable link for display. The link object can change its own properties, so the view keeps a
 * subscription to it. That subscription is rebuilt whenever the link property is replaced and
 * released on dispose. Pasting a data point or a group here inserts it as a sibling after giving
 * it an order index.
 */
using System;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableEditor;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.SharkPLC.IDE.Views
{
  public class DataPointView : DataPointTableEditorItemView
  {
    public string TargetPlcName
    {
      get
      {
        // Null when there is no link or when the link is not a DeviceLink.
        var hmiDeviceLink = DataPointItemProperties.VariableLink.Get(WrappedItem) as DeviceLink;
        return hmiDeviceLink != null ? hmiDeviceLink.DeviceName : null;
      }
    }

    public string VariableName
    {
      get
      {
        var hmiDeviceLink = DataPointItemProperties.VariableLink.Get(WrappedItem);
        return hmiDeviceLink != null ? hmiDeviceLink.PathPreview : null;
      }
    }

    #region Expandable

    public override bool IsExpandable
    {
      get { return false; }
    }

    #endregion

    public DataPointView(DpTableItem dataPointItem) : base(dataPointItem)
    {
      // Subscribing at construction lets name and path changes on an existing link reach the grid
      // from the start.
      ResetLinkChangesSubscription();
    }
    
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      if (DataPointItemProperties.VariableLink.Name == propertyName)
      {
        // A new link object replaces the old one, so the handlers move to it before both display
        // properties are raised.
        ResetLinkChangesSubscription();

        RaisePropertyChanged("TargetPlcName");
        RaisePropertyChanged("VariableName");
      }
      base.OnWrappedItemPropertyChanged(propertyName);
    }

    public override bool CanPaste(IRalrovoSerializable o)
    {
      return o.IsItem("dpt_data_point") || o.IsItem("dpt_group");
    }

    public override void Paste(IRalrovoSerializable o)
    {
      var newDpTableItem = o as DpTableItem;
      if (newDpTableItem == null) { return; }
      
      // Data points hold no children, so the pasted item goes next to this one, into the parent
      // group or else the table's top-level list; its order index is set from that target
      // collection before the add.
      if (WrappedItem.Parent != null)
      {
        DpTableEditorCommandsImpl.SetDpTableItemOrderIndex(WrappedItem.Parent.Children, newDpTableItem);

        WrappedItem.Parent.Children.Add(newDpTableItem);
      } 
      else if (RootView != null && RootView.Children.Contains(this))
      {
        DpTableEditorCommandsImpl.SetDpTableItemOrderIndex(RootView.WrappedItem.Items, newDpTableItem);

        RootView.WrappedItem.Items.Add(newDpTableItem);
      }
    }

    #region Private Member

    IDisposable m_Subscription;

    void ResetLinkChangesSubscription()
    {
      var deviceVariableLink = DataPointItemProperties.VariableLink.Get(WrappedItem);
      if (deviceVariableLink != null)
      {
        // The previous subscription is disposed first so that a replaced link no longer raises
        // this view's notifications.
        if (m_Subscription != null)
          m_Subscription.Dispose();

        m_Subscription = new CompoundDisposable<IDisposable>(
          deviceVariableLink.AddPropertyChangedHandler(t => RaisePropertyChanged("TargetPlcName"), "DeviceName"),
          deviceVariableLink.AddPropertyChangedHandler(t => RaisePropertyChanged("VariableName"), "PathPreview"));
      }
    }

    #endregion

    protected override void OnDisposing()
    {
      if (m_Subscription != null)
        m_Subscription.Dispose();

      base.OnDisposing();
    }
  }
}
