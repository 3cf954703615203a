/*
 * Forms the shared view for one item of a data point table, forwarding property access to the
 * wrapped item and raising the change notifications the grid binds to. Deletion removes the item
 * from its parent group or, for a top-level item, from the table template's item list. Copy hands
 * out the wrapped item and paste is refused here, so subclasses decide which pasted items they
 * accept. A change of order index also queues a refresh of the root view's list, because the
 * editor sorts by order index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.SharkPLC.IDE.Views
{
  public class DataPointTableEditorItemView : FlatViewItemBase<DpTableItem, DataPointTableEditor>, IDeletable, ICopyPaste, IPropertyDefinitionOverride
  {
    public string Name
    {
      get { return ItemProperties.NameProperty.Get(WrappedItem); }
    }

    public int OrderIndex
    {
      get { return DpTableItemProperties.OrderIndex.Get(WrappedItem); }
      set { DpTableItemProperties.OrderIndex.Set(WrappedItem, value); }
    }

    #region Expandable

    public override bool IsExpandable
    {
      get { return false; }
    }
    
    #endregion

    public DataPointTableEditorItemView(DpTableItem item)
      : base(DataPointTableEditor.DEFAULT_VIEW_KEY, item)
    {
    }
    
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      if (propertyName == ItemProperties.NameProperty.Name)
        RaisePropertyChanged("Name");

      // The refresh is queued under a key built from the root view's name, so all items of one
      // editor share that key.
      if (propertyName == DpTableItemProperties.OrderIndex.Name)
      {
        RaisePropertyChanged("OrderIndex");
        if(RootView != null)
          DelayedAction.Add("FlatViewRootBase_FlatView_Refresh_" + RootView.ViewName, 25, () => RootView.CollectionViewRefresh(false));
      }
      base.OnWrappedItemPropertyChanged(propertyName);
    }
    
    #region ICopyPaste & IDeletable Implementation

    /// <summary>
    /// Removes this item from DpTable's child items.
    /// </summary>
    public void Delete()
    {
      // An item with a parent lives in that group's children; only when it has no parent is it
      // looked for among the root's top-level views.
      if (WrappedItem.Parent != null)
      {
        WrappedItem.Parent.Children.Remove(WrappedItem);
      } else if (RootView != null && RootView.Children.Contains(this))
      {
        RootView.WrappedItem.Items.Remove(WrappedItem);
      }
    }

    public bool CanDelete()
    {
      // Because && binds tighter than ||, this is true either for a top-level view of an existing
      // root or for any item with a parent, which matches the two branches of Delete.
      return RootView != null && RootView.Children.Contains(this) || WrappedItem.Parent != null;
    }

    /// <summary>
    /// Copies this item.
    /// </summary>
    public virtual IRalrovoSerializable Copy()
    {
      // Returns the wrapped item itself, not a new instance.
      return WrappedItem;
    }

    public virtual bool CanCopy()
    {
      return true;
    }

    /// <summary>
    /// Pastes the dp table item contained into this item. This item itself is unchanged.
    /// </summary>
    public virtual void Paste(IRalrovoSerializable o)
    {
    }

    public virtual bool CanPaste(IRalrovoSerializable o)
    {
      return false;
    }

    #endregion

    #region IPropertyDefinitionOverride Implementation

    public bool IsDefinedFor(PropertyDefinitionBase prop)
    {
      return prop.IsDefinedFor(WrappedItem);
    }

    public bool HasDefaultValue(PropertyDefinitionBase prop)
    {
      return prop.HasDefaultValue(WrappedItem);
    }

    public object Get(PropertyDefinitionBase prop)
    {
      return prop.Get(WrappedItem);
    }

    public void Set(PropertyDefinitionBase prop, object value)
    {
      prop.Set(WrappedItem, value);
    }

    public bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
    {
      return prop.TryGetNonDefaultValue(WrappedItem, out value);
    }

    #endregion

    public void Refresh()
    {
    }
  }
}
