/*
 * Solution-tree node that groups the solution's HMI projects of kind Project under one expandable
 * entry. The filtered, bindable list of those project items is handed to the base class as
 * ModelCollection, with the view name "default". The tree is displayed through the owning
 * SolutionDocumentView's FlatView list, so expanding, collapsing and child add, remove or reset
 * events all insert or remove entries there, with each parent ahead of its children. The expanded
 * state is kept on the solution item, and the node's lookup joins the document view's lookup only
 * while the node is selected. Copying, pasting, renaming and deleting are all refused.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Bindable.Linq;
using RALROVO.ApplicationModel.Definitions.Commands;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;

#endregion


namespace RALROVO.SharkPLC.IDE.Hmi.Base.Views
{
	public class HmiProjectsView : ModelCollectionViewModel<Item, ISolutionItemView>, ISolutionItemView
	{
		#region Static

		/// <summary>
		/// Expanded state of this node, stored on the solution item. It defaults to true and is
		/// flagged both as serialized and as affecting modification.
		/// </summary>
		[ItemDefinition, Definition("solution")]
		public static readonly SimplePropertyDefinition<bool> IsHmiProjectsExpandedProperty =
			PropertyDefinitions.DefineSimple("IsHmiProjectsExpanded", 
				true, 
				flags: PropertyFlags.AffectsModification | PropertyFlags.Serialized
			);

		#endregion


		#region Overrides

		public string AutomationId => "HmiProjectsView";

		#endregion


		#region Constructors

		/// <summary>
		/// (the folder's constructor never came; written from its members, as 419's solution-tree item
		/// views are made): the solution's HMI projects of kind Project, each shown by the view registered for it
		/// under "default"; the expanded state taken from the solution; its lookup, its children watch and expand/collapse commands set up.
		/// </summary>
		public HmiProjectsView(Item solution) : base("default")
		{
			ParentInfo = new ParentInfo();
			// Interlocked.Increment on the shared static counter gives this view a number no other
			// caller of the counter receives, even across threads.
			m_AbsoluteOrder = System.Threading.Interlocked.Increment(ref SolutionDocumentView.ABSOLUTE_ORDER_COUNTER);
			m_Lookup = GlobalContext.LookupManager.GetLookup(this);
			// Keeps only children that are Items of kind hmi_project whose HmiProjectKind is
			// Project, so HMI projects of any other kind are skipped. The bindable query follows
			// later changes to the solution's children. With a null solution, ModelCollection is
			// null.
			ModelCollection = solution?.Children.AsBindable().Where(x => x is Item i && i.IsItem("hmi_project") && HmiProjectProperties.HmiProjectKindProperty.Get(i) == HmiProjectKind.Project).Select(x => (Item)x);
			// With no solution the node starts collapsed; otherwise it restores the persisted
			// state, which is true by default.
			m_IsExpanded = solution != null && IsHmiProjectsExpandedProperty.Get(solution);
			// The change subscription is made only inside this callback, once children exist. Its
			// handlers keep FlatView in step when projects are added, removed or reset.
			ChildrenCreated = () =>
			{
				OnChildrenCreated();
				m_Subscription2 = Children.AddCollectionChangedHandler(OnChildAdded, OnChildRemoved, OnChildrenReset);
			};
			// Expand and Collapse are bound to this node's own handlers, and both are enabled only
			// while the node has children.
			CommandList.AddRange(new RoutedCommandModel<object>(BaseCommands.Expand, ExpandExecute, CanExpandExecute),
				new RoutedCommandModel<object>(BaseCommands.Collapse, CollapseExecute, CanCollapseExecute));
			InitIcon();
		}

		#endregion


		#region ISolutionItemView

		public string Name => GT._("HMI Projects");

		public string NamePostfix => null;

		public virtual string Note => null;

		public virtual bool Enabled => true;

		public bool EditNameMode => false;

		/// <summary>
		/// Renaming is not possible: EditName always mirrors Name, and the setter discards any
		/// value.
		/// </summary>
		public string EditName
		{
			get { return this.Name; }
			set
			{
			}
		}

		public BitmapSource Icon { get; protected set; }

		public System.Windows.Media.SolidColorBrush IconColorOverlay => null;

		public BitmapSource OverlayIcon => null;

		private void OnChildrenCreated() { m_ChildrenCreated = true; }

		private void InitIcon()
		{
			// If no Icon0 metadata is registered for the runtime type, or it is not a string, path
			// is null and that null goes to TryGetBitmapImage.
			string path = MetadataProperties.Icon0.Get(this.GetType()) as string;
			this.Icon = BitmapHelpers.TryGetBitmapImage(path);
		}

		protected override void OnSelected()
		{
			// Attaches this node's lookup as a child of the owning SolutionDocumentView's lookup.
			// OnDeselected removes the same child again.
			GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).AddChild(m_Lookup);
		}

		protected override void OnDeselected()
		{
			GlobalContext.LookupManager.GetLookup(this.GetPredecessor<SolutionDocumentView>(), true).RemoveChild(m_Lookup);
		}
		#endregion


		#region Increment members...

		private LookupBase m_Lookup;

		private bool m_ChildrenCreated;

		#endregion


		#region IFlatItemsPart

		public IParentInfo<object> ParentInfo { get; private set; }

		public int Depth
		{
			get
			{
				// Indentation depth is 22 more than an ITreeOrder parent's Depth, so a parent at 0
				// gives 22. With any other parent, or none, it is 0.
				if (ParentInfo.Parent is ITreeOrder<object>)
				{
					return (ParentInfo.Parent as ITreeOrder<object>).Depth + 22;
				}
				return 0;
			}
		}

		#endregion


		#region ISolutionItemView

		private int m_AbsoluteOrder;

		public int AbsoluteOrder => m_AbsoluteOrder;

		private bool m_IsExpanded = false;

		private IDisposable m_Subscription2;

		public bool ExpandAllowed { get; set; }

		/// <summary>
		/// Counts the children on every call. Both command predicates and the IsExpandable
		/// notifications depend on this.
		/// </summary>
		public bool IsExpandable { get { return Children.Count() > 0; } }

		public bool IsExpanded
		{
			get { return m_IsExpanded; }
			set
			{
				var solutionDocumentView = this.GetPredecessor<SolutionDocumentView>();

				// Nothing happens without an owning SolutionDocumentView or when the value is
				// unchanged. Otherwise the new state is first written to the solution item, and
				// only then is the flat list updated.
				if (solutionDocumentView != null && m_IsExpanded != value)
				{
					HmiProjectsView.IsHmiProjectsExpandedProperty.Set(solutionDocumentView.WrappedItem, value);

					// On expand, the children enter FlatView before IsExpanded is raised. On
					// collapse, the flag is raised first and the children leave afterwards.
					if (value)
					{
						AddVisibleChildren(solutionDocumentView);
						DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
					}
					else
					{
						DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
						RemoveVisibleChildren(solutionDocumentView);
					}
				}
			}
		}

		/// <summary>
		/// Adds this node first, then recurses into each child if expanded. FlatView therefore
		/// receives a pre-order walk in which a node always precedes its descendants.
		/// </summary>
		public void AddSelfAndVisibleChildren(SolutionDocumentView root)
		{
			root.FlatView.Add(this);

			if (IsExpanded)
			{
				AddVisibleChildren(root);
			}
		}

		private void AddVisibleChildren(SolutionDocumentView root)
		{
			if (Children != null)
			{
				foreach (var child in Children)
				{
					child.AddSelfAndVisibleChildren(root);
				}
			}
		}

		/// <summary>
		/// Removes this node and every child entry whether or not it is expanded; each child
		/// removes its own descendants the same way.
		/// </summary>
		public void RemoveSelfAndVisibleChildren(SolutionDocumentView root)
		{
			root.FlatView.Remove(this);
			RemoveVisibleChildren(root);
		}

		private void RemoveVisibleChildren(SolutionDocumentView root)
		{
			foreach (var child in Children)
			{
				child.RemoveSelfAndVisibleChildren(root);
			}
		}

		#endregion


		#region Handlers

		private void ExpandExecute(object parameter)
		{
			IsExpanded = true;
		}

		/// <summary>
		/// Enabled whenever there are children, regardless of the current state. Expand on an
		/// already expanded node is therefore allowed, but the IsExpanded setter then does nothing.
		/// </summary>
		private bool CanExpandExecute(object parameter)
		{
			return IsExpandable;
		}

		private void CollapseExecute(object parameter)
		{
			IsExpanded = false;
		}

		private bool CanCollapseExecute(object parameter)
		{
			return IsExpandable;
		}

		/// <summary>
		/// A new child enters FlatView only while this node is expanded and has an owning
		/// SolutionDocumentView. IsExpandable is raised in every case, because the child count may
		/// have gone from 0 to 1.
		/// </summary>
		private void OnChildAdded(ISolutionItemView child)
		{
			if (IsExpanded)
			{
				var solutionDocumentView = this.GetPredecessor<SolutionDocumentView>();

				if (solutionDocumentView != null && child != null)
				{
					child.AddSelfAndVisibleChildren(solutionDocumentView);
				}
			}

			RaisePropertyChanged("IsExpandable");
		}

		/// <summary>
		/// Mirrors OnChildAdded for removal; here the count may drop to 0, which disables both
		/// commands.
		/// </summary>
		private void OnChildRemoved(ISolutionItemView child)
		{
			if (IsExpanded)
			{
				var solutionDocumentView = this.GetPredecessor<SolutionDocumentView>();

				if (solutionDocumentView != null && child != null)
				{
					child.RemoveSelfAndVisibleChildren(solutionDocumentView);
				}
			}

			RaisePropertyChanged("IsExpandable");
		}

		/// <summary>
		/// After a reset, only while expanded, the current children are removed from FlatView and
		/// then added back.
		/// </summary>
		private void OnChildrenReset()
		{
			if (IsExpanded)
			{
				var solutionDocumentView = this.GetPredecessor<SolutionDocumentView>();

				if (solutionDocumentView != null)
				{
					RemoveVisibleChildren(solutionDocumentView);
					AddVisibleChildren(solutionDocumentView);
				}
			}

			RaisePropertyChanged("IsExpandable");
		}

		#endregion


		#region ICopyPaste

		/// <summary>
		/// Copy and paste are refused: CanCopy and CanPaste return false, Paste ignores its
		/// argument, and Copy throws NotSupportedException for any caller that skips the check.
		/// </summary>
		public bool CanCopy() { return false; }

		public virtual bool CanPaste(IRalrovoSerializable o)
		{
			return false;
		}

		public IRalrovoSerializable Copy()
		{
			throw new NotSupportedException();
		}

		public void Paste(IRalrovoSerializable o) { }

		#endregion


		#region IDeletable

		/// <summary>
		/// The node cannot be deleted, and Delete throws NotSupportedException if called anyway.
		/// </summary>
		public bool CanDelete() { return false; }

		public void Delete()
		{
			throw new NotSupportedException();
		}

		#endregion


		#region IFocusSelectOnLoad

		public bool FocusOnLoad { get; set; }

		public bool SelectOnLoad { get; set; }

		#endregion


		#region INotifyCollectionSourceChanged

		public IEnumerable<IViewModel> GetChildrenViews() { return this.Children.AsEnumerable(); }

		#endregion
	}
}
