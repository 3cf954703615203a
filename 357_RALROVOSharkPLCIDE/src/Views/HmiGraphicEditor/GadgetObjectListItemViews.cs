using System;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.ObjectList;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    // The rows of a graphic page's object list (GraphicEditorPageObjectListProvider registers them
    // for the gadget views and creates one for each ungrouped gadget), written from the provider and its
    // column rules: a gadget's row, a group's row listing the group's gadgets, a template's or pop-up's row.

    /// <summary>
    /// A gadget's row in the page's object list: its name and stacking order, selected with the gadget;
    /// a row with children shows them below it while it is expanded.
    /// </summary>
    public class GadgetObjectListItemView : ModelViewModel<IGraphicGadgetView>, IObjectListItemView, ISelectable, IDisposable
    {
        private bool m_IsExpanded;
        private IDisposable m_GadgetSubscription;

        public GadgetObjectListItemView(IGraphicGadgetView gadget)
            : base(GraphicEditorPageObjectListProvider.DefaultViewKey, gadget)
        {
            ParentInfo = new ParentInfo();
            Children = new ObservableCollectionImpl<GadgetObjectListItemView>();
            m_GadgetSubscription = gadget.AddPropertyChangedHandler((g, property) => RaisePropertyChanged(property), "");
        }

        public IParentInfo<object> ParentInfo { get; }

        public IObservableList<GadgetObjectListItemView> Children { get; }

        public string Name => WrappedItem.Name;

        public int ZIndex => WrappedItem.ZIndex;

        public Guid ParentGroupId => WrappedItem.ParentGroupId;

        public bool IsSelected
        {
            get => WrappedItem.IsSelected;
            set => WrappedItem.IsSelected = value;
        }

        public bool IsExpandable => Children.Count > 0;

        /// <summary>The expansion the user chose, given back when a filter is cleared.</summary>
        public bool IsExpandedByUser { get; set; }

        public bool IsExpanded
        {
            get => m_IsExpanded;
            set
            {
                if (value == m_IsExpanded)
                    return;
                IsExpandedByUser = value;
                var root = ParentRoot;
                if (root != null && !value)
                    RemoveVisibleChildren(root);
                DoPropertyChange(ref m_IsExpanded, nameof(IsExpanded), value);
                if (root != null && value)
                    AddVisibleChildren(root);
            }
        }

        /// <summary>The object list the row is in (its parent, or its parent row's).</summary>
        protected GraphicEditorPageObjectListProvider ParentRoot =>
            ParentInfo.Parent as GraphicEditorPageObjectListProvider ?? (ParentInfo.Parent as GadgetObjectListItemView)?.ParentRoot;

        public void AddSelfAndVisibleChildren(GraphicEditorPageObjectListProvider root)
        {
            root.FlatView.Add(this);
            AddVisibleChildren(root);
        }

        public void RemoveSelfAndVisibleChildren(GraphicEditorPageObjectListProvider root)
        {
            root.FlatView.Remove(this);
            RemoveVisibleChildren(root);
        }

        private void AddVisibleChildren(GraphicEditorPageObjectListProvider root)
        {
            if (!IsExpanded)
                return;
            // Each child goes right after the rows above it (this row and the children before it).
            foreach (var child in Children)
                child.AddSelfAndVisibleChildren(root);
        }

        private void RemoveVisibleChildren(GraphicEditorPageObjectListProvider root)
        {
            if (!IsExpanded)
                return;
            foreach (var child in Children)
                child.RemoveSelfAndVisibleChildren(root);
        }

        /// <summary>Lists a row for each gadget of the collection, in step with it.</summary>
        protected IDisposable FollowChildren(IObservableList<IGraphicGadgetView> gadgets)
        {
            foreach (var gadget in gadgets)
                AddChild(gadget);
            NotifyCollectionChangedEventHandler handler = (sender, args) =>
            {
                if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var child in Children.ToList())
                        RemoveChild(child.WrappedItem);
                    foreach (var gadget in gadgets)
                        AddChild(gadget);
                    return;
                }
                if (args.OldItems != null)
                    foreach (var gadget in args.OldItems.OfType<IGraphicGadgetView>())
                        RemoveChild(gadget);
                if (args.NewItems != null)
                    foreach (var gadget in args.NewItems.OfType<IGraphicGadgetView>())
                        AddChild(gadget);
            };
            gadgets.CollectionChanged += handler;
            return new ActionDisposable(() => gadgets.CollectionChanged -= handler);
        }

        protected virtual void AddChild(IGraphicGadgetView gadget)
        {
            var child = ViewsManager.GetView<GadgetObjectListItemView>(GraphicEditorPageObjectListProvider.DefaultViewKey, gadget);
            child.ParentInfo.ParentSetter = this;
            Children.Add(child);
            var root = ParentRoot;
            if (root != null && IsExpanded)
                child.AddSelfAndVisibleChildren(root);
            RaisePropertyChanged(nameof(IsExpandable));
        }

        protected virtual void RemoveChild(IGraphicGadgetView gadget)
        {
            var child = Children.FirstOrDefault(c => c.WrappedItem == gadget);
            if (child == null)
                return;
            var root = ParentRoot;
            if (root != null && IsExpanded)
                child.RemoveSelfAndVisibleChildren(root);
            Children.Remove(child);
            child.Dispose();
            RaisePropertyChanged(nameof(IsExpandable));
        }

        public virtual void Dispose()
        {
            m_GadgetSubscription?.Dispose();
            m_GadgetSubscription = null;
            foreach (var child in Children.ToList())
                child.Dispose();
        }
    }

    /// <summary>
    /// A group's row: the group's gadgets are listed below it; a gadget that joins or leaves the
    /// group is taken from or given back to the page's root rows.
    /// </summary>
    public class GadgetGroupingObjectListItemView : GadgetObjectListItemView
    {
        private IDisposable m_ChildrenSubscription;

        public GadgetGroupingObjectListItemView(GadgetGroupingView group)
            : base(group)
        {
            m_ChildrenSubscription = FollowChildren(group.Children);
        }

        protected override void AddChild(IGraphicGadgetView gadget)
        {
            ParentRoot?.DismissGroupedChildren(new[] { gadget }, this);
            base.AddChild(gadget);
        }

        protected override void RemoveChild(IGraphicGadgetView gadget)
        {
            base.RemoveChild(gadget);
            ParentRoot?.AdoptUngroupedChildren(new[] { gadget }, this);
        }

        public override void Dispose()
        {
            m_ChildrenSubscription?.Dispose();
            m_ChildrenSubscription = null;
            base.Dispose();
        }
    }

    /// <summary>
    /// A template's or pop-up's row: the gadgets it shows (its mirrors of the source page's gadgets) are
    /// listed below it.
    /// </summary>
    public class GadgetTemplateObjectListItemView : GadgetObjectListItemView
    {
        private IDisposable m_ChildrenSubscription;

        public GadgetTemplateObjectListItemView(IGraphicGadgetView template)
            : base(template)
        {
            if (template is IMirrorProvider mirrorProvider)
                m_ChildrenSubscription = FollowChildren(mirrorProvider.Children);
        }

        public override void Dispose()
        {
            m_ChildrenSubscription?.Dispose();
            m_ChildrenSubscription = null;
            base.Dispose();
        }
    }
}
