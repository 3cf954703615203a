/*
 * Wraps an InstanceModel as one editable row of a tree in a dataset editor. LoadFromNode copies
 * the model's name, type reference and, for root rows, cloned per-protocol parameter sets into
 * view state. CommitToNode writes them back. Root rows follow the deploy context's active platform
 * and pick or create the parameter set for that platform's protocol as ActiveParameters. Child
 * rows are built recursively from the model, and expanding or collapsing a row adds or removes its
 * visible descendants in the owning editor's FlatView. Edits set HasChange, and Name edits are
 * validated into per-property errors that drive ErrorsChanged, HasErrors and IsBlockingCommit.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
    public class InstanceView : ListViewModelBase<InstanceView>, IDatasetEntryView, IViewModel, INamedEntry, INotifyPropertyChanged,
                                INotifyDataErrorInfo, ApplicationModel.IModelView<InstanceModel>, IFlatViewItem<InstanceView, InstanceEditorView>,
                                ITreeOrder<IViewModel>, IChild<IViewModel>, IGuiContextProvider, ICellViewCache, ISelectable,
                                ICopyPaste, IDeletable, IDisposable
    {
        /// <summary>
        /// Shared by every instance; each constructor increments it with Interlocked, so each row
        /// gets a distinct creation-order number that AbsoluteOrder reports.
        /// </summary>
        internal static int s_AbsoluteOrderCounter = 0;
        internal const int k_DepthStep = 15;              // logical depth-indent increment per tree level (roots 0, children k_DepthStep)

        private IDisposable m_PlatformChangedSubscription;
        private IDisposable m_ParametersChangedSubscription;
        private RALROVO.ApplicationModel.Lookup.LookupBase m_Lookup;
        private int m_AbsoluteOrder;
        private string m_Name;
        private TypeReference m_TypeReference;
        private bool m_ExpandAllowed;
        private bool m_IsExpanded;
        private bool m_HasChange;

        /// <summary>
        /// Keyed by protocol name and allocated only for root rows, so it stays null on child rows;
        /// the members that read it check IsRootNode, use a null-conditional, or are guarded by
        /// CanCopy.
        /// </summary>
        private readonly Dictionary<string, InstanceParameters> m_ParametersEditable;

        /// <summary>
        /// Created lazily by GetCellView, and set back to null by Dispose.
        /// </summary>
        private Dictionary<object, IViewModel> m_CellViews;

        //~values are never null, always IList<ValidationError>
        protected Dictionary<string, IList<ValidationError>> m_DataErrors;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// The error dictionary is created before LoadFromNode runs, because LoadFromNode assigns
        /// Name, and the OnPropertyChanged case for Name writes to m_DataErrors.
        /// </summary>
        public InstanceView(InstanceModel definition, IEditorDeployContext context) : base(true)
        {
            ParentInfo = new ParentInfo<IViewModel>();
            m_AbsoluteOrder = Interlocked.Increment(ref s_AbsoluteOrderCounter);
            m_DataErrors = new Dictionary<string, IList<ValidationError>>();
            WrappedItem = definition;
            if(definition.IsRootNode)
            {
                m_ParametersEditable = new Dictionary<string, InstanceParameters>();
                // Only root rows subscribe. The handle is kept so that Dispose can release it, and
                // the platform passed on may be null when no platform is active.
                m_PlatformChangedSubscription = context.AddPropertyChangedHandler(ctx => OnPlatformChanged(ctx.ActivePlatform?.Platform),
                                                                                    nameof(IEditorDeployContext.ActivePlatform));
            }
            InitializeLookup();
            // Runs last, so a freshly built row ends with HasChange false even though its setters
            // and platform selection may have flagged changes along the way.
            LoadFromNode(context);
        }

        public InstanceView(IEditorDeployContext context) : this(new InstanceModel(), context) 
        { }

        /// <summary>
        /// Expression-bodied, so the nearest InstanceEditorView ancestor is looked up again on
        /// every access rather than stored.
        /// </summary>
        internal InstanceEditorView ParentEditor => this.GetPredecessor<InstanceEditorView>();

        public TypeReference TypeReference
        {
            get { return m_TypeReference; }
            set { this.ChangeProperty(ref m_TypeReference, value); }
        }

        public InstanceParameters ActiveParameters { get; private set; }
        public bool HasChange
        {
            get { return m_HasChange; }
            set { ChangeProperty(ref m_HasChange, value); }
        }

        /// <summary>
        /// Discards the editable state and rebuilds it from the model. The parameter sets are
        /// cloned, so edits do not reach the model until CommitToNode. If the active protocol has
        /// no stored set, OnPlatformChanged creates one and flags a change, but the final HasChange
        /// reset clears that flag.
        /// </summary>
        public void LoadFromNode(IEditorDeployContext deployContext)
        {
            m_ParametersEditable?.Clear();

            Name = WrappedItem.Name;
            TypeReference = WrappedItem.TypeReference;
            if(WrappedItem.IsRootNode)
            {
                foreach(var parameter in WrappedItem.DefinedParameters)
                    m_ParametersEditable[parameter.DefiningProtocol.Name] = parameter.Clone();
                OnPlatformChanged(deployContext?.ActivePlatform?.Platform);
            }
            PopulateChildrenFromNode(deployContext);
            HasChange = false;
        }

        /// <summary>
        /// Writes only this row's own fields, not its children. Every editable parameter set is
        /// cloned again on the way out, including sets created for platforms that were merely
        /// visited, so the model and the view never share an instance.
        /// </summary>
        public void CommitToNode()
        {
            WrappedItem.Name = m_Name;
            WrappedItem.TypeReference = m_TypeReference;
            if(WrappedItem.IsRootNode)
            {
                foreach(var parameters in m_ParametersEditable.Values)
                    WrappedItem.SetParameters(parameters.Clone());
            }
            this.HasChange = false;
        }

        public InstanceModel WrappedItem { get; private set; }

        private LookupBase EditorLookup => GlobalContext.LookupManager.GetLookup(ParentEditor, true);

        /// <summary>
        /// True when any stored error under any property is flagged as blocking.
        /// </summary>
        public bool IsBlockingCommit => m_DataErrors.SelectMany(pair => pair.Value).Any(e => e.IsBlockingCommit);
        public bool HasErrors => m_DataErrors.Values.Any(e => e.Count > 0);

        /// <summary>
        /// Only root rows are validated. For Name the check is delegated to the nearest
        /// IEntryScopeProvider ancestor; if no such ancestor exists, the null-conditional makes the
        /// result null.
        /// </summary>
        public IReadOnlyList<ValidationError> ValidateProperty(string propertyName, object candidate)
        {
            if(!WrappedItem.IsRootNode)
                return Array.Empty<ValidationError>();
            if(propertyName == nameof(Name))
                return this.GetPredecessor<IEntryScopeProvider<InstanceView>>()?.ValidateInScope(this, propertyName, candidate);
            return Array.Empty<ValidationError>();
        }

        /// <summary>
        /// A null or empty property name yields an empty sequence rather than object-level errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if(!string.IsNullOrEmpty(propertyName) &&
               m_DataErrors != null &&
               m_DataErrors.TryGetValue(propertyName, out var errorsForName))
            {
                return errorsForName;
            }

            return Enumerable.Empty<ValidationError>();
        }

        public void ClearErrors(string propertyName)
        {
            if(m_DataErrors.Remove(propertyName))
                RaiseErrorsChanged(propertyName);
        }

        /// <summary>
        /// Null means clear. Errors with blank messages are dropped, and the list is stored even
        /// when it ends up empty, which leaves the key present while HasErrors stays false.
        /// </summary>
        protected void SetErrors(string propertyName, IEnumerable<ValidationError> errors)
        {
            if(errors == null)
            {
                ClearErrors(propertyName);
                return;
            }

            m_DataErrors[propertyName] = errors.Where(e => !string.IsNullOrWhiteSpace(e.Message)).ToList();
            RaiseErrorsChanged(propertyName);
        }

        protected void ClearAllErrors()
        {
            // The keys are snapshotted before the clear, so that ErrorsChanged can still be raised
            // once for every property that had errors.
            var propertyNames = m_DataErrors.Keys.ToList();
            m_DataErrors.Clear();
            foreach(var propertyName in propertyNames)
            {
                RaiseErrorsChanged(propertyName);
            }
        }

        private void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            // HasErrors and IsBlockingCommit are computed properties, so they are re-raised here
            // for bindings to refresh.
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(IsBlockingCommit));
        }

        /// <summary>
        /// Only adds errors when some are found; errors already stored for Name are not cleared
        /// here.
        /// </summary>
        public void Validate()
        {
            var candidateErrors = ValidateProperty(nameof(Name), Name);
            if(candidateErrors.Count > 0)
                SetErrors(nameof(Name), candidateErrors);
        }


        public bool ExpandAllowed
        {
            get => m_ExpandAllowed;
            set => ChangeProperty(ref m_ExpandAllowed, value);
        }
        /// <summary>
        /// Derived from Children, so OnChildrenCollectionChanged raises it whenever the collection
        /// changes.
        /// </summary>
        public bool IsExpandable => Children.Count > 0;
        public bool IsExpanded
        {
            get => m_IsExpanded;
            set => this.ChangeProperty(ref m_IsExpanded, value);
        }

        public string Name
        {
            get => m_Name;
            set => this.ChangeProperty(ref m_Name, value);
        }

        public bool IsNameEditable => WrappedItem.IsRootNode;

        /// <summary>
        /// Passes this row to FlatView.Add first, then recurses into the children only while this
        /// row is expanded, so collapsed branches contribute just their top row.
        /// </summary>
        public void AddSelfAndVisibleChildren(InstanceEditorView root)
        {
            root.FlatView.Add(this);
            if(IsExpanded && Children != null)
            {
                foreach(InstanceView child in Children)
                    child.AddSelfAndVisibleChildren(root);
            }
        }

        /// <summary>
        /// Mirrors AddSelfAndVisibleChildren, removing exactly the rows it would have added,
        /// provided IsExpanded has not changed in between.
        /// </summary>
        public void RemoveSelfAndVisibleChildren(InstanceEditorView root)
        {
            root.FlatView.Remove(this);
            if(IsExpanded && Children != null)
            {
                foreach(InstanceView child in Children)
                    child.RemoveSelfAndVisibleChildren(root);
            }
        }


        // <ITreeOrder>
        public IParentInfo<IViewModel> ParentInfo { get; }

        public int Depth
        {
            get
            {
                // Each level adds k_DepthStep to the parent's depth: a root is 0, its child 15, a
                // grandchild 30.
                if(ParentInfo.Parent is ITreeOrder<IViewModel> parent)
                    return parent.Depth + k_DepthStep;
                return 0;
            }
        }

        public int AbsoluteOrder => m_AbsoluteOrder;


        // </ITreeOrder>

        protected override void OnSelected()
        {
            // The row's lookup is attached to the editor's lookup only while the row is selected;
            // OnDeselected detaches it.
            var lookup = m_Lookup;
            if (lookup != null)
                EditorLookup?.AddChild(lookup);
        }

        protected override void OnDeselected()
        {
            var lookup = m_Lookup;
            if (lookup != null)
                EditorLookup?.RemoveChild(lookup);
        }



        /// <summary>
        /// Deleting and copying are allowed only for root rows, in the Default editing mode, in an
        /// editor that supports editing.
        /// </summary>
        public bool CanDelete() => ParentEditor.SupportsEditing && ModeManagerExtensions.IsCurrent(EditingModes.Default) &&
                                   WrappedItem.IsRootNode;

        public void Delete() => ParentEditor.Delete(this);

        public bool CanCopy() => ParentEditor.SupportsEditing && WrappedItem.IsRootNode && ModeManagerExtensions.IsCurrent(EditingModes.Default);

        /// <summary>
        /// Clones the model and then overlays the current view Name and clones of the editable
        /// parameter sets, so uncommitted edits to these go to the clipboard. TypeReference comes
        /// from the model clone.
        /// </summary>
        public IRalrovoSerializable Copy()
        {
            var clone = WrappedItem.Clone();
            clone.Name = Name;
            foreach(var parameters in m_ParametersEditable.Values)
                clone.SetParameters(parameters.Clone());
            return clone;
        }

        public bool CanPaste(IRalrovoSerializable o) => ParentEditor.SupportsEditing && ModeManagerExtensions.IsCurrent(EditingModes.Default) && o is InstanceModel;

        // <ICopyPaste> Forwarded to the owning dataset editor view.
        public void Paste(IRalrovoSerializable o)
        {
            InstanceEditorView editor = ParentEditor;
            // Fails with the payload's type name when the editor refuses the object.
            if (!editor.CanPaste(o))
                throw new InvalidOperationException(o.GetType().Name);
            editor.Paste(o);
        }

        public IViewModel GetCellView(object viewKey, System.Func<IViewModel> cellViewFactory)
        {
            if (m_CellViews == null)
                m_CellViews = new Dictionary<object, IViewModel>();
            // Cell views are cached per viewKey, so each row keeps one view per key for its
            // lifetime.
            return m_CellViews.GetCreate(viewKey, cellViewFactory);
        }


        public void Dispose()
        {
            DisposeHelpers.Cleanup(ref m_ParametersChangedSubscription);
            DisposeHelpers.Cleanup(ref m_PlatformChangedSubscription);
            // Takes the lookup and clears the field in one step, then detaches it from the
            // editor's lookup.
            LookupBase lookup = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookup != null)
                EditorLookup?.RemoveChild(lookup);
            // When each removal reaches OnChildrenCollectionChanged, the removed child is
            // disposed, so disposal cascades down the tree.
            while (Children.Count > 0)
                Children.RemoveAt(0);
            if (m_CellViews != null)
            {
                // Only cached cell views that implement IDisposable are disposed.
                foreach (var disposable in m_CellViews.Values.OfType<IDisposable>())
                    disposable.Dispose();
                m_CellViews.Clear();
                m_CellViews = null;
            }
        }

        /// <summary>
        /// Changes to TypeReference and Name mark the row changed. Name is revalidated on every
        /// change, and a null validation result clears its errors through SetErrors.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            switch(propertyName)
            {
                case nameof(TypeReference):
                    HasChange = true;
                    break;
                case nameof(Name):
                    var errors = ValidateProperty(propertyName, m_Name);
                    SetErrors(propertyName, errors);
                    HasChange = true;
                    break;
                case nameof(ActiveParameters):
                    // subscribe to the active parameters' changes only while they are active
                    DisposeHelpers.Cleanup(ref m_ParametersChangedSubscription);
                    m_ParametersChangedSubscription = ActiveParameters?.AddPropertyChangedHandler(_ => HasChange = true, string.Empty);
                    break;
                case nameof(IsExpanded):
                    OnExpansionToggled();
                    break;
            }
        }

        /// <summary>
        /// Children are removed from the end, and each removed row is disposed through
        /// OnChildrenCollectionChanged. Fresh child rows are then built from the model with the
        /// same context.
        /// </summary>
        private void PopulateChildrenFromNode(IEditorDeployContext context)
        {
            if (Children != null)
            {
                while (Children.Count > 0)
                    Children.RemoveAt(Children.Count - 1);
            }
            // Each row has a collection of its own: Children can be assigned only once, and a
            // reload may give children to a row that had none.
            if (Children == null)
                Children = new ObservableCollectionImpl<InstanceView>();
            foreach (InstanceModel child in WrappedItem.Children)
            {
                var childRow = new InstanceView(child, context);
                Children.Add(childRow);
            }
        }

        /// <summary>
        /// Only direct children are passed on; each of them adds or removes its own descendants
        /// according to its own IsExpanded.
        /// </summary>
        private void OnExpansionToggled()
        {
            InstanceEditorView editor = ParentEditor;
            if (IsExpanded)
            {
                foreach (InstanceView child in Children)
                {
                    child.AddSelfAndVisibleChildren(editor);
                }
            }
            else
            {
                foreach (InstanceView child in Children)
                {
                    child.RemoveSelfAndVisibleChildren(editor);
                }
            }
        }

        private void InitializeLookup()
        {
            m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);
            ContextsList.Add(this);
        }

        /// <summary>
        /// A null platform, or one for which the factory has no protocol, leaves ActiveParameters
        /// null. Otherwise the stored set for that protocol is reused, or a new one is created,
        /// stored and flagged as a change. The auto-property does not notify by itself, so the
        /// change is raised explicitly.
        /// </summary>
        private void OnPlatformChanged(DeployPlatform platform)
        {
            var protocol = InstanceParametersFactory.Instance.GetProtocol(platform);
            if(protocol == null)
            {
                ActiveParameters = null;
                RaisePropertyChanged(nameof(ActiveParameters));
                return;
            }

            if(m_ParametersEditable.TryGetValue(protocol.Name, out var parameters))
                ActiveParameters = parameters;
            else
            {
                var created    = InstanceParametersFactory.Instance.Create(protocol);
                m_ParametersEditable[protocol.Name] = created;
                ActiveParameters = created;
                HasChange = true;
            }
            RaisePropertyChanged(nameof(ActiveParameters));
        }

        protected override void OnChildrenCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            base.OnChildrenCollectionChanged(args);
            // Removed children are taken out of FlatView only when this row is expanded, because
            // only then were they shown. They are disposed either way.
            bool wasExpanded = IsExpanded;
            InstanceEditorView editor = ParentEditor;
            if (args.OldItems != null)
            {
                foreach (InstanceView removedChild in args.OldItems.OfType<InstanceView>())
                {
                    if(wasExpanded)
                        removedChild.RemoveSelfAndVisibleChildren(editor);
                    removedChild.Dispose();
                }
            }
            // Added children appear in FlatView only when this row is expanded.
            if (args.NewItems != null && IsExpanded)
            {
                foreach (InstanceView addedChild in args.NewItems.OfType<InstanceView>())
                    addedChild.AddSelfAndVisibleChildren(editor);
            }
            RaisePropertyChanged(nameof(IsExpandable));
        }

        /// <summary>Passes a new deploy context to the commissioning cell editors.</summary>
        internal void UpdateContext(Item target, DeployPlatform platform)
        {
            // If no cell view has been requested yet, there is nothing to update.
            if (m_CellViews == null)
                return;

            foreach(var cellView in m_CellViews.Values.OfType<CellEditors.ICommissioningValueView>())
                cellView.UpdateCommissioningContext(target, platform);
        }


    }
}
