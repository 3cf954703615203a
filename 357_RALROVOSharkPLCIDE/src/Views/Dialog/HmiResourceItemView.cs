/*
 * A tree node view model for an HMI resource selection dialog, wrapping an ItemReference and
 * building its child nodes lazily from the wrapped element's children. Expanding or collapsing a
 * node adds or removes its visible descendants in the FlatView of the
 * SelectHmiResourceDialogTreeView found through GetPredecessor. Collection-change handlers keep
 * that flat list in step while the node is expanded. Last-child information is pushed down the
 * subtree through TreeBranchParentStates. After Dispose, the guarded members become no-ops.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.Data;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class HmiResourceItemView : TreeModelViewModelSlim<ItemReference>, IFlatViewItem<HmiResourceItemView, SelectHmiResourceDialogTreeView>, ITreeOrder<object>, IFocusSelectOnLoad, ITreeBranch, IExpandable
    {
        IDisposable m_Subscription;

        bool m_ChildrenCreated;
        bool m_IsDisposed;

        /// <summary>
        /// Shared by all instances; Interlocked.Increment gives each node a distinct number in
        /// creation order, so the first node gets 1 and the second gets 2.
        /// </summary>
        static int m_AbsoluteOrderCounter;
        readonly int m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderCounter);

        /// <summary>
        /// Null means not yet computed; the IsExpandable getter fills it on first read.
        /// </summary>
        bool? m_IsExpandable;
        bool m_IsExpanded;

        bool m_FocusOnLoad;
        bool m_SelectOnLoad;

        bool m_IsLastChild;
        TreeBranchParentStates m_parentTreeBranchStates;


        public HmiResourceItemView(ItemReference item)
            : base("HMI_RESOURCE_TREE_VIEW", item)
        {
            ParentInfo = new ParentInfo();
        }

        public string Name
        {
            get
            {
                var element = Element;
                // A root directory item is labelled with its parent's name too, so a parent named
                // "A" and an item named "B" give "A - B".
                if (element.IsItem("hmi_resources_root_directory") && element.Parent is Item parentItem)
                    return $"{parentItem.GetName()} - {WrappedItem.GetName()}";
                return WrappedItem.GetName();
            }
        }

        public Item Element => WrappedItem?.Element;

        protected override IEnumerable<ItemReference> GetChildrenSource()
        {
            var element = Element;
            // The != true test also covers a null element, so both a missing element and an
            // element with no children give no child source.
            if (element?.Children.Any() != true)
                return null;

            if (m_IsDisposed)
                return null;

            // A live Bindable LINQ projection that keeps only Item children, maps each to its
            // reference and is exposed as an observable list on the UI context, so later changes
            // to element.Children flow through.
            return element.Children.AsBindable().OfType<Item>().Select(item => item.GetRef()).AsObservableListCurrentContext(GlobalContext.UIContext);
        }

        protected override void OnChildrenCreated()
        {
            // Set before the disposal check so that FlatChildren and
            // UpdateParentTreeBranchStateForChildren know the Children collection exists.
            m_ChildrenCreated = true;

            if (m_IsDisposed)
                return;

            var element = Element;
            if (element?.Children.Any() != true)
                return;

            // The handlers run on add, remove and reset. They touch FlatView only while this node
            // is expanded, because a collapsed node's children are not in it. A reset asks the
            // root to RemoveZombies and then collapses this node.
            m_Subscription = Children.AddCollectionChangedHandler(
                x =>
                {
                    if (IsExpanded)
                        if (this.GetPredecessor<SelectHmiResourceDialogTreeView>() is SelectHmiResourceDialogTreeView root)
                            ((HmiResourceItemView)x).AddSelfAndVisibleChildren(root);
                },
                x =>
                {
                    if (IsExpanded)
                        if (this.GetPredecessor<SelectHmiResourceDialogTreeView>() is SelectHmiResourceDialogTreeView root)
                            ((HmiResourceItemView)x).RemoveSelfAndVisibleChildren(root);
                },
                () =>
                {
                    if (IsExpanded)
                        if (this.GetPredecessor<SelectHmiResourceDialogTreeView>() is SelectHmiResourceDialogTreeView root)
                            root.RemoveZombies();
                    IsExpanded = false;
                });
        }


        #region ITreeBranch

        /// <summary>
        /// Walks up through ancestors that are HmiResourceItemView, stopping at the first collapsed
        /// one; a node with no such ancestor counts as expanded.
        /// </summary>
        public bool IsParentChainExpanded()
        {
            var parent = this;
            while ((parent = parent.ParentTreeBranch as HmiResourceItemView) != null)
            {
                if (!parent.IsExpanded)
                    return false;
            }
            return true;
        }

        public void ExpandParentChain()
        {
            var parentsToExpand = new List<IExpandable>();

            var parent = this;
            while ((parent = parent.ParentTreeBranch as HmiResourceItemView) != null)
                parentsToExpand.Add(parent);


            // Expanding outermost first adds each node's children once, when that node expands.
            // Expanding an inner node first would add its children, and the outer node's
            // AddSelfAndVisibleChildren would then add them again.
            parentsToExpand.Reverse();  // start from the root
            parentsToExpand.ForEach(par =>
            {
                par.IsExpanded = true;
            });
        }

        public IParentInfo<object> ParentInfo { get; private set; }

        /// <summary>
        /// Grows by 15 per level: a node whose parent is not ITreeOrder gets 0, its child 15, and a
        /// grandchild 30.
        /// </summary>
        public int Depth => ParentInfo?.Parent is ITreeOrder<object> treeOrder ? treeOrder.Depth + 15 : 0;

        protected override void OnSelected()
        {
            if (m_IsDisposed)
                return;

            // The root is told after the base handling so it can track the selected node.
            base.OnSelected();
            if (this.GetPredecessor<SelectHmiResourceDialogTreeView>() is SelectHmiResourceDialogTreeView root)
                root.OnChildrenSelected(this);
        }

        protected override void OnDeselected()
        {
            if (m_IsDisposed)
                return;

            base.OnDeselected();
            if (this.GetPredecessor<SelectHmiResourceDialogTreeView>() is SelectHmiResourceDialogTreeView root)
                root.OnChildrenDeselected(this);
        }

        #endregion

        #region ITreeOrder

        public int AbsoluteOrder => m_AbsoluteOrder;

        #endregion

        #region IExpandable

        public bool ExpandAllowed { get; set; }

        public bool IsExpandable
        {
            get
            {
                // Computed once from the element's child count and then reused.
                if (m_IsExpandable == null)
                {
                    var element = Element;
                    m_IsExpandable = element != null && element.Children.Count > 0;
                }
                return m_IsExpandable.Value;
            }
            private set => DoPropertyChange(ref m_IsExpandable, value);
        }

        internal bool IsExpandedByUser { get; set; }

        public bool IsExpanded
        {
            get => m_IsExpanded;
            set
            {
                if (m_IsDisposed)
                    return;
                if (value == m_IsExpanded)
                    return;

                // Records every real change, whichever caller makes it.
                IsExpandedByUser = value;

                // The `is var` pattern always matches; the null test below decides whether a flat
                // view must be updated.
                if (this.GetPredecessor<SelectHmiResourceDialogTreeView>() is var root)
                    if (root == null)
                        DoPropertyChange(ref m_IsExpanded, value);
                    else
                    {
                        // On expand the flag is set before adding, and on collapse the children
                        // are removed before clearing it. AddVisibleChildren and
                        // RemoveVisibleChildren return early when the node is not expanded, so the
                        // other order would skip the children.
                        if (value)
                        {
                            DoPropertyChange(ref m_IsExpanded, value);
                            AddVisibleChildren(root);
                        }
                        else
                        {
                            RemoveVisibleChildren(root);
                            DoPropertyChange(ref m_IsExpanded, value);
                        }
                    }
            }
        }

        /// <summary>
        /// Adds this node first and then its expanded descendants, giving depth-first order with
        /// each parent before its children.
        /// </summary>
        public void AddSelfAndVisibleChildren(SelectHmiResourceDialogTreeView root)
        {
            root.FlatView.Add(this);
            AddVisibleChildren(root);
        }

        void AddVisibleChildren(SelectHmiResourceDialogTreeView root)
        {
            if (!IsExpanded)
                return;

            foreach (HmiResourceItemView child in Children)
                child.AddSelfAndVisibleChildren(root);
        }

        /// <summary>
        /// Removes descendants only through expanded nodes, mirroring exactly what
        /// AddSelfAndVisibleChildren inserted.
        /// </summary>
        public void RemoveSelfAndVisibleChildren(SelectHmiResourceDialogTreeView root)
        {
            root.FlatView.Remove(this);
            RemoveVisibleChildren(root);
        }

        void RemoveVisibleChildren(SelectHmiResourceDialogTreeView root)
        {
            if (!IsExpanded)
                return;

            foreach (HmiResourceItemView child in Children)
                child.RemoveSelfAndVisibleChildren(root);
        }

        #endregion

        #region IFocusOnLoad

        public bool FocusOnLoad
        {

            get => m_FocusOnLoad;
            set => m_FocusOnLoad = value;
        }

        public bool SelectOnLoad
        {
            get => m_SelectOnLoad;
            set => m_SelectOnLoad = value;
        }

        #endregion

        #region ITreeBranch

        /// <summary>
        /// A change is pushed to every created descendant with this node as the parent branch, so
        /// their ParentTreeBranchStates reflect whether this node is last.
        /// </summary>
        public bool IsLastChild
        {
            get => m_IsLastChild;
            set
            {
                DoPropertyChange(ref m_IsLastChild, value);
                UpdateParentTreeBranchStateForChildren(this, value);
            }
        }

        public ITreeBranch ParentTreeBranch => ParentInfo?.Parent as ITreeBranch;

        public TreeBranchParentStates ParentTreeBranchStates
        {
            get
            {
                // Created on first read, and created again on a later read after Dispose clears
                // it.
                if (m_parentTreeBranchStates == null)
                    m_parentTreeBranchStates = new TreeBranchParentStates(this);
                return m_parentTreeBranchStates;
            }
            set => DoPropertyChange(ref m_parentTreeBranchStates, value);
        }

        public IEnumerable<HmiResourceItemView> FlatChildren
        {
            get
            {
                // Yields nothing until OnChildrenCreated has run; after that it yields each child
                // followed by its whole subtree.
                if (m_ChildrenCreated)
                    foreach (var child in Children.OfType<HmiResourceItemView>())
                    {
                        yield return child;
                        foreach (var item in child.FlatChildren)
                            yield return item;
                    }
            }
        }

        /// <summary>
        /// Works with UpdateParentTreeBranchStateForChildrenAndSelf as a mutual recursion. Each
        /// descendant records the same (parentBranch, isLastChild) pair and passes it further down,
        /// so the whole subtree learns about that one ancestor.
        /// </summary>
        public void UpdateParentTreeBranchStateForChildren(ITreeBranch parentBranch, bool isLastChild)
        {
            if (m_IsDisposed)
                return;

            if (m_ChildrenCreated)
                foreach (var child in Children.OfType<ITreeBranch>())
                    child.UpdateParentTreeBranchStateForChildrenAndSelf(parentBranch, isLastChild);
        }

        public void UpdateParentTreeBranchStateForChildrenAndSelf(ITreeBranch parentBranch, bool isLastChild)
        {
            if (m_IsDisposed)
                return;

            ParentTreeBranchStates.UpdateParentState(parentBranch, isLastChild);
            UpdateParentTreeBranchStateForChildren(parentBranch, isLastChild);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (m_IsDisposed)
                return;
            // Set first so that a second call returns at once and GetChildrenSource returns null
            // during the refresh below.
            m_IsDisposed = true;

            if (m_Subscription != null)
            {
                // Detached before RefreshChildren so that removing the children does not run the
                // FlatView handlers.
                m_Subscription.Dispose();
                m_Subscription = null;
            }
            RefreshChildren();
            ParentTreeBranchStates = null;
            ParentInfo = null;
        }

        #endregion
    }
}
