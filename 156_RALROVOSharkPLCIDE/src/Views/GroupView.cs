/*
 * Shows a group of the data point table as an expandable item whose children are the group's own
 * data points and subgroups, and pasted items are added into the group.
 */
using System.Collections.Generic;
using Bindable.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.DpTableEditor;

namespace RALROVO.SharkPLC.IDE.Views
{
  public class GroupView : DataPointTableEditorItemView
  {
    #region Expandable

    public override bool IsExpandable
    {
      get { return true; }
    }

    #endregion

    public GroupView(DpTableItem dataPointItem) : base(dataPointItem)
    {
    }
    
    protected override IEnumerable<DpTableItem> GetChildrenSource()
    {
      // The children are a live projection of the group's children, filtered to DpTableItem and
      // bound to the UI context, so edits to the model reach the child views.
      return IsExpandable ? WrappedItem.Children.AsBindable().OfType<DpTableItem>().AsObservableListCurrentContext(GlobalContext.UIContext, false) : null;
    }

    public override bool CanPaste(IRalrovoSerializable o)
    {
      return o.IsItem("dpt_data_point") || o.IsItem("dpt_group");
    }

    public override void Paste(IRalrovoSerializable o)
    {
      var newDpTableItem = o as DpTableItem;
      if (newDpTableItem == null) { return; }

      // Unlike in DataPointView, the pasted item becomes a child of this group; its order index is
      // set from the group's children before the add.
      DpTableEditorCommandsImpl.SetDpTableItemOrderIndex(WrappedItem.Children, newDpTableItem);

      WrappedItem.Children.Add(newDpTableItem);
    }
  }
}
