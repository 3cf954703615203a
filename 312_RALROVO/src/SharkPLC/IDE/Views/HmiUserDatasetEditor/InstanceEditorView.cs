/*
 * View model for the instance list of an HMI user dataset editor. It rebuilds its top-level
 * InstanceView children from the dataset's InstanceNodes and keeps expanded nodes open across each
 * rebuild. It mirrors the children into FlatView and indexes their names so duplicate names are
 * reported. Every change to Children goes through OnChildrenCollectionChanged, which wires up or
 * tears down each child and tracks unsaved edits. The view attaches itself to a commissioning
 * session on activation or on a matching start event, provided communication is allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    /// <summary>
    /// Top-level rows are held in Children, and the flattened rows shown to the grid are held in
    /// FlatView.
    /// </summary>
    public sealed class InstanceEditorView : ListViewModelBase<InstanceView>, IFlatListView<InstanceView>, IChild<HmiUserDatasetEditorView>, ILocallyCommandable, ICopyPaste, 
        IActivable, IFocusable, IEntryScopeProvider<InstanceView>, ICommissioningSessionSource
    {
        public const string k_DataGridSessionKey = "InstanceEditor";
        
        /// <summary>
        /// Keys under which delayed filter and sort refreshes are queued with DelayedAction.
        /// </summary>
        private const string k_DelayedActionFilterKey = "InstanceEditor_Refresh_Filter";
        private const string k_DelayedActionSortKey = "InstanceEditor_Refresh_Sort";

        internal const int k_DepthStep = 15;
        internal static int s_AbsoluteOrderCounter = 0;

        /// <summary>
        /// Each child is registered here with a subscription from CreateChildSubscription, and
        /// ValidateInScope checks name uniqueness against it.
        /// </summary>
        private NameIndex<InstanceView> m_NameIndex;
        private IDisposable m_DatasetSubscription;
        private IDisposable m_CommissioningEventSubscription;

        private LookupBase m_Lookup;
        private DataGridSession m_DataGridSession;
        
        /// <summary>
        /// Set when Children changes outside a reload, and cleared at the start of
        /// PopulateInstances.
        /// </summary>
        private bool m_HasCollectionChange;
        /// <summary>
        /// True while PopulateInstances runs, so a nested call returns at once and collection
        /// events are not counted as edits.
        /// </summary>
        private bool m_IsResettingInstances;

        /// <summary>
        /// ParentInfo is set before the later steps, which reach DeployContext and Dataset through
        /// ParentEditor.
        /// </summary>
        public InstanceEditorView(HmiUserDatasetEditorView parent, IEnumerable<InstanceModel> instances)
            : base(false)
        {
            ParentInfo = new ParentInfo<HmiUserDatasetEditorView> { Parent = parent };

            Children = new ObservableCollectionImpl<InstanceView>();
            FlatView = new ObservableCollectionImpl<InstanceView>();

            m_NameIndex = new NameIndex<InstanceView>();

            InitializeLookup();
            InitializeCommands();
            PopulateInstances(instances);
            
            // Reloads the whole list whenever the dataset's InstanceNodes property changes;
            // Dispose drops this subscription.
            m_DatasetSubscription = Dataset.AddPropertyChangedHandler(
                dataset => PopulateInstances(dataset.InstanceNodes),
                nameof(HmiUserDataset.InstanceNodes));
            // Reacts only to a Start event whose controller set contains this editor's associated
            // controller. It then refreshes the target and platform context of every flat row
            // before attaching to the session.
            m_CommissioningEventSubscription = HmiCommissioningEvents.HmiCommissioningEvent.Subscribe(args =>
            {
                if (!DeployContext.TryGetAssociatedController(out var controller))
                    return;
                
                if (args.Item1 != HmiCommissioningMode.Start)
                    return;

                if (!args.Item2.Contains(controller))
                    return;

                if (DeployContext.TryGetRelevantSession(out var session))
                {
                    if (!ParentEditor.IsCommunicationAllowed)
                        return;

                    foreach (var item in FlatView)
                    {
                        item.UpdateContext(DeployContext?.ActiveTarget, DeployContext?.ActivePlatform?.Platform);
                    }

                    session.Attach(this);
                }
            });
        }

        /// <summary>
        /// True if the list itself was edited or any top-level child reports a change.
        /// </summary>
        public bool HasChange => m_HasCollectionChange || Children.Any(c => c.HasChange);
        public bool HasErrors => Children.Any(c => c.HasErrors);
        /// <summary>
        /// A single child with a commit-blocking error disables commit for the whole list.
        /// </summary>
        public bool CanCommit => !Children.Any(c => c.IsBlockingCommit);

        public HmiUserDatasetEditorView ParentEditor => this.GetPredecessor<HmiUserDatasetEditorView>();
        public HmiUserDataset Dataset => ParentEditor?.WrappedItem;
        public IEditorDeployContext DeployContext => ParentEditor?.DeployContext;
        public bool SupportsEditing => ParentEditor?.SupportsEditing ?? false;

        public IParentInfo<HmiUserDatasetEditorView> ParentInfo { get; }

        public IObservableList<InstanceView> FlatView { get; }

        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }
        public SortUnion UserSort { get; private set; }

        private void InitializeLookup()
        {
            // Gets the lookup keyed to this view; the factory supplies a CompositeLookup.
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, _ => new CompositeLookup());

            ContextsList.Add(this);
        }

        private void InitializeCommands()
        {
            CommandList.AddRange(new []
            {
                new RoutedCommandModel<object>(HmiUserDatasetEditorCommands.AddRootEntry,
                    _ =>
                    {
                        // A new entry is created without a model, and OnChildrenCollectionChanged
                        // wires it in and marks the list changed.
                        var child = new InstanceView(DeployContext);
                        Children.Add(child);
                    },
                    _ => SupportsEditing && EditingModes.Default.IsCurrent()),
            });
        }

        /// <summary>
        /// Both focus and activation hook this view's lookup into the parent's lookup; deactivation
        /// unhooks it.
        /// </summary>
        protected override void OnFocused()
        {
            ParentInfo.Lookup()?.AddChild(m_Lookup);
        }

        protected override void OnActivated()
        {
            ParentInfo.Lookup()?.AddChild(m_Lookup);
            
            // The view attaches only when communication is allowed, but deactivation detaches it
            // regardless.
            if (DeployContext.TryGetRelevantSession(out var session) && ParentEditor.IsCommunicationAllowed)
            {
                session.Attach(this);
            }
        }

        protected override void OnDeactivated()
        {
            ParentInfo.Lookup()?.RemoveChild(m_Lookup);
            
            if (DeployContext.TryGetRelevantSession(out var session))
            {
                session.Detach(this);
            }
        }

        public void PopulateInstances(IEnumerable<InstanceModel> instances)
        {
            var isResettingInstances = m_IsResettingInstances;
            
            if (isResettingInstances)
                return;

            // While this flag is set, the Children events raised below do not set
            // m_HasCollectionChange.
            m_IsResettingInstances = true;
            m_HasCollectionChange = false;

            // Clears the reset flag when the method exits, even if building a view throws.
            using var resetHandle = new ActionDisposable(() => m_IsResettingInstances = false);

            // Captured before the old views are removed, keyed by full-name identifier so it can
            // be matched against the new views.
            var expandedInstances = GetExpansionState();
            
            while (Children.Count > 0)
            {
                // RemoveAt raises a Remove event that carries OldItems, so each child is
                // deregistered and removed from the flat view; a Clear could raise Reset without
                // them.
                Children.RemoveAt(0);
            }

            // The query is lazy, so each InstanceView is built as the loop adds it.
            var newChildren = instances
                .Select(instance => new InstanceView(instance, DeployContext));

            foreach (var it in newChildren)
            {
                Children.Add(it);
            }

            RestoreExpansionState(expandedInstances);
        }

        public void Delete(InstanceView view)
        {
            Children.Remove(view);
        }

        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // For added children the order matters: the parent is set first, then the name is
            // registered and the rows are placed in the flat view, and validation runs last so the
            // uniqueness check already sees the new name.
            if (args.NewItems != null)
            {
                foreach (var child in args.NewItems.OfType<InstanceView>())
                {
                    child.ParentInfo.ParentSetter = this;
                    m_NameIndex.Register(child, CreateChildSubscription);

                    child.AddSelfAndVisibleChildren(this);
                    child.Validate();
                }
            }

            if (args.OldItems != null)
            {
                foreach (var child in args.OldItems.OfType<InstanceView>())
                {
                    m_NameIndex.Deregister(child);

                    child.RemoveSelfAndVisibleChildren(this);
                }
            }

            // A Reset event carries no OldItems, so the whole index is cleared instead.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                m_NameIndex.Clear();
            }

            // Only changes outside PopulateInstances count as user edits.
            if (!m_IsResettingInstances)
            {
                m_HasCollectionChange = true;
                RaisePropertyChanged(nameof(HasChange));
            }
        }

        private IDisposable CreateChildSubscription(InstanceView view)
        {
            return view.AddPropertyChangedHandler((_view, propertyName) =>
            {
                switch (propertyName)
                {
                    case nameof(HasChange):
                        RaisePropertyChanged(nameof(HasChange));
                        break;

                    // Errors can change CanCommit, so both notifications are raised.
                    case nameof(HasErrors):
                        RaisePropertyChanged(nameof(HasErrors));
                        RaisePropertyChanged(nameof(CanCommit));
                        break;
                }
            });
        }

        /// <summary>
        /// Only Name is checked; a null or non-string candidate is treated as an empty string. For
        /// example, if one instance is already named Motor, renaming a second one to Motor returns
        /// a commit-blocking error.
        /// </summary>
        public IReadOnlyList<ValidationError> ValidateInScope(InstanceView child, string propertyName, object candidateValue)
        {
            if (propertyName == nameof(InstanceView.Name))
            {
                var candidate = candidateValue as string ?? string.Empty;

                if (m_NameIndex.IsNameTakenByOther(child, candidate))
                {
                    return new[] { new ValidationError { IsBlockingCommit = true, Message = GT._("Instance name is not unique") } };
                }
            }

            return Array.Empty<ValidationError>();
        }

        /// <summary>
        /// Copying is not offered, so Copy throws if it is called anyway.
        /// </summary>
        public bool CanCopy() => false;

        public IRalrovoSerializable Copy()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Uses the same conditions as the add command, plus a check that the clipboard object is
        /// an InstanceModel.
        /// </summary>
        public bool CanPaste(IRalrovoSerializable o)
            => SupportsEditing && EditingModes.Default.IsCurrent() && o is InstanceModel;

        public void Paste(IRalrovoSerializable o)
        {
            if (o is not InstanceModel wrappedType)
                throw new InvalidOperationException(o.GetType().Name);

            var instance = new InstanceView(wrappedType, DeployContext);
            Children.Add(instance);
        }

        /// <summary>
        /// An InstanceView becomes the target with a null argument; any other object yields a pair
        /// of nulls.
        /// </summary>
        private static Tuple<object, IViewModel> TranslateItem(object arg)
        {
            object newArg = null;
            IViewModel newTarget = null;

            switch (arg)
            {
                case InstanceView instanceView:
                    newArg = null;
                    newTarget = instanceView;
                    break;
            }

            return Tuple.Create(newArg, newTarget);
        }

        private void IssueViewCollRefresh()
        {
            try
            {
                CollectionViewSource.GetDefaultView(Children).Refresh();
            }
            catch (OperationCanceledException) { } // not necessarily an error in general, see documentation
            catch (InvalidOperationException) { } // refresh is not allowed while a row is being added or edited
        }

        /// <summary>
        /// Refreshes at once when the UserCommitContainFilters setting is on; otherwise it defers
        /// the refresh by 200 ms under the filter key.
        /// </summary>
        private void OnCurrentFilterPropertyChanged(object sender, object args)
        {
            if (SettingsService.Current.Settings.UserCommitContainFilters)
            {
                IssueViewCollRefresh();
            }
            else
            {
                DelayedAction.Add(k_DelayedActionFilterKey,
                    200,
                    () => this.IssueViewCollRefresh());
            }
        }

        /// <summary>
        /// A sort change always defers the refresh by 200 ms.
        /// </summary>
        private void OnCurrentSortPropertyChanged(object sender, object args)
        {
            DelayedAction.Add(k_DelayedActionSortKey,
                200,
                () => this.IssueViewCollRefresh());
        }

        public void Dispose()
        {
            // Subscriptions are dropped first so that no dataset change or commissioning event can
            // reach the view during teardown.
            DisposeHelpers.Cleanup(ref m_DataGridSession, ref m_DatasetSubscription);
            DisposeHelpers.Cleanup(ref m_CommissioningEventSubscription);
            
            // Children are removed one at a time so each child is deregistered from the name index
            // before the index itself is disposed.
            while (Children.Count > 0)
            {
                Children.RemoveAt(0);
            }

            DisposeHelpers.Cleanup(ref m_NameIndex);
        }

        /// <summary>
        /// Builds a snapshot of the active target reference, the platform and the wrapped models of
        /// the top-level children.
        /// </summary>
        public SourceContext GetSourceContext()
        {
            var target = DeployContext.ActiveTarget?.GetRef();
            var platform = DeployContext.ActivePlatform?.Platform;

            return new SourceContext(target, platform, Children.Select(c => c.WrappedItem).ToArray());
        }

        /// <summary>
        /// A depth-first walk that descends only into expanded nodes, so nodes under a collapsed
        /// parent are not recorded. For example, expanded A with collapsed child B and B's expanded
        /// child C yields {A}.
        /// </summary>
        private HashSet<CasePreservingCompoundIdentifier> GetExpansionState()
        {
            var result = new HashSet<CasePreservingCompoundIdentifier>();
            
            var stack = new Stack<InstanceView>(Children);

            while (stack.Any())
            {
                var instance = stack.Pop();

                if (!instance.IsExpanded)
                    continue;

                result.Add(instance.WrappedItem.FullNameIdentifier);

                foreach (var child in instance.Children)
                {
                    stack.Push(child);
                }
            }

            return result;
        }

        /// <summary>
        /// Opens only nodes that are expandable and were recorded, and pushes their children only
        /// after expanding them. An instance whose full name changed between capture and restore
        /// stays collapsed.
        /// </summary>
        private void RestoreExpansionState(HashSet<CasePreservingCompoundIdentifier> expansions)
        {
            var stack = new Stack<InstanceView>(Children);

            while (stack.Any())
            {
                var instance = stack.Pop();

                if (!instance.IsExpandable)
                    continue;

                if (expansions.Contains(instance.WrappedItem.FullNameIdentifier))
                {
                    instance.IsExpanded = true;

                    foreach (var child in instance.Children)
                    {
                        stack.Push(child);
                    }
                }
            }
        }
    }
}
