/*
 * Tree-node view model for the HMI gadget explorer. It wraps one explorer item and, when the root
 * is reachable, keeps that root's flat list in step with the tree. The constructor runs four
 * virtual setup steps in a fixed order: Expand/Collapse commands, a lazily built lookup, selection
 * contexts, and child hooks. When the node expands or collapses, or its children are added,
 * removed or reset, it adds or removes itself and its visible descendants in the
 * HmiGadgetExplorerTool's FlatView. The IsLastChild flag is pushed down the subtree so each
 * descendant's branch state knows its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions;

namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public abstract class HmiGadgetViewBase : TreeModelViewModel<IHmiGadgetExplorerItem>,
		IFlatViewItem<HmiGadgetViewBase, HmiGadgetExplorerTool>,
		ITreeOrder<Object>,
		IExpandable,
		ILocallyCommandable,
		ITreeBranch,
		IDisposable
	{
		/// <summary>
		/// Shared by every instance and subclass; the bitmap is fetched through the cache once,
		/// when the type is first used.
		/// </summary>
		protected static BitmapSource BlackBoxImage = RALROVO.Controls.Wpf.BitmapCache.GetCreate(new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/blackBox.png"));
		private IDisposable m_ChildrenSubscription;
		private IParentInfo<Object> m_ParentInfo;
		private bool? m_IsExpandable;
		private bool m_IsExpanded;
		/// <summary>
		/// Counter shared by all gadget views; each construction raises it by one.
		/// </summary>
		public static int m_AbsoluteOrderCounter;

		public abstract string Name { get; }
		public abstract BitmapSource Image { get; }
		public abstract SolidColorBrush ColorOverlay { get; }
		public bool HasChildrenCreated { get; private set; }
		private Lazy<LookupBase> m_Lookup;
		protected LookupBase Lookup { get { return m_Lookup.Value; } }
		/// <summary>
		/// Field initializer, so it runs before the constructor body; Interlocked gives each
		/// instance a distinct, increasing number even across threads, e.g. the third view created
		/// gets 3.
		/// </summary>
		int m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderCounter);
		
		public HmiGadgetViewBase(String viewname, IHmiGadgetExplorerItem wrappedItem)
			: base(viewname, wrappedItem)
		{
			// These are virtual calls made during construction, so an override runs before the
			// deriving class's own constructor body has set its fields.
			InitCommands();
			InitLookup();
			InitContexts();
			InitChildren();
		}

		protected virtual void InitCommands()
		{
			// Both commands are enabled only while IsExpandable; they set IsExpanded, which goes
			// through DoExpand.
			CommandList.AddRange(new ICommand[]
				{
					new RoutedCommandModel<object>(BaseCommands.Expand,
						x => IsExpanded = true,
						x => IsExpandable),
					new RoutedCommandModel<object>(BaseCommands.Collapse,
						x => IsExpanded = false,
						x => IsExpandable)
				});
		}

		private void InitLookup()
		{
			// The lookup is created on first access to Lookup, and it publishes this view and its
			// wrapped item under "ISelectable".
			m_Lookup = new Lazy<LookupBase>(() =>
				{
					LookupBase res = GlobalContext.LookupManager.GetLookup(this, true);
					res.SetValue("ISelectable", new object[] { this, WrappedItem });
					return res;
				});
		}

		protected virtual void InitContexts()
		{
			ContextsList.AddRange(this, WrappedItem); 
		}

		protected virtual void InitChildren()
		{
			// The base class calls these delegates; with the default GetChildrenSource returning
			// null, the node gets no child source.
			ChildrenSource = () => GetChildrenSource();
			ChildrenCreated = () => OnChildrenCreated();
		}

		protected virtual IObservableList<IHmiGadgetExplorerItem> GetChildrenSource() 
		{
			return null;
		}
		
		protected virtual void OnChildrenCreated()
		{
			HasChildrenCreated = true;

			// Three handlers: item added, item removed, collection reset; each touches FlatView
			// only while this node is expanded and the explorer root is found.
			m_ChildrenSubscription = Children.AddCollectionChangedHandler(x =>
			{
				if (IsExpanded)
				{
					var root = this.GetPredecessor<HmiGadgetExplorerTool>();
					if (root != null)
						((HmiGadgetViewBase)x).AddSelfAndVisibleChildren(root);
				}
				// Any added child makes the node expandable.
				IsExpandable = true;
			},
			x =>
			{
				if (IsExpanded)
				{
					var root = this.GetPredecessor<HmiGadgetExplorerTool>();
					if (root != null)
						((HmiGadgetViewBase)x).RemoveSelfAndVisibleChildren(root);
				}
				if (IsExpandable)
					IsExpandable = Children.FirstOrDefault() != null;
			},
			() =>
			{
				if (IsExpanded)
				{
					var root = this.GetPredecessor<HmiGadgetExplorerTool>();
					if (root != null)
					{
						RemoveVisibleChildren(root);
						AddVisibleChildren(root);
					}
				}
				// After a reset, the flat entries under this node are rebuilt and expandability is
				// recomputed from the first child.
				IsExpandable = Children.FirstOrDefault() != null;
			});
		}

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);
			// Re-raises the wrapped item's change under the same name, so bindings to a same-named
			// property on this view refresh.
			RaisePropertyChanged(propertyName);
		}

		#region IFlatViewItem<Object> Members

		public int Depth
        {
            get
            {
                IParentInfo<Object> parentInfo = ParentInfo;
                if (parentInfo != null)
                {
                    ITreeOrder<Object> parent = parentInfo.Parent as ITreeOrder<Object>;
                    // Adds one step per level, e.g. a child of a depth-0 node gets DEPTH_STEP and
                    // its child gets twice that; a parent that is not ITreeOrder gives 0.
                    if (parent != null)
                        return parent.Depth + SharkPLC.IDE.Views.SolutionTree.SolutionDocumentView.DEPTH_STEP;
                }
                return 0;
            }
        }

		public int AbsoluteOrder
		{
			get { return m_AbsoluteOrder; }
		}

		public IParentInfo<Object> ParentInfo
		{
			get
			{
				// Created on first access, so ParentInfo is never null.
				if (m_ParentInfo == null)
					m_ParentInfo = new ParentInfo<ViewModelBase>();
				return m_ParentInfo;
			}
		}

		public bool IsExpandedByUser { get; set; } // Identifier, that user wants to expand or extend this node

		public bool ExpandAllowed { get; set; } 

		public bool IsExpandable
		{
			// Null means not yet computed; the first read caches whether a child exists, and after
			// that only the setter changes it.
			get { return (m_IsExpandable = m_IsExpandable ?? Children.FirstOrDefault() != null).Value; }
			protected set { DoPropertyChange(ref m_IsExpandable, "IsExpandable", value); }
		}
		
		public bool IsExpanded
		{
			get { return m_IsExpanded; }
			set 
			{
				// Setting the current value again does nothing, so DoExpand is never re-run.
				if (value != m_IsExpanded)
					DoExpand(value);
			}
		}

		/// <summary>
		/// Order matters: AddVisibleChildren and RemoveVisibleChildren return early when not
		/// expanded, so the flag is set before adding and cleared only after removing. Without an
		/// explorer root, only the flag changes.
		/// </summary>
		protected virtual void DoExpand(bool state)
		{
			IsExpandedByUser = state;
			var root = this.GetPredecessor<HmiGadgetExplorerTool>();
			if (root == null)
				DoPropertyChange(ref m_IsExpanded, "IsExpanded", state);
			else if (state)
			{
				DoPropertyChange(ref m_IsExpanded, "IsExpanded", state);
				AddVisibleChildren(root);
			}
			else
			{
				RemoveVisibleChildren(root);
				DoPropertyChange(ref m_IsExpanded, "IsExpanded", state);
			}
		}

		protected virtual bool IsExpandedToRoot()
		{
			// Walks up the tree until the explorer tool, casting each parent on the way to
			// HmiGadgetViewBase; any collapsed ancestor means the node is hidden.
			var p = this.ParentInfo.Parent;
			while (!(p is HmiGadgetExplorerTool))
			{
				if (!(p as HmiGadgetViewBase).IsExpanded)
					return false;
				p = (p as HmiGadgetViewBase).ParentInfo.Parent;
			}
			return true;
		}

		public void AddSelfAndVisibleChildren(HmiGadgetExplorerTool root)
		{
			if (!IsExpandedToRoot())
				return;
			// The add of this node and all recursive adds below it happen inside one
			// DeferNotifications scope, which ends with the using block.
			using (((ObservableCollectionEx<HmiGadgetViewBase>)root.FlatView).DeferNotifications())
			{
				root.FlatView.Add(this);
				AddVisibleChildren(root);
			}
		}
		protected virtual void AddVisibleChildren(HmiGadgetExplorerTool root)
		{
			if (!IsExpanded)
				return;
			using (((ObservableCollectionEx<HmiGadgetViewBase>)root.FlatView).DeferNotifications())
			{
				// Recursion: each child adds itself and then, if expanded, its own children,
				// giving a depth-first order.
				foreach (var item in Children)
					((HmiGadgetViewBase)item).AddSelfAndVisibleChildren(root);
			}
		}

		public void RemoveSelfAndVisibleChildren(HmiGadgetExplorerTool root)
		{
			using (((ObservableCollectionEx<HmiGadgetViewBase>)root.FlatView).DeferNotifications())
			{
				// Removes itself, then its visible descendants when it is expanded.
				root.FlatView.Remove(this);
				RemoveVisibleChildren(root);
			}
		}
		protected virtual void RemoveVisibleChildren(HmiGadgetExplorerTool root)
		{
			if (!IsExpanded)
				return;
			using (((ObservableCollectionEx<HmiGadgetViewBase>)root.FlatView).DeferNotifications())
			{
				foreach (var item in Children)
					((HmiGadgetViewBase)item).RemoveSelfAndVisibleChildren(root);
			}
		}

		#endregion
		
		#region IDisposable

		/// <summary> Releases object resources </summary>
		public virtual void Dispose()
		{
			// Drops the children handlers; nulling the field makes a second Dispose a no-op.
			if (m_ChildrenSubscription != null)
			{
				m_ChildrenSubscription.Dispose();
				m_ChildrenSubscription = null;
			}
		}

		#endregion

		#region ITreeBranch Members

		private bool m_IsLastChild;
		public bool IsLastChild
		{
			get { return m_IsLastChild; }
			set
			{
				DoPropertyChange(ref m_IsLastChild, "IsLastChild", value);
				// The value is pushed to every created descendant, with this node as the parent
				// branch.
				UpdateParentTreeBranchStateForChildren(this, value);
			}
		}

		public ITreeBranch ParentTreeBranch
		{
			get { return ParentInfo != null ? ParentInfo.Parent as ITreeBranch : null; }
		}

		private TreeBranchParentStates m_parentTreeBranchStates;

		public TreeBranchParentStates ParentTreeBranchStates
		{
			get
			{
				// Created on first read, bound to this node.
				return m_parentTreeBranchStates =
					m_parentTreeBranchStates ?? new TreeBranchParentStates(this);
			}
			set { DoPropertyChange(ref m_parentTreeBranchStates, "ParentTreeBranchStates", value); }
		}

		public void UpdateParentTreeBranchStateForChildren(ITreeBranch parentBranch, bool isLastChild)
		{
			// Skipped until OnChildrenCreated has run, so children are not touched before they
			// exist.
			if (HasChildrenCreated)
			{
				foreach (ITreeBranch item in Children.OfType<ITreeBranch>())
					item.UpdateParentTreeBranchStateForChildrenAndSelf(parentBranch, isLastChild);
			}
		}

		public void UpdateParentTreeBranchStateForChildrenAndSelf(ITreeBranch parentBranch, bool isLastChild)
		{
			// Updates this node's own record for the given parent branch, then recurses with the
			// same branch and flag.
			ParentTreeBranchStates.UpdateParentState(parentBranch, isLastChild);
			UpdateParentTreeBranchStateForChildren(parentBranch, isLastChild);
		}

		#endregion
	}
}
