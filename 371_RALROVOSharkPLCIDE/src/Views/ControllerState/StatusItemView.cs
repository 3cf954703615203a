using System;
using System.ComponentModel;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;

namespace RALROVO.SharkPLC.IDE.Views.ControllerState
{
    /// <summary>
    /// Written from its callers (the controller status tree: StatusView and the licence/certificate
    /// rows), as the alarm tree's rows are: a row of one state model in the status view's flat list, with its
    /// "info" view, its children and its expansion; an expanded row keeps its visible descendants in the list.
    /// A row is a leaf unless its children are given (ChildrenSource).
    /// </summary>
    public class StatusItemView : TreeModelViewModel<object>
    {
        private bool m_IsExpanded;
        private readonly Lazy<IStatusItemInfoView> m_DisplayInfo;

        public StatusItemView(object model)
            : base("flatview", model, null, null)
        {
            m_DisplayInfo = new Lazy<IStatusItemInfoView>(() => ViewsManager.GetView<IViewModel>("info", WrappedItem) as IStatusItemInfoView);
            if (model is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += (sender, args) => OnWrappedItemPropertyChanged(args.PropertyName);
        }

        public IStatusItemInfoView DisplayInfo => m_DisplayInfo.Value;

        public virtual bool IsExpandable
        {
            get { return Children != null && Children.GetEnumerator().MoveNext(); }
        }

        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                if (value == m_IsExpanded)
                    return;
                var view = this.GetPredecessor<StatusView>();
                // Collapsing takes the descendants out while still expanded, expanding adds them once expanded.
                if (!value && view != null)
                    RemoveVisibleChildren(view);
                DoPropertyChange(ref m_IsExpanded, nameof(IsExpanded), value);
                if (value && view != null)
                    AddVisibleChildren(view);
            }
        }

        /// <summary>
        /// A property of the state model changed.
        /// </summary>
        protected virtual void OnWrappedItemPropertyChanged(string propertyName)
        {
        }

        public void AddSelfAndVisibleChildren(StatusView view)
        {
            view.FlatView.Add(this);
            AddVisibleChildren(view);
        }

        public void RemoveSelfAndVisibleChildren(StatusView view)
        {
            view.FlatView.Remove(this);
            RemoveVisibleChildren(view);
        }

        private void AddVisibleChildren(StatusView view)
        {
            if (IsExpanded && Children != null)
                foreach (var child in Children)
                    ((StatusItemView)child).AddSelfAndVisibleChildren(view);
        }

        private void RemoveVisibleChildren(StatusView view)
        {
            if (IsExpanded && Children != null)
                foreach (var child in Children)
                    ((StatusItemView)child).RemoveSelfAndVisibleChildren(view);
        }
    }

    // The info views of a task's exception, stack entry and interruption the status view registers

    public class ExceptionInfoView : StatusInfoViewBase<ExceptionModel>
    {
        public ExceptionInfoView(ExceptionModel model) : base(model)
        {
            Name = GT._("Exception");
            Description = (model as RtExceptionModel)?.StackTrace;
        }
    }

    public class StackEntryInfoView : StatusInfoViewBase<StackEntryModel>
    {
        public StackEntryInfoView(StackEntryModel model) : base(model)
        {
            Name = model.SourceFile;
            Description = SH.Format(GT._("Line {0}"), model.Line);
        }
    }

    public class InterruptedStateView : StatusInfoViewBase<InterruptedStateModel>
    {
        public InterruptedStateView(InterruptedStateModel model) : base(model)
        {
            Name = GT._("Interrupted");
        }
    }

    public class BreakpointStateView : InterruptedStateView
    {
        public BreakpointStateView(InterruptedStateModel model) : base(model)
        {
            Name = GT._("Breakpoint");
            Description = model.Breakpoint.ToString();
        }
    }

    public class ExceptionStateView : InterruptedStateView
    {
        public ExceptionStateView(InterruptedStateModel model) : base(model)
        {
            Name = GT._("Exception");
            Description = model.ErrorCode.ToString();
        }
    }
}
