/*
 * View model for one variable node in the variable browser tree. It wraps a VariableModel and
 * builds child views only for structured items. When a node is expanded or collapsed, it adds or
 * removes that node's visible descendants in the owning VariableTreeView's FlatView, and it does
 * the same when the child collection changes. It tracks manual mode and comm error per controller,
 * either from an enable value's runtime info or from root-level flags models. Manual mode is
 * pushed down to children through ManualModesFromParent, and it can trigger a debounced refilter
 * on the tree view. Cached cell views receive runtime value and debug mode changes across the
 * whole created subtree.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Nt.Collections;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.Utility;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
  public class VariableView : TreeModelViewModelSlim<VariableModel, VariableModel>, ICellViewCache, IViewModel, IVariableView,
    IFlatViewItem<VariableView, VariableTreeView>, ITreeOrder<IViewModel>, IChild<IViewModel>, ITreeStructureFilterItem<IViewModel>,
    IParentInfo<IViewModel>, INotifyPropertyChanged, IAdapterAllocations, IPriorityDebugItem, IActivable, ISelectable,
    IGuiContextProvider, ICommandable, IPropertyDefinitionOverride, IEditableObject, IDeferredCommands, IDisposable
  {
    #region Static members

    /// <summary>
    /// Shared by every instance and incremented atomically once per construction, so each view gets
    /// a distinct, increasing AbsoluteOrder, starting at 1.
    /// </summary>
    private static int m_AbsoluteOrderCounter = 0;

    #endregion

    #region Fields

    /// <summary>
    /// Created on the first GetCellView call and null until then, which is why every loop over it
    /// checks for null first.
    /// </summary>
    private Dictionary<object, IViewModel> m_CellViews;

    internal LookupBase m_Lookup = null;
    /// <summary>
    /// Assigned through ParentSetter, which allows setting it once (or setting the same value
    /// again) but throws if a different parent is assigned later.
    /// </summary>
    private IViewModel m_Parent = null;

    /// <summary>
    /// Null until ResetValueModels runs; afterwards it is never null, and it holds entries only for
    /// root items (WrappedItem.Parent == null) without an enable value.
    /// </summary>
    private VariableViewFlagsModel[] m_VariableFlagsModels;
    /// <summary>
    /// The item's own manual-mode state, one entry per controller and rebuilt by ResetValueModels;
    /// the state inherited from ancestors is kept separately in m_ManualModesFromParent.
    /// </summary>
    private Dictionary<Item, bool> m_ManualModes = null;
    private bool m_ManualModesFromParent = false;

    private bool m_IsExpandable = false;
    private bool m_IsExpanded = false;
    /// <summary>
    /// Set only for structured items in OnChildrenCreated; it guards child propagation and the
    /// unsubscribe and dispose steps in Dispose.
    /// </summary>
    private bool m_ChildrenCreated = false;

    private IDisposable m_VariableFlagsModelsSubscriptions;

    private int m_AdapterAllocations;

    private TreeStructureFilterItemFlags m_TreeFilterFlags = new TreeStructureFilterItemFlags(false, false, false, -1);

    private readonly int m_AbsoluteOrder = Interlocked.Increment(ref m_AbsoluteOrderCounter);

    /// <summary>
    /// Visible-descendant counts above which FlatView notifications are deferred: more than 150 for
    /// removal, more than 200 for addition.
    /// </summary>
    private const int RemoveThreshold = 150;
    private const int AddThreshold = 200;

    #endregion

    #region ICellViewCache implementation

    /// <summary>
    /// Disposes the cached views that implement IDisposable; the dictionary itself is left as it
    /// is.
    /// </summary>
    private void CleanupCellViews()
    {
      if (m_CellViews != null)
      {
        foreach (var view in m_CellViews.Values)
        {
          if (view is IDisposable disposable)
            disposable.Dispose();
        }
      }
    }

    /// <summary>
    /// Creates the cache on first use, then hands the key and factory to the GetCreate extension.
    /// </summary>
    public IViewModel GetCellView(object viewKey, Func<IViewModel> factory)
    {
      if (m_CellViews == null)
        m_CellViews = new Dictionary<object, IViewModel>();
      return m_CellViews.GetCreate(viewKey, factory);
    }

    #endregion

    #region Internals

    /// <summary>
    /// Notifies this node's runtime-info cell views, then recurses into created children. Children
    /// are copied with ToList first, so the loop runs over a stable snapshot.
    /// </summary>
    internal void UpdateVariableRuntimeViews(Item controller, VariableValueNode node)
    {
      if (m_CellViews != null)
      {
        foreach (var view in m_CellViews.Values)
        {
          if (view is IVariableRuntimeInfoView vriView)
            vriView.OnVariableValueNodeChanged(controller, WrappedItem, node);
        }
      }

      if (HasChildrenCreated)
      {
        var children = Children.ToList();
        for (int i = 0; i < children.Count; i++)
          ((VariableView)children[i]).UpdateVariableRuntimeViews(controller, node);
      }
    }

    /// <summary>
    /// Same traversal as UpdateVariableRuntimeViews, forwarding a debug mode change to cell views
    /// that react to it.
    /// </summary>
    internal void OnDebugModeChanged(DebugMode mode, Item[] controllers)
    {
      if (m_CellViews != null)
      {
        foreach (var view in m_CellViews.Values)
        {
          if (view is IDebugModeSensitiveView dmView)
            dmView.OnDebugModeChanged(mode, controllers);
        }
      }

      if (HasChildrenCreated)
      {
        var children = Children.ToList();
        for (int i = 0; i < children.Count; i++)
        {
          var child = (VariableView)children[i];
          child.OnDebugModeChanged(mode, controllers);
        }
      }
    }

    public string Module => WrappedItem.ModuleName ?? string.Empty;

    /// <summary>
    /// Uses the variable's identifier when there is a Variable; otherwise falls back to the model's
    /// FieldName.
    /// </summary>
    public string Name
    {
      get
      {
        var variable = WrappedItem.Variable;
        if (variable != null)
          return variable.NameIdentifier.Value;
        return WrappedItem.FieldName;
      }
    }

    #region ~~ Namespace and Typename properties ~~

    public string Namespace
    {
      get
      {
        var variable = WrappedItem.Variable;
        if (variable == null)
          return string.Empty;
        else
          return variable.GetNamespacePlain();
      }
    }

    /// <summary>
    /// Returns "-" when the item has no type, so the column never shows an empty cell; FullTypename
    /// below does the same.
    /// </summary>
    public string Typename
    {
      get
      {
        var type = WrappedItem.Type;
        if (type != null)
          return type.GetNamePlain();
        else
          return "-";
      }
    }

    public string FullTypename
    {
      get
      {
        var type = WrappedItem.Type;
        if (type != null)
          return type.GetFullNamePlain();
        else
          return "-";
      }
    }

    #endregion

    /// <summary>
    /// Null unless the item's Variable is a Variable instance; the kind is shown in its localized
    /// form.
    /// </summary>
    public string FieldType
    {
      get
      {
        var variable = WrappedItem.Variable as Variable;
        if (variable == null)
          return null;
        else
          return variable.VarKind.GetLocalized();
      }
    }

    public bool Retain
    {
      get
      {
        var variable = WrappedItem.Variable as Variable;
        return variable != null && variable.VarPersistency == Variable.Persistency.Retain;
      }
    }

    public bool ManualModesFromParent
    {
      get { return m_ManualModesFromParent; }
      // Turning inheritance on always pushes true to created children. Turning it off pushes false
      // only when this node has no own manual mode for any controller, so children stay in manual
      // mode while this node still is. ManualMode is raised too because its getter depends on this
      // value.
      set
      {
        if (value != m_ManualModesFromParent)
        {
          m_ManualModesFromParent = value;

          if (HasChildrenCreated)
          {
            if (value || m_ManualModes == null || !m_ManualModes.Any(x => x.Value))
              SetManualModeToChildren(value);
          }

          RaisePropertyChanged(nameof(ManualModesFromParent));
          RaisePropertyChanged(nameof(ManualMode));
        }
      }
    }

    public bool ManualMode
    {
      // Reading this property the first time builds the per-controller models lazily. The result
      // is true when the mode is inherited or when any controller entry is true.
      get
      {
        if (m_VariableFlagsModels == null)
          ResetValueModels();

        if (ManualModesFromParent)
          return true;

        if (m_ManualModes != null)
          return m_ManualModes.Any(x => x.Value);
        return false;
      }
    }

    public bool CommError
    {
      // Also initializes lazily; true if any controller's flags model carries CommError, and false
      // when the array is empty.
      get
      {
        if (m_VariableFlagsModels == null)
          ResetValueModels();

        var vms = m_VariableFlagsModels;
        for (int i = 0; i < vms.Length; i++)
        {
          var vm = vms[i];

          if (vm.Flags.HasFlag(VariableFlags.CommError))
            return true;
        }

        return false;
      }
    }


    /// <summary>
    /// Stores each adapter allocation as one bit of an int, addressed by index.
    /// </summary>
    void IAdapterAllocations.Set(int index, bool value)
    {
      BitFlags.Set(ref m_AdapterAllocations, index, value);
    }

    bool IAdapterAllocations.Get(int index)
    {
      return BitFlags.Get(m_AdapterAllocations, index);
    }

    IViewModel IParentInfo<IViewModel>.Parent => m_Parent;

    object IParentInfo<IViewModel>.ParentSetter
    {
      set
      {
        if (m_Parent != null && m_Parent != value)
          throw new InvalidOperationException();

        ChangeProperty(ref m_Parent, (IViewModel)value, nameof(IParentInfo<IViewModel>.ParentSetter));
      }
    }

    internal VariableTreeView Parent => this.GetPredecessor<VariableTreeView>();

    /// <summary>
    /// Creates the lookup lazily. CompareExchange publishes only the first instance, and only the
    /// thread that wins stores WrappedItem under "ISelectable". A losing thread drops its own
    /// lookup and returns the stored one.
    /// </summary>
    internal virtual LookupBase Lookup
    {
      get
      {
        var result = m_Lookup;
        if (result == null)
        {
          result = GlobalContext.LookupManager.GetLookup(this, true);
          var old = Interlocked.CompareExchange(ref m_Lookup, result, null);
          if (old == null)
            result.SetValue("ISelectable", WrappedItem);
          else
            result = old;
        }
        return result;
      }
    }

    internal bool HasChildrenCreated => m_ChildrenCreated;

    #endregion


    #region Constructor
    /// <summary>
    /// Passes the tree-view key and the model to the base, then registers this view, the model and
    /// the variable reference (when present) as read-only contexts.
    /// </summary>
    public VariableView(VariableModel model)
      : base("VARIABLE_TREE_VIEW", model)
    {
      InitializeContexts();
    }

    #endregion

    #region Commands business

    /// <summary>
    /// Walks up the chain only while each node inherits from its parent, and returns true at the
    /// first node whose entry for this controller is true. Example: a child that inherits, under a
    /// parent with controller A true, gives true for A and false for any controller with no true
    /// entry in the chain.
    /// </summary>
    public bool GetManualModeState(Item controller)
    {
      if (controller == null)
        return false;

      VariableView current = this;
      do
      {
        if (current.m_ManualModes is { } values && values.TryGetValue(controller, out bool value))
        {
          if (value)
            return true;
        }

        current = current.m_ManualModesFromParent ? current.ParentInfo.Parent as VariableView : (VariableView)null;
      }
      while (current != null);

      return false;
    }

    /// <summary>
    /// Matches the controller by reference. Unlike CommError it does not initialize the models, so
    /// it returns false before ResetValueModels has run or when no model matches.
    /// </summary>
    public bool GetCommErrorState(Item controller)
    {
      if (controller == null)
        return false;

      var flags = m_VariableFlagsModels;
      if (flags != null)
      {
        for (int i = 0; i < flags.Length; i++)
        {
          var vm = flags[i];

          if (ReferenceEquals(vm.Controller, controller))
            return vm.Flags.HasFlag(VariableFlags.CommError);
        }
      }

      return false;
    }

    /// <summary>
    /// Discards the previous subscriptions and state, then rebuilds per controller. With an enable
    /// value, a controller is in manual mode when its runtime value is present and false. A root
    /// item without one reads ManualMode and CommError from its flags model. Other items end up
    /// with no entries and an empty flags array.
    /// </summary>
    internal void ResetValueModels(Item[] controllers = null)
    {
      m_VariableFlagsModels = null;
      m_VariableFlagsModelsSubscriptions?.Dispose();

      List<VariableViewFlagsModel> flagModels = null;

      m_ManualModes?.Clear();
      if (m_ManualModes == null)
        m_ManualModes = new Dictionary<Item, bool>();

      if (VariableModel.TryGetEnValue(WrappedItem, out var enModel) || WrappedItem.Parent == null)
      {
        // Without an explicit list, the current controllers are taken from the global lookup.
        if (controllers == null)
          controllers = GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>().ToArray();

        var subscriptions = new List<IDisposable>();

        foreach (var controller in controllers)
        {
          // Every entry starts false; Dictionary.Add throws if the same controller appears twice
          // in the array.
          m_ManualModes.Add(controller, false);

          if (enModel != null)
          {
            var rtinfo = RuntimeInfoManager.Current.Get(controller, enModel);
            if (rtinfo != null)
            {
              // The initial state is applied before subscribing. Because the entry was just added
              // as false, SetManualMode acts only when the state is true.
              if (rtinfo.Value != null && !ValueHelpers.BoolProperty.Get(rtinfo))
                SetManualMode(controller, true);

              subscriptions.Add(rtinfo.AddPropertyChangedHandler(vm =>
              {
                var newState = vm.Value != null && !ValueHelpers.BoolProperty.Get(vm);
                SetManualMode(controller, newState);
              }, "Value"));
            }
          }
          else if (WrappedItem.Parent == null)
          {
            var flagsModel = VariableFlagsModel.GetCreate(WrappedItem, controller);
            if (flagsModel != null)
            {
              if (flagModels == null)
                flagModels = new List<VariableViewFlagsModel>();
              flagModels.Add(new VariableViewFlagsModel(controller, flagsModel));

              // Captured separately per controller, so CommError is raised only when this
              // controller's flag actually flips; the XOR is true only when the old and new states
              // differ.
              bool hadCommError = flagsModel.HasFlag(VariableFlags.CommError);
              subscriptions.Add(flagsModel.AddPropertyChangedHandler(vm =>
              {
                bool newManualState = vm.HasFlag(VariableFlags.ManualMode);
                bool newCommErrorState = vm.HasFlag(VariableFlags.CommError);

                if (hadCommError ^ newCommErrorState)
                {
                  RaisePropertyChanged(nameof(CommError));
                  hadCommError = newCommErrorState;
                }

                SetManualMode(controller, newManualState);
              }, "Value"));
            }
          }
        }

        // All handlers are combined into one disposable, which is released on the next reset or in
        // Dispose.
        m_VariableFlagsModelsSubscriptions = CompoundDisposable.Create(subscriptions);
      }
      else
      {
        m_VariableFlagsModelsSubscriptions = null;
      }

      // An empty array rather than null marks the models as initialized, so ManualMode and
      // CommError do not rebuild them on every read.
      m_VariableFlagsModels = flagModels != null ? flagModels.ToArray() : Array.Empty<VariableViewFlagsModel>();
    }

    /// <summary>
    /// Does nothing if the state is unchanged. Otherwise it pushes the effective state (inherited
    /// or any own entry) to created children. If the tree view filters by manual mode for this
    /// controller, it bumps the root view's change counter and asks for a debounced refilter.
    /// </summary>
    private void SetManualMode(Item controller, bool value)
    {
      if (m_ManualModes[controller] != value)
      {
        m_ManualModes[controller] = value;

        if (HasChildrenCreated)
          SetManualModeToChildren(m_ManualModesFromParent || m_ManualModes.Any(x => x.Value));

        RaisePropertyChanged(nameof(ManualMode));

        var parent = Parent;
        if (parent != null && parent.IsManualModeFilterActiveForController(controller))
        {
          IncrementRootChangeCounter();
          parent.RequestRefilterDebounced();
        }
      }
    }

    /// <summary>
    /// Climbs to the topmost VariableView ancestor and increments its change counter, which is
    /// stored as a short.
    /// </summary>
    private void IncrementRootChangeCounter()
    {
      var rootView = this;
      while (rootView.ParentInfo?.Parent is VariableView parentView)
        rootView = parentView;

      short counter = (short)rootView.GetFlag_ChangeCounter();
      counter++;
      rootView.SetFlag_ChangeCounter(counter);
    }

    private void SetManualModeToChildren(bool value)
    {
      var children = Children.ToList();
      for (int i = 0; i < children.Count; i++)
        ((VariableView)children[i]).ManualModesFromParent = value;
    }

    #endregion


    /// <summary>
    /// Rebuilds the models for the new controller set, then notifies both derived properties, since
    /// either may have changed.
    /// </summary>
    internal void ControllersChangedHandler(Item[] controllers)
    {
      ResetValueModels(controllers);
      RaisePropertyChanged(nameof(ManualMode));
      RaisePropertyChanged(nameof(CommError));
    }

    /// <summary>
    /// Non-structured items have no children. For structured ones, the model's children are exposed
    /// as a bindable, VariableModel-only observable list bound to the UI context. m_IsExpandable is
    /// set here without raising a change notification.
    /// </summary>
    protected override IEnumerable<VariableModel> GetChildrenSource()
    {
      if (!WrappedItem.IsStructured)
      {
        m_IsExpandable = false;
        return null;
      }
      else
      {
        m_IsExpandable = true;
        return WrappedItem.Children.AsBindable().OfType<VariableModel>().AsObservableListCurrentContext(GlobalContext.UIContext);
      }
    }

    /// <summary>
    /// Children created after an earlier propagation would miss it, so the current manual mode is
    /// pushed to them now.
    /// </summary>
    protected override void OnChildrenCreated()
    {
      if (!WrappedItem.IsStructured)
        return;

      m_ChildrenCreated = true;

      Children.CollectionChanged += OnChildrenCollectionChanged;

      if (ManualMode)
        SetManualModeToChildren(true);
    }

    /// <summary>
    /// New items inherit manual mode whether or not this node is expanded. FlatView is mirrored
    /// only when the node is attached to a tree view and expanded. Each added or removed item is
    /// wrapped in its own deferral context. A Reset clears stale entries and collapses the node.
    /// </summary>
    private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      var parent = Parent;
      if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
      {
        if (e.NewItems != null && this.ManualMode)
        {
          for (int i = 0; i < e.NewItems.Count; i++)
            ((VariableView)e.NewItems[i]).ManualModesFromParent = true;
        }
      }

      if (parent != null && IsExpanded)
      {
        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
        {
          if (e.NewItems != null)
          {
            for (int i = 0; i < e.NewItems.Count; i++)
            {
              using var context = ((VariableView)e.NewItems[i]).CreateAddContext();
              ((VariableView)e.NewItems[i]).AddSelfAndVisibleChildren(Parent);
            }
          }
        }

        if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
        {
          if (e.OldItems != null)
          {
            for (int i = 0; i < e.OldItems.Count; i++)
            {
              using var context = ((VariableView)e.OldItems[i]).CreateRemoveContext();
              ((VariableView)e.OldItems[i]).RemoveSelfAndVisibleChildren(parent);
            }
          }
        }

        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
          Parent.RemoveZombies();
          IsExpanded = false;
        }
      }
    }

    #region Commands

    private void InitializeContexts()
    {
      var variable = WrappedItem.Variable;
      if (variable != null)
        InitReadOnlyContexts(new object[] { this, WrappedItem, variable.GetRef() });
      else
        InitReadOnlyContexts(new object[] { this, WrappedItem });
    }

    #region ~~ IMDIContextCommandsDefiner ~~

    /// <summary>
    /// Starts with the definition's assigned commands that can be attached as routed commands. It
    /// then adds Find, which runs a case-sensitive, whole-word, solution-wide search for the
    /// variable name and is enabled only when there is a Variable. It also adds array-segment
    /// expansion, which is enabled only for the segment role and refreshes IsExpandable afterwards,
    /// and CopyName.
    /// </summary>
    public IEnumerable<ICommand> GenerateCommands()
    {
      var result = new List<ICommand>(16);
      var commands = DefinitionManager.Current.GetDefinition(WrappedItem).AssignedCommands.Select(x=>x.GetCommandInstance(WrappedItem)).OfType<IRoutedCommandAttacheable>();
      result.AddRange(commands);

      result.AddRangeOfType(new RoutedCommandModel<object>(BaseCommands.Find,
        _ => BaseCommands.GlobalSearch.InvokeIfCan(
          new GlobalSearchInfo { Text = WrappedItem.Variable?.GetNamePlain(), MatchCase = true, WholeWord = true, Scope = GlobalSearchInfo.ScopeType.Solution, RegularExpression = string.Empty }),
        _ => WrappedItem.Variable != null)
      );

      result.AddRangeOfType(new RoutedCommandModel<object>(VariableBrowserCommands.ExpandVariableArraySegment,
        param => { VariableManager.Current.TryExpand(WrappedItem); IsExpandable = WrappedItem.IsStructured; },
              param => WrappedItem.Role is VariableModel.ArraySegmentRole)
      );

      result.AddRangeOfType(new RoutedCommandModel<object>(VariableBrowserCommands.ExpandVariableArraySegment,
        param => { VariableManager.Current.TryExpand(WrappedItem); IsExpandable = WrappedItem.IsStructured; },
              param => WrappedItem.Role is VariableModel.ArraySegmentRole)
      );

      result.AddRangeOfType(new RoutedCommandModel<object>(VariableBrowserCommands.CopyName,
        param => { if (Name != null) ClipboardHelpers.SetText(Name); },
        param => Name != null)
      );

      return result;
    }

    #endregion

    /// <summary>
    /// An empty property name means that every property changed, so the three derived display
    /// properties are raised. An IsStructured change updates IsExpandable and refreshes the
    /// children only on a false-to-true transition. All other names are forwarded unchanged.
    /// </summary>
    protected override void OnWrappedItemPropertyChanged(string propertyName)
    {
      if (propertyName == string.Empty)
      {
        RaisePropertyChanged(nameof(Typename));
        RaisePropertyChanged(nameof(Name));
        RaisePropertyChanged(nameof(Retain));
      }
      else if (propertyName == nameof(VariableModel.IsStructured))
      {
        bool old = IsExpandable;
        IsExpandable = WrappedItem.IsStructured;
        if (!old && this.IsExpandable)
          RefreshChildren();
      }
      else
      {
        base.RaisePropertyChanged(propertyName);
      }
    }


    /// <summary>
    /// Selecting or deselecting a node refreshes the tree view's selection context tracker.
    /// </summary>
    protected override void OnSelected()
    {
      Parent?.SelectionContextTracker.Update();
    }

    protected override void OnDeselected()
    {
      Parent?.SelectionContextTracker.Update();
    }
    #endregion

    #region Predecessor implementation

    public IParentInfo<IViewModel> ParentInfo => this;

    #endregion

    #region ISectionItemOrder implementation

    /// <summary>
    /// Each level adds 15 to the parent's depth, for example a parent at 30 gives 45. If the parent
    /// is not an ITreeOrder, the null propagates and the result is 0.
    /// </summary>
    public int Depth => (ParentInfo.Parent as ITreeOrder<IViewModel>)?.Depth + 15 ?? default;

    public int AbsoluteOrder => m_AbsoluteOrder;

    #endregion

    public bool ExpandAllowed { get; set; }

    public bool IsExpandable
    {
      get { return m_IsExpandable; }
      private set { base.DoPropertyChange(ref m_IsExpandable, nameof(IsExpandable), value); }
    }

    /// <summary>
    /// Records the user-expand flag first. If the array-segment command can run, it runs instead,
    /// and m_IsExpanded is left unchanged. When attached, expanding sets the flag before adding
    /// children so AddVisibleChildren sees the node as expanded. Collapsing removes the children
    /// while the node is still marked expanded, then clears the flag.
    /// </summary>
    public bool IsExpanded
    {
      get
      {
        return m_IsExpanded;
      }
      set
      {
        if (value != m_IsExpanded)
        {
          this.SetFlag_ExpandByUser(value);

          if (VariableBrowserCommands.ExpandVariableArraySegment.CanInvoke(null))
          {
            VariableBrowserCommands.ExpandVariableArraySegment.Invoke(null);
          }
          else
          {
            if (Parent == null)
            {
              base.DoPropertyChange(ref m_IsExpanded, nameof(IsExpanded), value);
            }
            else
            {
              if (value)
              {
                base.DoPropertyChange(ref m_IsExpanded, nameof(IsExpanded), value);

                using (this.CreateAddContext())
                {
                  this.AddVisibleChildren(Parent);
                }
              }
              else
              {
                using (this.CreateRemoveContext())
                {
                  this.RemoveVisibleChildren(Parent);
                }

                base.DoPropertyChange(ref m_IsExpanded, nameof(IsExpanded), value);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The threshold check counts only descendants of expanded nodes. Above the threshold, FlatView
    /// notifications are deferred until the returned context is disposed; otherwise a no-op
    /// disposable is returned.
    /// </summary>
    public IDisposable CreateAddContext()
    {
      int visibleChildrenCount = 0;
      if (CheckVisibleThreshold(ref visibleChildrenCount, AddThreshold))
        return ((ObservableCollectionEx<VariableView>)Parent.FlatView).DeferNotifications();

      return DefaultDisposable.Instance;
    }

    public IDisposable CreateRemoveContext()
    {
      int visibleChildrenCount = 0;
      if (CheckVisibleThreshold(ref visibleChildrenCount, RemoveThreshold))
        return ((ObservableCollectionEx<VariableView>)Parent.FlatView).DeferNotifications();

      return DefaultDisposable.Instance;
    }

    /// <summary>
    /// Adds up children depth-first and stops early once the running count passes the threshold.
    /// Example with threshold 200: 150 children plus 60 under one expanded child gives 210, so the
    /// result is true. A collapsed node adds 0.
    /// </summary>
    private bool CheckVisibleThreshold(ref int counter, int threshold)
    {
      if (IsExpanded)
      {
        var children = Children.ToList();

        counter += children.Count;
        if (counter > threshold)
          return true;

        for (int i = 0; i < children.Count; i++)
        {
          var child = (VariableView)children[i];
          if (child.CheckVisibleThreshold(ref counter, threshold))
            break;
        }
      }

      return counter > threshold;
    }

    /// <summary>
    /// True only when every VariableView ancestor up to the VariableTreeView is expanded. The chain
    /// must reach a VariableTreeView, because a null ancestor would be dereferenced.
    /// </summary>
    private bool IsExpandedToRoot()
    {
      var ancestor = ParentInfo.Parent;
      while (!(ancestor is VariableTreeView))
      {
        if ((ancestor as VariableView).IsExpanded == false)
          return false;

        ancestor = (ancestor as VariableView).ParentInfo.Parent;
      }

      return true;
    }

    /// <summary>
    /// Nodes hidden under a collapsed ancestor are skipped entirely, together with their subtree.
    /// </summary>
    public void AddSelfAndVisibleChildren(VariableTreeView root)
    {
      if (!IsExpandedToRoot())
        return;

      root.FlatView.Add(this);
      AddVisibleChildren(root);
    }

    private void AddVisibleChildren(VariableTreeView root)
    {
      if (IsExpanded)
      {
        foreach (VariableView child in Children)
          child.AddSelfAndVisibleChildren(root);
      }
    }

    void IFlatViewItem<VariableView, VariableTreeView>.RemoveSelfAndVisibleChildren(VariableTreeView root)
    {
      RemoveSelfAndVisibleChildren(root);
    }

    /// <summary>
    /// Searches from the previousIndex hint onward and, if that fails, in the range before it.
    /// Removing an item shifts later items down, so a descendant usually sits exactly at the
    /// returned index. Example: a parent removed at 10 leaves its first child at 10. If the node is
    /// not found, it still removes its visible children using the old hint and returns -1.
    /// </summary>
    public int RemoveSelfAndVisibleChildren(VariableTreeView root, int previousIndex = -1)
    {
      int index;

      if (previousIndex == -1)
        index = root.FlatView.IndexOf(this);
      else
      {
        index = root.FlatView.IndexOf(this, previousIndex);
        if (index == -1)
          index = root.FlatView.IndexOf(this, 0, previousIndex);
      }

      if (index == -1)
      {
        // We can't find the element but all the subsequent items may be present
        RemoveVisibleChildren(root, previousIndex);
      }
      else
      {
        root.FlatView.RemoveAt(index);

        RemoveVisibleChildren(root, index);
      }

      return index;
    }

    /// <summary>
    /// Each child's returned index becomes the hint for the next sibling; when a child is not found
    /// (-1), the next sibling falls back to the parent's index.
    /// </summary>
    private void RemoveVisibleChildren(VariableTreeView root, int parentIndex = -1)
    {
      if (this.IsExpanded)
      {
        int childIndex = -1;
        foreach (VariableView child in this.Children)
        {
          childIndex = child.RemoveSelfAndVisibleChildren(root, childIndex != -1 ? childIndex : parentIndex);
        }
      }
    }

    /// <summary>
    /// The adapter allocations property returns the view itself, which holds those bits; every
    /// other property is read from the model.
    /// </summary>
    public object Get(PropertyDefinitionBase prop)
    {
      if (prop.Equals(ViewToViewModelAdapter.AdapterAllocations))
        return this;
      return prop.Get(WrappedItem);
    }

    public bool HasDefaultValue(PropertyDefinitionBase prop)
    {
      return prop.HasDefaultValue(WrappedItem);
    }

    public bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
    {
      return prop.TryGetNonDefaultValue(WrappedItem, out value);
    }

    /// <summary>
    /// Name and Note are always treated as defined, whatever the model says.
    /// </summary>
    public bool IsDefinedFor(PropertyDefinitionBase prop)
    {
      if (prop == ItemProperties.NameProperty || prop == ItemProperties.NoteProperty || prop.IsDefinedFor(WrappedItem))
        return true;
      else
        return false;
    }

    public void Refresh()
    {
    }

    public void Set(PropertyDefinitionBase prop, object value)
    {
      prop.Set(WrappedItem, value);
    }

    /// <summary>
    /// Restores the ExpandByUser value read before the IsExpanded setter runs, so a programmatic
    /// expansion does not keep whatever that setter records there.
    /// </summary>
    public void SetIsExpandedInternal(bool isExpanded)
    {
      bool expanByUser = m_TreeFilterFlags.ExpandByUser;

      this.IsExpanded = isExpanded;

      m_TreeFilterFlags.ExpandByUser = expanByUser;
    }

    TreeStructureFilterItemFlags ITreeStructureFilterItem<IViewModel>.Flags { get => m_TreeFilterFlags; set => m_TreeFilterFlags = value; }

    #region IEditableObject implementation

    public void BeginEdit()
    {
    }

    public void EndEdit()
    {
    }

    public void CancelEdit()
    {
    }

    #endregion


    #region IDisposable implementation

    /// <summary>
    /// Detaches from the model and the child collection, releases the runtime subscriptions, and
    /// disposes created children recursively.
    /// </summary>
    public virtual void Dispose()
    {
      CleanupCellViews();

      WrappedItem.PropertyChanged -= OnWrappedItemPropertyChangedHandler;

      if (m_ChildrenCreated)
        Children.CollectionChanged -= OnChildrenCollectionChanged;

      m_VariableFlagsModelsSubscriptions?.Dispose();
      m_VariableFlagsModelsSubscriptions = null;

      if (m_ChildrenCreated)
      {
        foreach (var child in Children)
        {
          if (child is IDisposable disposable)
            disposable.Dispose();
        }
      }
    }

    #endregion

    #region Direct /weak event subscription impelementation

    /// <summary>
    /// Subscribes directly and returns null, so the base class receives no disposable; Dispose
    /// removes this handler itself.
    /// </summary>
    protected override IDisposable SubscribeToWrappedItem(VariableModel value)
    {
      value.PropertyChanged += OnWrappedItemPropertyChangedHandler;
      return null;
    }

    private void OnWrappedItemPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
    {
      OnWrappedItemPropertyChanged(e.PropertyName);
    }

    #endregion

    public VariableModel VariableModel => WrappedItem;
  }
}
