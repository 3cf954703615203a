/*
 * Builds the variable tree shown in the AlvoTix project variable dialog and keeps the dialog's
 * flat row list in step with it. VariableItemModel is a named node, and a node whose only child is
 * a VariableDescriptor is a leaf carrying that variable. VariableItemView wraps a node and exposes
 * the leaf's name, GUID and type, or empty values for inner nodes. It also adds or removes rows in
 * the root dialog's FlatView: expanding a node adds its visible descendants, collapsing removes
 * them, and changes to Children are mirrored while the node is expanded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Views.Utility;
using Bindable.Linq;
using RALROVO.Core.Extensions;
using RALROVO.Core.Collections;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public class VariableItemModel : TreeModel
    {
        public string Name => m_Name;
        public bool IsLeaf => LeafItem != null;
        /// <summary>
        /// A node is a leaf only when it has exactly one child and that child is a
        /// VariableDescriptor, so a node with a variable plus other children is not a leaf.
        /// </summary>
        public VariableDescriptor LeafItem => Children.Count == 1 && Children[0] is VariableDescriptor ? Children[0] as VariableDescriptor : null;

        private string m_Name;

        public VariableItemModel(string displayName, VariableDescriptor variable = null)
        {
            m_Name = displayName;
            // A leaf gets its descriptor as its single child, and a node built without one starts
            // with no children.
            if(variable != null)
                Children.Add(variable);
        }
    }

    public class VariableItemView : TreeModelViewModel<VariableItemModel>, IFlatViewItem<VariableItemView, VariableGuidFromAlvoTixProjDialog>
    {
        private IDisposable m_Subscription;
        /// <summary>
        /// Copy of Children taken after each change, so that a reset can still remove the rows of
        /// children that are no longer in Children.
        /// </summary>
        private List<VariableItemView> m_ChildrenSnapshot = new List<VariableItemView>();
        private static int m_AbsoluteOrderCounter = 0;

        public string Name => WrappedItem.Name;

        /// <summary>
        /// Inner nodes show an empty name, Guid.Empty and the Undefined type.
        /// </summary>
        public string FullName => (WrappedItem.IsLeaf) ? WrappedItem.LeafItem.Name : string.Empty;

        public Guid Guid => (WrappedItem.IsLeaf) ? WrappedItem.LeafItem.GUID : Guid.Empty;

        public string GuidText => (WrappedItem.IsLeaf) ? WrappedItem.LeafItem.GUID.ToString() : string.Empty;

        public VariableDescriptor.AlvoTixVariableType Type => (WrappedItem.IsLeaf) ? WrappedItem.LeafItem.Type : VariableDescriptor.AlvoTixVariableType.Undefined;

        public string TypeText => (WrappedItem.IsLeaf) ? WrappedItem.LeafItem.Type.ToString() : string.Empty;

        public bool IsLeaf => WrappedItem.IsLeaf;

        public VariableItemView(VariableItemModel itemModel) : base("SPLCPROJ_VARIABLES_DIALOG", itemModel, null)
        {
            // Only VariableItemModel children become child views, so a leaf's VariableDescriptor
            // never produces a row of its own.
            ChildrenSource = () => itemModel.Children.OfType<VariableItemModel>().AsBindable().AsObservableList();
            ChildrenCreated = 
                delegate
                {
                    // The change handlers are attached only once the child views have been
                    // created.
                    m_ChildrenSnapshot = Children.Cast<VariableItemView>().ToList();
                    m_Subscription = Children.AddCollectionChangedHandler(
                        added => 
                        {
                            // A new child's rows go into the flat list only while this node is
                            // expanded; otherwise they appear when it is expanded later.
                            if(IsExpanded)
                            {
                                VariableGuidFromAlvoTixProjDialog root = ((IChild<object>)this).GetPredecessor<VariableGuidFromAlvoTixProjDialog>();
                                if(root != null)
                                    ((VariableItemView)added).AddSelfAndVisibleChildren(root);
                            }
                            m_ChildrenSnapshot = Children.Cast<VariableItemView>().ToList();
                            RaisePropertyChanged("IsExpandable");
                        },
                        removed =>
                        {
                            if(IsExpanded)
                            {
                                VariableGuidFromAlvoTixProjDialog root = ((IChild<object>)this).GetPredecessor<VariableGuidFromAlvoTixProjDialog>();
                                if(root != null)
                                    ((VariableItemView)removed).RemoveSelfAndVisibleChildren(root);
                            }
                            m_ChildrenSnapshot = Children.Cast<VariableItemView>().ToList();
                            if(IsExpandable)
                                RaisePropertyChanged("IsExpandable");
                        },
                        delegate
                        {
                            // On a reset the rows of the previous children are removed and rows
                            // for the current Children are added.
                            if(IsExpanded)
                            {
                                VariableGuidFromAlvoTixProjDialog root = ((IChild<object>)this).GetPredecessor<VariableGuidFromAlvoTixProjDialog>();
                                if(root != null)
                                {
                                    foreach(VariableItemView child in m_ChildrenSnapshot)
                                        child.RemoveSelfAndVisibleChildren(root);
                                    AddVisibleChildren(root);
                                }
                            }
                            m_ChildrenSnapshot = Children.Cast<VariableItemView>().ToList();
                            RaisePropertyChanged("IsExpandable");
                        }
                    );
                };
        }

        /// <summary>
        /// Adds this row first and then, when expanded, its descendants depth-first.
        /// </summary>
        public void AddSelfAndVisibleChildren(VariableGuidFromAlvoTixProjDialog root)
        {
            root.FlatView.Add(this);
            AddVisibleChildren(root);
        }

        private void AddVisibleChildren(VariableGuidFromAlvoTixProjDialog root)
        {
            if(IsExpanded)
                foreach(VariableItemView child in Children)
                    child.AddSelfAndVisibleChildren(root);
        }

        public void RemoveSelfAndVisibleChildren(VariableGuidFromAlvoTixProjDialog root)
        {
            root.FlatView.Remove(this);
            RemoveVisibleChildren(root);
        }

        /// <summary>
        /// Descends only when expanded, mirroring AddVisibleChildren, because a collapsed node's
        /// children never had rows added.
        /// </summary>
        private void RemoveVisibleChildren(VariableGuidFromAlvoTixProjDialog root)
        {
            if(IsExpanded)
                foreach(VariableItemView child in Children)
                    child.RemoveSelfAndVisibleChildren(root);
        }

        public int Depth => this.ParentInfo.Parent is ITreeOrder<object> ? ((ITreeOrder<object>)this.ParentInfo.Parent).Depth + 1 * 15 : 0;

        private int m_AbsoluteOrder;
        public int AbsoluteOrder => m_AbsoluteOrder;

        private readonly ParentInfo m_ParentInfo;
        public IParentInfo<object> ParentInfo => m_ParentInfo;

        public bool m_ExpandAllowed;
        public bool ExpandAllowed
        {
            get { return m_ExpandAllowed; }
            set 
            {
                DoPropertyChange(ref m_ExpandAllowed, "ExpandAllowed", value);
                // IsExpandable depends on ExpandAllowed, so its change notification is raised too.
                RaisePropertyChanged("IsExpandable");
            }
        }

        /// <summary>
        /// A node can be expanded only when expansion is allowed and it has at least one child
        /// view.
        /// </summary>
        public bool IsExpandable => m_ExpandAllowed && Children.Count() > 0;

        private bool m_IsExpanded;
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set 
            {
                if(value != m_IsExpanded)
                {
                    // A view not yet under a dialog only records the flag, because there is no
                    // FlatView to update.
                    VariableGuidFromAlvoTixProjDialog root = ((IChild<object>)this).GetPredecessor<VariableGuidFromAlvoTixProjDialog>();
                    if(root == null)
                    {
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                        return;
                    }
                    // The flag is set before adding children, because AddVisibleChildren checks
                    // IsExpanded and would otherwise add nothing.
                    if(value)
                    {
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                        AddVisibleChildren(root);
                    }
                    else
                    {
                        // Children are removed while IsExpanded is still true, because
                        // RemoveVisibleChildren checks it and would otherwise leave their rows in
                        // the list.
                        RemoveVisibleChildren(root);
                        DoPropertyChange(ref m_IsExpanded, "IsExpanded", value);
                    }
                }
            }
        }
    }
}
