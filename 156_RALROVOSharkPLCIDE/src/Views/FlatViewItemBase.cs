/*
 * Supplies the base view model for items shown in a flat list that imitates a tree. The root view
 * holds one flat collection, and each item inserts or removes itself and its visible descendants
 * there when it or an ancestor expands or collapses. An item counts as visible only when every
 * ancestor up to the root view is expanded. Expandable items watch their child collection and
 * mirror adds, removes and resets into the flat list, while every item registers a selection
 * lookup and notifies the root's selection tracker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Views
{
  public abstract class FlatViewItemBase<TItemModel, TRootView> : TreeModelViewModelSlim<TItemModel>, ILookup, IViewModel, IActivable, ISelectable, IGuiContextProvider,
    ITreeOrder<IViewModel>, IChild<IViewModel>, ITreeStructureFilterItem<IViewModel>, IFlatViewItemBase, IDisposable, IEditableObject
    where TItemModel : class
    where TRootView : class, ISelectionContextTracker, IFlatListView<FlatViewItemBase<TItemModel, TRootView>>
  {
    #region Private Member

    IDisposable m_Subscription_ChildrenCollectionChanged;
    LookupBase m_Lookup;
    TRootView m_RootView;

    #endregion

    /// <summary>
    /// The tree filter's marks of this item (expanded by the user, by the filter).
    /// </summary>
    public TreeStructureFilterItemFlags Flags { get; set; }

    #region Expandable

    public abstract bool IsExpandable { get; }

    #endregion
    
    #region ILookup Implementation

    public LookupBase Lookup { get { return m_Lookup; } }

    #endregion
    
    #region RootView Property

    public TRootView RootView
    {
      get
      {
        // The root view is found lazily from the ancestors and cached; while it cannot be found,
        // every access searches again.
        return m_RootView ?? (m_RootView = this.GetPredecessor<TRootView>());
      }
    }
    
    #endregion

    public FlatViewItemBase(string viewName, TItemModel wrappedItem) : base(viewName, wrappedItem)
    {
      ParentInfo = new ParentInfo<IViewModel>();
      InitializeLookup();
    }

    protected virtual void InitializeLookup()
    {
      // This guard means a second call, for example from an override, does not register the lookup
      // twice.
      if (m_Lookup != null)
        return;

      ContextsList.AddRange(new object[] { this, WrappedItem });

      m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
      // Consumers reading the ISelectable key get both this view and its model item.
      m_Lookup.SetValue("ISelectable", new object[] { this, WrappedItem });
    }

    protected override void OnSelected()
    {
      if (RootView != null)
      {
        RootView.SelectionContextTracker.Update();
      }
    }

    protected override void OnDeselected()
    {
      if (RootView != null)
      {
        RootView.SelectionContextTracker.Update();
      }
    }
    #region IChild Implementation

    public IParentInfo<IViewModel> ParentInfo { get; private set; }

    #endregion

    #region ITreeOrder Implementation

    public virtual int Depth
    {
      get
      {
        var parentPosition = ParentInfo.Parent as ITreeOrder<IViewModel>;
        // Each level adds 15 to its parent's depth: an item whose parent is not an ITreeOrder gets
        // 0, its child gets 15 and a grandchild gets 30.
        return parentPosition != null ? parentPosition.Depth + 15 : 0;
      }
    }

    #endregion

    #region IFlatViewItemBase Implementation

    /// <summary>
    /// The counter is static, so it is shared by all instances of the same closed generic type, and
    /// each instance gets a distinct number that increases in creation order.
    /// </summary>
    int m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderCounter);
    static int m_AbsoluteOrderCounter;

    public int AbsoluteOrder
    {
      get
      {
        return m_AbsoluteOrder;
      }
    }

    bool m_IsExpanded;

    public virtual bool IsExpanded
    {
      get
      {
        return m_IsExpanded;
      }
      set
      {
        if (value == m_IsExpanded)
          return;

        this.SetFlag_ExpandByUser(value);

        // Update FlatView
        if (RootView == null)
        {
          DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
        }
        else if (value) // Set Expanded
        {
          // The flag is set before the children are added, because AddVisibleChildren returns at
          // once on a collapsed item.
          DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
          AddVisibleChildren(RootView);
        }
        else // Set Collapsed
        {
          // Children are removed while the item still reads as expanded, because
          // RemoveVisibleChildren does nothing on a collapsed item.
          RemoveVisibleChildren(RootView);
          DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
        }
      }
    }

    /// <summary>
    /// Updates the FlatView but does not override the ExpandedState
    /// </summary>
    public void SetIsExpandedInternal(bool isExpanded)
    {
      // The setter overwrites the user-expand flag, so the flag is saved here and restored
      // afterwards.
      var expandByUser = this.GetFlag_ExpandByUser();
      IsExpanded = isExpanded;
      this.SetFlag_ExpandByUser(expandByUser);
    }

    /// <summary>
    /// Checks if all parents of this item are expanded
    /// </summary>
    private bool IsExpandedToRoot()
    {
      var parent = ParentInfo.Parent;
      // The walk stops at the first ancestor that is the root view; any collapsed item on the way
      // hides this one.
      while (!(parent is TRootView))
      {
        if (!(parent as FlatViewItemBase<TItemModel, TRootView>).IsExpanded)
        {
          return false;
        }
        parent = ((FlatViewItemBase<TItemModel, TRootView>)parent).ParentInfo.Parent;
      }

      return true;
    }

    public void AddVisibleChildren(TRootView root)
    {
      if (!IsExpanded)
        return;
      
      using ((root.FlatView as ObservableCollectionEx<FlatViewItemBase<TItemModel, TRootView>>).DeferNotifications())
      {
        foreach (FlatViewItemBase<TItemModel, TRootView> c in Children)
        {
          c.AddSelfAndVisibleChildren();
        }
      }
    }

    public void AddSelfAndVisibleChildren()
    {
      if (!IsExpandedToRoot())
        return;

      var root = RootView; // optimization
      using ((root.FlatView as ObservableCollectionEx<FlatViewItemBase<TItemModel, TRootView>>).DeferNotifications())
      {
        // The item is added before its subtree, so a group comes before its first child, that
        // child's visible children come next, and the second child follows.
        root.FlatView.Add(this);
        AddVisibleChildren(root);
      }
    }

    public void RemoveVisibleChildren(TRootView root)
    {
      if (!IsExpanded)
        return;

      using ((root.FlatView as ObservableCollectionEx<FlatViewItemBase<TItemModel, TRootView>>).DeferNotifications())
      {
        foreach (FlatViewItemBase<TItemModel, TRootView> c in Children)
        {
          c.RemoveSelfAndVisibleChildren();
        }
      }
    }

    public void RemoveSelfAndVisibleChildren()
    {
      // Unlike adding, removal does not check whether the ancestors are expanded.
      var root = RootView; // optimization
      using ((root.FlatView as ObservableCollectionEx<FlatViewItemBase<TItemModel, TRootView>>).DeferNotifications())
      {
        root.FlatView.Remove(this);
        RemoveVisibleChildren(root);
      }
    }

    #endregion

    #region Children support

    protected override void OnChildrenCreated()
    {
      // Items that are not expandable get no handler, so changes to their children never reach the
      // flat list.
      if (!IsExpandable)
        return;

      m_Subscription_ChildrenCollectionChanged = Children.AddCollectionChangedHandler(
        x =>
        {
          // Added children enter the flat list only when this item is expanded and attached to a
          // root view.
          if (IsExpanded && RootView != null)
            ((FlatViewItemBase<TItemModel, TRootView>)x).AddSelfAndVisibleChildren();
        },
        x =>
        {
          if (IsExpanded && RootView != null)
            ((FlatViewItemBase<TItemModel, TRootView>)x).RemoveSelfAndVisibleChildren();
        },
        () =>
        {
          // On a reset the children are already gone, so the visible descendants are found in the
          // flat list itself and taken out before the item is collapsed.
          var root = RootView;
          if (IsExpanded && root != null)
          {
            using ((root.FlatView as ObservableCollectionEx<FlatViewItemBase<TItemModel, TRootView>>).DeferNotifications())
            {
              foreach (var item in root.FlatView.Where(IsDescendant).ToList())
              {
                root.FlatView.Remove(item);
              }
            }
          }
          // Going through the setter also clears the user-expand flag, so after a reset the item
          // is left collapsed.
          IsExpanded = false;
        });
    }

    private bool IsDescendant(FlatViewItemBase<TItemModel, TRootView> item)
    {
      var parent = item.ParentInfo.Parent;
      // The walk goes up while the ancestors are items; reaching the root view or a null parent
      // ends it with false.
      while (parent is FlatViewItemBase<TItemModel, TRootView>)
      {
        if (ReferenceEquals(parent, this))
          return true;
        parent = ((FlatViewItemBase<TItemModel, TRootView>)parent).ParentInfo.Parent;
      }
      return false;
    }

    #endregion

    #region IEditableObject

    public virtual void BeginEdit()
    {
    }

    public virtual void CancelEdit()
    {
    }

    public virtual void EndEdit()
    {
    }

    #endregion

    #region IDisposable Implementation

    bool m_IsDisposed;

    public bool IsDisposed
    {
      get { return m_IsDisposed; }
    }

    /// <summary>
    /// The specified operations are performed before disposing.
    /// </summary>
    protected virtual void OnDisposing() { }

    public void Dispose()
    {
      // The lock and the flag together make OnDisposing run at most once, even when Dispose is
      // called again or from several threads.
      lock (this)
      {
        if (m_IsDisposed)
          return;

        // Subclass cleanup runs before the child-collection subscription is released.
        OnDisposing();

        if (m_Subscription_ChildrenCollectionChanged != null)
          m_Subscription_ChildrenCollectionChanged.Dispose();

        m_IsDisposed = true;
      }
    }
    #endregion
  }
}
