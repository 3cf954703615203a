/*
 * Wraps a device model item as a node of the device selector tree and keeps the selector's flat
 * list of rows in step with which nodes are expanded. Expanding a node adds its visible
 * descendants to the DeviceSelector's FlatView, and collapsing removes them. A collection-changed
 * subscription on Children does the same for children added, removed or reset while the node is
 * expanded. Selecting a node attaches its own lookup, holding this view and the wrapped model, to
 * the root selector's lookup, and deselecting detaches it. The IsLastChild state is pushed down to
 * expanded descendants so they can draw branch lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Bindable.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Views.DeviceSelectorDialog
{
  public class DeviceSelectorItemView : TreeModelViewModel<DeviceItemModelBase>, IFlatViewItem<DeviceSelectorItemView, DeviceSelector>, IDisposable, ITreeBranch
  {
    #region Static

    /// <summary>
    /// Shared by every instance and advanced atomically, once per instance, to number items in
    /// creation order.
    /// </summary>
    private static int                  m_AbsoluteOrderCounter                            = 0;
    /// <summary>
    /// Shown when the node has no children; the folder image is shown when it has any.
    /// </summary>
    private static readonly BitmapSource m_DeviceImage                                    = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/device_16_enabled.png", BitmapCachingOptions.None, true);
    private static readonly BitmapSource m_FolderImage                                    = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/folder_32_enabled.png", BitmapCachingOptions.None, true);

    #endregion Static

    #region Constructors

    public DeviceSelectorItemView(DeviceItemModelBase itemModel) : base("DEVICESELECTOR", itemModel)
    {
      // Created on first selection or deselection and reused afterwards; it registers
      // "ISelectable" with this view and its wrapped model.
      m_Lookup       = new Lazy<LookupBase>(() =>
        { var lookup = GlobalContext.LookupManager.GetLookup(this, true);
          lookup.SetValue("ISelectable", new object [] {this, WrappedItem});
          return lookup; });
      ParentInfo     = new RALROVO.ApplicationModel.ParentInfo<ViewModelBase>();
      ContextsList.AddRange(new object [] {this, WrappedItem});
      // Projects the model's children that are DeviceItemModelBase into an observable list.
      ChildrenSource = () => itemModel.Children.AsBindable().OfType<DeviceItemModelBase>().AsObservableList();
      CommandList.AddRange(new ICommand []
      {
        new RALROVO.ApplicationModel.Infrastructure.RoutedCommandModel<object>(BaseCommands.Expand,   (x) => IsExpanded = true,  (x) => IsExpandable),
        new RALROVO.ApplicationModel.Infrastructure.RoutedCommandModel<object>(BaseCommands.Collapse, (x) => IsExpanded = false, (x) => IsExpandable),
      });
      // Subscribes only once Children exists; the three handlers deal with one added item, one
      // removed item and a full reset.
      ChildrenCreated = () =>
      {
        m_Subscription = Children.AddCollectionChangedHandler(
          (x) =>
          {
            // A new child needs rows only while this node is expanded; AddSelfAndVisibleChildren
            // still checks that every ancestor is expanded too.
            if (IsExpanded)
            { var predecessor = this.GetPredecessor<DeviceSelector>();
              if (predecessor != null)
                (x as DeviceSelectorItemView).AddSelfAndVisibleChildren(predecessor);
            }
            // Any added child makes the node expandable, which also switches its image to the
            // folder.
            IsExpandable = true;
          },
          (x) =>
          {
            if (IsExpanded)
            { var predecessor = this.GetPredecessor<DeviceSelector>();
              if (predecessor != null)
                (x as DeviceSelectorItemView).RemoveSelfAndVisibleChildren(predecessor);
            }
            // Rechecked only when the node was expandable, so it turns false once the last child
            // is gone.
            if (IsExpandable)
              IsExpandable = Children.FirstOrDefault() != null;
          },
          () =>
          {
            // On a reset the child rows are removed and added again.
            if (IsExpanded)
            { var predecessor = this.GetPredecessor<DeviceSelector>();
              if (predecessor != null)
              { RemoveVisibleChildren(predecessor);
                AddVisibleChildren(predecessor);
              }
            }
            IsExpandable = Children.FirstOrDefault() != null;
          }
        );
      };
    }

    #endregion Constructors

    #region IFlatViewItem<DeviceSelectorItemView, DeviceSelector> Members

    #region Privates

    /// <summary>
    /// Set at construction, so the first item made gets 1 and the second gets 2.
    /// </summary>
    private int m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderCounter);
    private Lazy<LookupBase> m_Lookup;
    private IDisposable m_Subscription;

    #endregion Privates

    public string   ID              { get { return WrappedItem.ID;            } }
    public string   Name            { get { return WrappedItem.Name;          } }
    public int      AbsoluteOrder   { get { return m_AbsoluteOrder;             } }
    /// <summary>
    /// Indent grows by 15 per level: 0 under a parent that isn't ITreeOrder, a child of a node at 0
    /// gets 15, and a grandchild gets 30.
    /// </summary>
    public int      Depth           { get { return (ParentInfo.Parent as ITreeOrder<object>) != null ? (ParentInfo.Parent as ITreeOrder<object>).Depth + 15 : 0; } }

    public bool     ExpandAllowed   { get; set; }
    public BitmapSource Image 
    {
      get { return IsExpandable ? m_FolderImage : m_DeviceImage;}
    }

    private bool? m_IsExpandable;
    private BitmapSource m_ImageShown;
    public bool  IsExpandable
    { get { return (m_IsExpandable ?? (m_IsExpandable = Children.FirstOrDefault() != null)).Value;  } 
      private set
      { DoPropertyChange(ref m_IsExpandable, "IsExpandable", (bool?)value);
        // Raises the Image change so a bound icon follows the folder or device choice;
        // m_ImageShown only holds the last image reported.
        DoPropertyChange(ref m_ImageShown, "Image", Image);
      }  
    }

    internal  bool IsExpandedByUser { get; set; }
    private   bool    m_IsExpanded;
    public    bool    IsExpanded
    { get { return m_IsExpanded; }
      set
      { if (value == m_IsExpanded)
          return;
        // Every real change through this setter, including the Expand and Collapse commands, is
        // recorded as made by the user.
        IsExpandedByUser = value;
        var predecessor = this.GetPredecessor<DeviceSelector>();
        // Order matters. When expanding, the flag is set before AddVisibleChildren, which does
        // nothing unless IsExpanded is true. When collapsing, children are removed first, while
        // RemoveVisibleChildren still sees the node as expanded.
        if (predecessor == null)
          DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
        else 
        { if (value)
          { DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
            AddVisibleChildren(predecessor);
          }
          else 
          { RemoveVisibleChildren(predecessor);
            DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
          }
        }
      }
    }

    public IParentInfo<object> ParentInfo { get; private set; }
    public string   Path              { get { return WrappedItem.CategoryPath; } }
    public string   Status            { get { return WrappedItem.Status.ToString();     } }
    public string   VersionDevice     { get { return WrappedItem.DeviceVersion;  } }
    public CodeVersion VersionPrototype { get { return WrappedItem.PrototypeVersion; } }

    /// <summary>
    /// Adds nothing when some ancestor is collapsed. Otherwise it adds this row, then recurses into
    /// its own expanded children.
    /// </summary>
    public void AddSelfAndVisibleChildren(DeviceSelector root)
    { if(IsExpandedToRoot() == false)
        return;
      root.FlatView.Add(this);
      AddVisibleChildren(root);
    }

    public void Dispose()
    { if (m_Subscription != null)
        m_Subscription.Dispose();
    }

    /// <summary>
    /// Removes this row and its expanded descendants without checking ancestors.
    /// </summary>
    public void RemoveSelfAndVisibleChildren(DeviceSelector root)
    { root.FlatView.Remove(this);
      RemoveVisibleChildren(root);
    }
    #region Privates

    private void AddVisibleChildren(DeviceSelector root)
    { if (IsExpanded)
        foreach(DeviceSelectorItemView child in Children)
          child.AddSelfAndVisibleChildren(root);
    }

    /// <summary>
    /// Walks up through DeviceSelectorItemView parents until it reaches the DeviceSelector; any
    /// collapsed ancestor on the way returns false.
    /// </summary>
    private bool IsExpandedToRoot()
    { for (var parent = ParentInfo.Parent; (parent as DeviceSelector) == null; parent = (parent as DeviceSelectorItemView).ParentInfo.Parent)
        if ((parent as DeviceSelectorItemView).IsExpanded == false)
          return false;
      return true;
    }

    private void RemoveVisibleChildren(DeviceSelector root)
    { if (IsExpanded)
        foreach(DeviceSelectorItemView child in Children)
          child.RemoveSelfAndVisibleChildren(root);
    }

    /// <summary>
    /// Detaches this node's lookup from the root selector's lookup.
    /// </summary>
    protected override void OnDeselected()
    { var root = this.GetPredecessor<DeviceSelector>();
      if (root != null)
        GlobalContext.LookupManager.GetLookup(root, true).RemoveChild(m_Lookup.Value);
    }

    /// <summary>
    /// Adds this node's lookup as a child of the root selector's lookup, so the selection's
    /// contexts reach the selector.
    /// </summary>
    protected override void OnSelected()
    { var root = this.GetPredecessor<DeviceSelector>();
      if (root != null)
        GlobalContext.LookupManager.GetLookup(root, true).AddChild(m_Lookup.Value);
    }

    #endregion Privates

    #endregion IFlatViewItem<DeviceSelectorItemView, DeviceSelector> Members

    #region Treebranch

    #region Propierties

    /// <summary>
    /// All children should work out from this property.
    /// </summary>
    public bool IsLastChild
    {
      get { return m_IsLastChild; }
      // Besides raising the change, it passes the new value down to expanded descendants with this
      // node as the branch that changed.
      set
      {
        DoPropertyChange(ref m_IsLastChild, "IsLastChild", value);
        UpdateParentTreeBranchStateForChildren(this, value);
      }
    }

    public ITreeBranch ParentTreeBranch
    {
      get
      {
        // Null when there is no ParentInfo or when the parent is not an ITreeBranch.
        return ParentInfo != null ? ParentInfo.Parent as ITreeBranch : null;
      }
    }    

    public TreeBranchParentStates ParentTreeBranchStates
    {
      get
      {
        // Created on first read and bound to this node.
        if (m_parentTreeBranchStates == null)
          m_parentTreeBranchStates = new TreeBranchParentStates(this);
        return m_parentTreeBranchStates;
      }
      set { DoPropertyChange(ref m_parentTreeBranchStates, "ParentTreeBranchStates", value); }
    }

    #endregion Propierties

    #region Methods

    /// <summary>
    /// Update all TreeBranchStates for all children (times all parents)
    /// </summary>
    /// <param name="parentBranch">start the collecting with the parentBranch</param>
    /// <param name="isLastChild">should be always the current value of the current property</param>
    public void UpdateParentTreeBranchStateForChildren(ITreeBranch parentBranch, bool isLastChild)
    {
      // A collapsed node stops the walk, so its hidden descendants keep their old state.
      if (IsExpanded)
      {
        foreach (var child in Children.OfType<ITreeBranch>())
        {
          child.UpdateParentTreeBranchStateForChildrenAndSelf(parentBranch, isLastChild);
        }
      }
    }

    /// <summary>
    /// Records the state for parentBranch on this node, then recurses, so one IsLastChild change
    /// reaches each visible descendant with the same originating branch.
    /// </summary>
    public void UpdateParentTreeBranchStateForChildrenAndSelf(ITreeBranch parentBranch, bool isLastChild)
    {
      ParentTreeBranchStates.UpdateParentState(parentBranch, isLastChild);
      UpdateParentTreeBranchStateForChildren(parentBranch, isLastChild);
    }

    private bool m_IsLastChild;
    private TreeBranchParentStates m_parentTreeBranchStates;

    #endregion Methods

    #endregion Treebranch
  }
}
