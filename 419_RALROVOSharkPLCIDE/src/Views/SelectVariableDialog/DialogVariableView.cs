using System;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;

namespace RALROVO.SharkPLC.IDE.Views.SelectVariableDialog
{
    /// <summary>
    /// One node of the variable picker's tree (registered for the dialog wrappers under the view name
    /// "DialogVariableView"), written from its callers: it shows its wrapper's names, expands into the
    /// wrapper's children, and keeps itself and its visible descendants in the owning tree view's
    /// <see cref="ISelectVariableDialogBaseTreeView.FlatView"/> in tree order. A node is expanded by
    /// the user, or, while a filter is typed, because a wrapper below it passed the filter.
    /// </summary>
    public class DialogVariableView : TreeModelViewModel<IDialogItemWrapper>,
        IFlatViewItem<DialogVariableView, ISelectVariableDialogBaseTreeView>, IExpandable, ISelectable, IDisposable
    {
        private const string c_ViewName = "DialogVariableView";

        private ISelectVariableDialogBaseTreeView m_Root;
        private bool m_IsExpanded;
        private bool m_ExpandByUser;
        private bool m_IsSelected;
        private bool m_ExpandAllowed = true;
        private bool m_IsDisposed;

        public DialogVariableView(IDialogItemWrapper item)
            : base(c_ViewName, item, (item as IDialogItemWrapperWithChildren)?.Children)
        {
            ParentInfo = new ParentInfo();
            ChildToViewTransform = child =>
            {
                var view = ViewsManager.GetView<DialogVariableView>(c_ViewName, child);
                ((ParentInfo)view.ParentInfo).Parent = this;
                return view;
            };
        }

        public IParentInfo<object> ParentInfo { get; private set; }

        #region Wrapper texts

        public string Name => WrappedItem.Name;
        public string TypeName => WrappedItem.TypeName;
        public string NamespaceString => WrappedItem.NamespaceString;
        public string FullTypename => WrappedItem.FullTypename;
        public string FieldType => WrappedItem.FieldType;
        public string ModuleName => WrappedItem.ModuleName;

        #endregion

        #region Expansion

        public bool ExpandAllowed
        {
            get { return m_ExpandAllowed; }
            set { DoPropertyChange(ref m_ExpandAllowed, nameof(ExpandAllowed), value); }
        }

        public bool IsExpandable => WrappedItem is IDialogItemWrapperWithChildren withChildren && (withChildren.IsStructured || withChildren.Children.Any());

        /// <summary>Set by the user: remembered as the user's choice.</summary>
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                m_ExpandByUser = value;
                SetIsExpandedInternal(value);
            }
        }

        public bool GetFlag_ExpandByUser() => m_ExpandByUser;

        /// <summary>Whether a wrapper below this one passed the dialog's visibility filter.</summary>
        public bool GetFlag_ExpandByFilter()
        {
            return WrappedItem is IDialogItemWrapperWithChildren withChildren
                   && withChildren.FlatChildren.Any(x => x.VisibilityFilterCache == true);
        }

        /// <summary>Opens or closes the node without touching the user's choice; the flat list follows.</summary>
        public void SetIsExpandedInternal(bool value)
        {
            if (m_IsExpanded == value || value && !IsExpandable)
                return;

            m_IsExpanded = value;
            RaisePropertyChanged(nameof(IsExpanded));

            if (m_Root == null || !m_Root.FlatView.Contains(this))
                return;

            foreach (var child in Children.OfType<DialogVariableView>().ToArray())
            {
                if (value)
                    child.AddSelfAndVisibleChildren(m_Root);
                else
                    child.RemoveSelfAndVisibleChildren(m_Root);
            }
        }

        #endregion

        #region Flat view

        /// <summary>Inserts the node after its previous sibling's visible subtree (or after its parent), then its visible children.</summary>
        public void AddSelfAndVisibleChildren(ISelectVariableDialogBaseTreeView root)
        {
            m_Root = root;
            var flat = root.FlatView;
            if (!flat.Contains(this))
            {
                var index = flat.Count;
                if (ParentInfo.Parent is DialogVariableView parent)
                {
                    DialogVariableView previous = null;
                    foreach (var sibling in parent.Children.OfType<DialogVariableView>())
                    {
                        if (sibling == this)
                            break;
                        previous = sibling;
                    }
                    var anchor = previous != null ? previous.LastVisibleSelfOrDescendant(flat) : parent;
                    var anchorIndex = flat.IndexOf(anchor);
                    if (anchorIndex >= 0)
                        index = anchorIndex + 1;
                }
                flat.Insert(index, this);
            }

            if (m_IsExpanded)
                foreach (var child in Children.OfType<DialogVariableView>().ToArray())
                    child.AddSelfAndVisibleChildren(root);
        }

        public void RemoveSelfAndVisibleChildren(ISelectVariableDialogBaseTreeView root)
        {
            foreach (var child in Children.OfType<DialogVariableView>().ToArray())
                child.RemoveSelfAndVisibleChildren(root);
            root.FlatView.Remove(this);
        }

        private DialogVariableView LastVisibleSelfOrDescendant(System.Collections.Generic.IList<DialogVariableView> flat)
        {
            if (m_IsExpanded)
            {
                var last = Children.OfType<DialogVariableView>().LastOrDefault(x => flat.Contains(x));
                if (last != null)
                    return last.LastVisibleSelfOrDescendant(flat);
            }
            return this;
        }

        #endregion

        #region Selection

        /// <summary>The owning tree view is told of every change.</summary>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected == value)
                    return;
                m_IsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
                if (m_Root == null)
                    return;
                if (value)
                    m_Root.OnChildSelected(this);
                else
                    m_Root.OnChildDeselected(this);
            }
        }

        #endregion

        /// <summary>May run twice (the dialog disposes its roots and then its flat list).</summary>
        public void Dispose()
        {
            if (m_IsDisposed)
                return;
            m_IsDisposed = true;
            m_Root = null;
        }

        public override string ToString() => Name;
    }
}
