/*
 * Tree node view model for a certificate chain in which each certificate has at most one child.
 * Nodes are shown in a flat list, FlatView, owned by an ancestor HierarchyManagerTreeView.
 * Expanding a node inserts its visible descendants into that list and collapsing removes them. A
 * collection-changed subscription keeps the list in step as children come and go. Depth and
 * AbsoluteOrder are derived by walking the parent chain, Upload cascades to descendants, and
 * IsLastChild is pushed into the descendants' branch states. After Dispose the node yields no
 * children and ignores expansion.
 */
using RALROVO.Controls.Wpf;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Definitions.Certificates;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Definitions.Commands;
using System;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.X509;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class CertificateView : TreeModelViewModelSlim<Certificate>, IFlatViewItem<CertificateView, HierarchyManagerTreeView>,
        ITreeOrder<object>, IChild<object>, IExpandable, IActivable, ISelectable, IGuiContextProvider, ILocallyCommandable, ICommandable, ITreeBranch, IDisposable
    {
        IDisposable m_Subscription;
        bool m_ChildrenCreated;
        bool m_IsDisposed;
        LookupBase m_Lookup;
        readonly string m_OrderIdentifier;
        bool m_Upload;
        FontWeight m_Weight;
        int? m_RootOrder;

        bool m_IsExpanded;
        bool m_IsLastChild;
        TreeBranchParentStates m_ParentTreeBranchStates;

        public string Name => WrappedItem[CertificatePropertyType.Name].Value;
        /// <summary>
        /// Only nodes whose parent is not another tree node, that is roots, are editable; this also
        /// gates the Delete command.
        /// </summary>
        public bool IsEditable => !(ParentInfo.Parent is ITreeOrder<object>);
        public bool UploadVisible => WrappedItem.Origin == X509AssetOrigin.Controller;

        /// <summary>
        /// The new value is written to every created descendant, and each child's setter cascades
        /// again, so deeper nodes are reached more than once; the equality check makes those
        /// repeats no-ops.
        /// </summary>
        public bool Upload
        {
            get => m_Upload;

            set
            {
                if (value != m_Upload)
                {
                    ChangeProperty(ref m_Upload, value);

                    foreach (var child in FlatChildren)
                        child.Upload = value;
                }
            }
        }

        /// <summary>
        /// Pre-order walk over the created descendants, for example root→A→B yields A then B; it
        /// yields nothing until OnChildrenCreated has run.
        /// </summary>
        public IEnumerable<CertificateView> FlatChildren
        {
            get
            {
                if (!m_ChildrenCreated)
                    yield break;

                foreach (var child in Children.OfType<CertificateView>())
                {
                    yield return child;

                    foreach (var grandChild in child.FlatChildren)
                        yield return grandChild;
                }
            }
        }

        public FontWeight Weight => m_Weight;

        /// <summary>
        /// Adds this node, then recurses into its children only while each node is expanded, so a
        /// collapsed node hides its whole subtree.
        /// </summary>
        public void AddSelfAndVisibleChildren(HierarchyManagerTreeView root)
        {
            root.FlatView.Add(this);
            AddVisibleChildren(root);
        }

        void AddVisibleChildren(HierarchyManagerTreeView root)
        {
            if (!IsExpanded)
                return;

            foreach (CertificateView child in Children.OfType<CertificateView>())
                child.AddSelfAndVisibleChildren(root);
        }

        public void RemoveSelfAndVisibleChildren(HierarchyManagerTreeView root)
        {
            root.FlatView.Remove(this);
            RemoveVisibleChildren(root);
        }

        /// <summary>
        /// Relies on IsExpanded still matching the state in which the descendants were added, which
        /// is why the IsExpanded setter removes them before clearing the flag.
        /// </summary>
        void RemoveVisibleChildren(HierarchyManagerTreeView root)
        {
            if (!IsExpanded)
                return;

            foreach (CertificateView child in Children.OfType<CertificateView>())
                child.RemoveSelfAndVisibleChildren(root);
        }

        #region IParentTreeNodeViewModelSingleChild
        public IParentInfo<object> ParentInfo { get; private set; }

        public int Depth
        {
            get
            {
                // Each level adds 15: root 0, child 15, grandchild 30.
                var parent = ParentInfo?.Parent as ITreeOrder<object>;

                if (parent == null)
                    return 0;

                return parent.Depth + 15;
            }
        }

        /// <summary>
        /// A root uses m_RootOrder, or 0 if it was never set, and each level below adds one: root
        /// 7, child 8, grandchild 9.
        /// </summary>
        public int AbsoluteOrder
        {
            get
            {
                var parent = ParentInfo?.Parent as ITreeOrder<object>;

                if (parent == null)
                    return m_RootOrder.GetValueOrDefault();

                return parent.AbsoluteOrder + 1;
            }
        }

        public bool ExpandAllowed { get; set; }

        /// <summary>
        /// Chain nodes have at most one child, so expandability is just whether that child exists.
        /// </summary>
        public bool IsExpandable => WrappedItem.Child != null;

        public bool IsExpanded
        {
            get => m_IsExpanded;

            set
            {
                if (m_IsDisposed)
                    return;

                var tree = this.GetPredecessor<HierarchyManagerTreeView>();

                // Without a tree ancestor there is no flat list to update, so only the flag
                // changes.
                if (tree == null)
                {
                    ChangeProperty(ref m_IsExpanded, value);
                    return;
                }

                // Order matters: the flag is set before adding because AddVisibleChildren checks
                // IsExpanded, and it is cleared after removing because RemoveVisibleChildren
                // returns early when collapsed.
                if (value)
                {
                    ChangeProperty(ref m_IsExpanded, value);
                    AddVisibleChildren(tree);
                }
                else
                {
                    RemoveVisibleChildren(tree);
                    ChangeProperty(ref m_IsExpanded, value);
                }
            }
        }

        #endregion

        #region ITreeBranch
        public bool IsLastChild
        {
            get => m_IsLastChild;

            // Pushes the new flag, with this node as the parent, into the branch states of every
            // created descendant.
            set
            {
                ChangeProperty(ref m_IsLastChild, value);
                UpdateParentTreeBranchStateForChildren(this, value);
            }
        }

        public ITreeBranch ParentTreeBranch => ParentInfo?.Parent as ITreeBranch;

        public TreeBranchParentStates ParentTreeBranchStates
        {
            get
            {
                // Created on first read; Dispose sets it to null, so a later read would create a
                // fresh one.
                if (m_ParentTreeBranchStates == null)
                    m_ParentTreeBranchStates = new TreeBranchParentStates(this);

                return m_ParentTreeBranchStates;
            }

            set => ChangeProperty(ref m_ParentTreeBranchStates, value);
        }

        /// <summary>
        /// Stops at disposed nodes or nodes whose children were not created yet; otherwise each
        /// child updates its own state and recurses, so the whole created subtree gets the same
        /// parent and flag.
        /// </summary>
        public void UpdateParentTreeBranchStateForChildren(ITreeBranch parent, bool isLastChild)
        {
            if (m_IsDisposed)
                return;

            if (!m_ChildrenCreated)
                return;

            foreach (ITreeBranch child in Children.OfType<ITreeBranch>())
                child.UpdateParentTreeBranchStateForChildrenAndSelf(parent, isLastChild);
        }

        public void UpdateParentTreeBranchStateForChildrenAndSelf(ITreeBranch parent, bool isLastChild)
        {
            if (m_IsDisposed)
                return;

            ParentTreeBranchStates.UpdateParentState(parent, isLastChild);
            UpdateParentTreeBranchStateForChildren(parent, isLastChild);
        }
        #endregion

        public CertificateView(Certificate certificate, string identifier, bool isRoot = false)
            : base("HIERARCHY_TREEVIEW", certificate)
        {
            ParentInfo = new ParentInfo();

            // Only roots get an order, from the identifier and the chain's LeafDepth; children
            // keep null and derive their order from the parent.
            if (isRoot)
                m_RootOrder = HierarchyManagerTreeView.GetOrder(identifier, certificate.LeafDepth);

            // Runs before any children exist, so FlatChildren yields nothing and only this node's
            // flag is set.
            Upload = true;
            m_OrderIdentifier = identifier;

            // Registers this node in its lookup under "ISelectable" and as its own GUI context.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            m_Lookup.SetValue("ISelectable", this);
            ContextsList.Add(this);

            // Certificates whose origin is System are shown normal weight; all others are bold.
            m_Weight = WrappedItem.Origin == X509AssetOrigin.System ? FontWeights.Normal : FontWeights.Bold;

            // Delete forwards to the tree ancestor's DeleteItem and is enabled only when
            // IsEditable, that is for roots.
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(BaseCommands.Delete, _ => this.GetPredecessor<HierarchyManagerTreeView>().DeleteItem(this), _ => IsEditable)
            });

            // Nodes start expanded; if no tree ancestor is found yet, only the flag is set.
            IsExpanded = true;
        }

        #region Overrides
        protected override IEnumerable<Certificate> GetChildrenSource()
        {
            // Zero or one child, and always empty once disposed.
            return m_IsDisposed || WrappedItem.Child == null ? Enumerable.Empty<Certificate>() : new[] { WrappedItem.Child };
        }

        protected override IViewModel TransformChildToView(Certificate child)
        {
            // Children inherit the order identifier but are never roots.
            return new CertificateView(child, m_OrderIdentifier);
        }

        protected override void OnChildrenCreated()
        {
            // Set before the disposed check so FlatChildren and branch-state updates can see that
            // creation ran.
            m_ChildrenCreated = true;

            if (m_IsDisposed)
                return;

            if (WrappedItem.Child == null)
                return;

            // The three handlers cover add, remove and reset. Added or removed children enter or
            // leave FlatView only while this node is expanded and under a tree, and a reset
            // collapses this node.
            m_Subscription = Children.AddCollectionChangedHandler(
                child =>
                {
                    if (!IsExpanded)
                        return;

                    var tree = this.GetPredecessor<HierarchyManagerTreeView>();

                    if (tree == null)
                        return;

                    ((CertificateView)child).AddSelfAndVisibleChildren(tree);
                },
                child =>
                {
                    if (!IsExpanded)
                        return;

                    var tree = this.GetPredecessor<HierarchyManagerTreeView>();

                    if (tree == null)
                        return;

                    ((CertificateView)child).RemoveSelfAndVisibleChildren(tree);
                },
                () =>
                {
                    if (IsExpanded)
                    {
                        var tree = this.GetPredecessor<HierarchyManagerTreeView>();
                    }

                    IsExpanded = false;
                });
        }

        /// <summary>
        /// Repeated calls return at once. Because the class lists IDisposable itself, calls through
        /// that interface reach this method rather than the base one.
        /// </summary>
        public new void Dispose()
        {
            if (m_IsDisposed)
                return;

            // Set first so the refresh below finds an empty children source and the setters ignore
            // later changes.
            m_IsDisposed = true;
            m_Subscription?.Dispose();
            m_Subscription = null;

            base.RefreshChildren();
            ParentTreeBranchStates = null;
            ParentInfo = null;
        }
        #endregion
    }
}
