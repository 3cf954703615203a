/*
 * Provides the view model for the list of types in a dataset editor. Each TypeNode is wrapped in a
 * TypeNodeView child, and a flat entry list and a name index are kept in step with that child
 * collection. Change, error and commit state are reported upward to the parent editor. The
 * parent's dataset rebuilds the children through a property-changed subscription on TypeNodes, and
 * a guard flag keeps that rebuild from counting as an edit. Types are added through the add
 * command or by paste, and their names are checked for uniqueness against the index. Companion
 * static classes declare the three grid columns and the context and ribbon menu entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Events;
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
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;

using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor.CellEditors;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
  #region Type editor

  /// <summary>
  /// Children are the top-level type rows, while FlatView also holds the visible nested entries
  /// that each child adds for itself.
  /// </summary>
  public sealed class TypeEditorView
    : ListViewModelBase<TypeNodeView>,
      IFlatListView<ITypeEditorEntryView>,
      IChild<HmiUserDatasetEditorView>,
      ILocallyCommandable,
      ICopyPaste,
      IEntryScopeProvider<ITypeEditorEntryView>,
      IDisposable
  {
    public const string k_DataGridSessionKey = "TypeEditor";
    /// <summary>
    /// Separate keys for the delayed filter and sort refreshes queued by the handlers below.
    /// </summary>
    private const string k_DelayedActionFilterKey = "TypeEditor_Refresh_Filter";
    private const string k_DelayedActionSortKey = "TypeEditor_Refresh_Sort";

    public TypeEditorView(
      HmiUserDatasetEditorView parent,
      IEnumerable<TypeNode> nodes = null
    )
        : base(false)
    {
      // ParentInfo must be set before PopulateNodes, because each new TypeNodeView reads
      // SupportsEditing, which goes through ParentInfo.Parent.
      ParentInfo = new ParentInfo<HmiUserDatasetEditorView> { Parent = parent };
      Children = new ObservableCollectionEx<TypeNodeView>();
      m_FlatView = new ObservableCollectionEx<ITypeEditorEntryView>();
      m_NameIndex = new NameIndex<ITypeEditorEntryView>();

      InitializeLookup();
      InitializeCommands();

      PopulateNodes(nodes);

      // With no dataset, no subscription is made. Otherwise, every change of TypeNodes rebuilds
      // the whole child list. The subscription is released in Dispose.
      m_DatasetSubscription = Dataset?.AddPropertyChangedHandler(
        dataset => PopulateNodes(dataset.TypeNodes),
        nameof(Dataset.TypeNodes)
      );
    }


    public IParentInfo<HmiUserDatasetEditorView> ParentInfo { get; }
    public SortBase CurrentSort { get; private set; }
    public FilterBase CurrentFilter { get; private set; }
    public SortUnion UserSort { get; private set; }
    /// <summary>
    /// True when the child collection was changed outside a rebuild, or when any child reports its
    /// own change.
    /// </summary>
    public bool HasChange => m_HasCollectionChange || Children.Any(c => c.HasChange);
    public bool HasErrors => Children.Any(c => c.HasErrors);
    /// <summary>
    /// False as soon as any child carries a commit-blocking state.
    /// </summary>
    public bool CanCommit => !Children.Any(c => c.IsBlockingCommit);
    public IObservableList<ITypeEditorEntryView> FlatView => m_FlatView;
    /// <summary>
    /// Resolved on every access by walking the predecessor chain, so it is null when no editor view
    /// lies above this one.
    /// </summary>
    public HmiUserDataset Dataset => this.GetPredecessor<HmiUserDatasetEditorView>()?.WrappedItem;
    public bool SupportsEditing => ParentInfo.Parent.SupportsEditing;

    /// <summary>
    /// Replaces all children with fresh views of the given nodes and keeps the expansion of
    /// top-level rows by name. Afterwards HasChange reflects only later edits.
    /// </summary>
    public void PopulateNodes(IEnumerable<TypeNode> nodes)
    {
      // Re-entrancy guard: a TypeNodes change raised during a rebuild returns here instead of
      // nesting another rebuild.
      if ( m_IsResettingNodes )
        return;

      m_IsResettingNodes = true;
      // The rebuilt list mirrors the dataset, so any earlier collection edit no longer counts as a
      // change.
      m_HasCollectionChange = false;

      // The flag is cleared on dispose, so it is reset even if building a view throws.
      using ( new ActionDisposable(() => m_IsResettingNodes = false) )
      {
        // Captured before removal and matched by name afterwards. For example, if "Motor" was
        // expanded and the new nodes again contain an expandable "Motor", that row opens again.
        var expansionState = GetExpansionState();

        // Each RemoveAt reaches OnChildrenCollectionChanged with its old item, so the name index
        // and the flat view drop that entry.
        while ( Children.Count > 0 )
          Children.RemoveAt(0);

        // A null sequence is treated as empty and leaves the editor with no rows.
        foreach ( var elem in (nodes ?? Enumerable.Empty<TypeNode>()).Select(node => new TypeNodeView(node, SupportsEditing)) )
          Children.Add(elem);

        RestoreExpansionState(expansionState);
      }
    }

    /// <summary>
    /// Subscriptions go first so a dataset change cannot rebuild during teardown. Children are then
    /// removed so each is deregistered, and the name index is disposed last because deregistration
    /// still uses it.
    /// </summary>
    public void Dispose()
    {
      DisposeHelpers.Cleanup(ref m_DataGridSession,
        ref m_DatasetSubscription);

      while ( Children.Count > 0 )
        Children.RemoveAt(0);

      DisposeHelpers.Cleanup(ref m_NameIndex);
    }

    public IDisposable DeferNotifications() => m_FlatView.DeferNotifications();
    public void Delete(TypeNodeView view) => Children.Remove(view);

    #region Copy, Paste

    /// <summary>
    /// Copying is not offered: CanCopy returns false and Copy throws.
    /// </summary>
    public IRalrovoSerializable Copy() => throw new System.InvalidOperationException();
    public bool CanCopy() => false;

    public void Paste(IRalrovoSerializable o)
    {
      if ( !CanPaste(o) )
        throw new System.InvalidOperationException("Invalid paste");

      // Pasted types always get an editable view. Adding it registers its name, and validating
      // straight after flags a name that clashes with an existing type.
      var newNode = new TypeNodeView((TypeNode)o, supportsEditing: true);
      Children.Add(newNode);
      newNode.Validate();
    }

    /// <summary>
    /// Paste needs an editable editor, a TypeNode payload and the default editing mode.
    /// </summary>
    public bool CanPaste(IRalrovoSerializable o) =>
          SupportsEditing &&
          o is TypeNode &&
          EditingModes.Default.IsCurrent();

    #endregion

    #region Event Handlers

    protected override void OnChildrenCollectionChanged(
      NotifyCollectionChangedEventArgs args
    )
    {
      // Added items come from ResetAddedItems when the arguments are the extended type, else from
      // NewItems, else from an empty sequence. This way a reset that carries items still registers
      // them.
      IEnumerable<ITypeEditorEntryView> added =
        (args as NotifyCollectionChangedEventArgsEx)?.ResetAddedItems?.OfType<ITypeEditorEntryView>()
        ?? (args.NewItems?.OfType<ITypeEditorEntryView>())
        ?? Enumerable.Empty<ITypeEditorEntryView>();

      foreach ( var elem in added )
      {
        // Gives the entry this editor as its scope, so that its name validation can reach
        // ValidateInScope.
        elem.ParentInfo.ParentSetter = this;
        // The index receives CreateChildSubscription as a factory for the per-entry change
        // forwarding.
        m_NameIndex.Register(elem, CreateChildSubscription);
        elem.AddSelfAndVisibleChildren(this);
      }

      if ( args.OldItems != null )
      {
        foreach ( var elem in args.OldItems.OfType<ITypeEditorEntryView>() )
        {
          m_NameIndex.Deregister(elem);
          elem.RemoveSelfAndVisibleChildren(this);
        }
      }

      // A reset with nothing added means the list was emptied wholesale, so the whole index is
      // cleared.
      if ( args.Action == NotifyCollectionChangedAction.Reset &&
           !added.Any() )
      {
        m_NameIndex.Clear();
      }

      // Changes made by PopulateNodes are not edits. Any other add, remove or reset marks the
      // editor changed.
      if ( !m_IsResettingNodes )
      {
        m_HasCollectionChange = true;
        RaisePropertyChanged(nameof(HasChange));
      }
    }

    /// <summary>
    /// Forwards a child's HasChange, and also its HasErrors. CanCommit is raised together with
    /// HasErrors, since both are recomputed from the children.
    /// </summary>
    private IDisposable CreateChildSubscription(ITypeEditorEntryView item) =>
      item.AddPropertyChangedHandler(
        (_, propertyName) =>
        {
          if ( propertyName == nameof(HasChange) )
          {
            RaisePropertyChanged(nameof(HasChange));
          }
          else if ( propertyName == nameof(HasErrors) )
          {
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(CanCommit));
          }
        },
        nameof(HasChange),
        nameof(HasErrors)
      );


    /// <summary>
    /// The editor's lookup joins the parent's lookup on focus or activation and leaves it on
    /// deactivation.
    /// </summary>
    protected override void OnFocused() => ParentInfo.Lookup()?.AddChild(m_Lookup);
    protected override void OnActivated() => ParentInfo.Lookup()?.AddChild(m_Lookup);
    protected override void OnDeactivated() => ParentInfo.Lookup()?.RemoveChild(m_Lookup);

    /// <summary>
    /// Pairs a null key with the argument as an entry view. An argument that is not an
    /// ITypeEditorEntryView gives a null view.
    /// </summary>
    private static System.Tuple<object, IViewModel> TranslateItem(object arg) =>
      System.Tuple.Create<object, IViewModel>(null, arg as ITypeEditorEntryView);

    /// <summary>
    /// Cancellation of the refresh is ignored so the caller is not interrupted, and so is a
    /// refresh refused while a row is being added or edited.
    /// </summary>
    private void IssueViewCollRefresh()
    {
      try
      {
        ((System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(Children)).Refresh();
      }
      catch ( System.OperationCanceledException )
      {
      }
      catch ( System.InvalidOperationException )
      {
      }
    }

    /// <summary>
    /// With the setting on, a filter change refreshes the view at once. Otherwise the refresh is
    /// queued under the filter key with a delay of 200.
    /// </summary>
    private void OnCurrentFilterPropertyChanged(object sender, object args)
    {
      if ( SettingsService.Current.Settings.UserCommitContainFilters )
      {
        IssueViewCollRefresh();
      }
      else
      {
        DelayedAction.Add(k_DelayedActionFilterKey,
          200, () => IssueViewCollRefresh());
      }
    }

    /// <summary>
    /// Sort changes are always queued under their own key with a delay of 200.
    /// </summary>
    private void OnCurrentSortPropertyChanged(object sender, object args) =>
      DelayedAction.Add(k_DelayedActionSortKey,
        200, () => IssueViewCollRefresh());
    #endregion

    #region IEntryScopeProvider

    /// <summary>
    /// Only Name is checked. Any other property, or a name not used by another entry, yields an
    /// empty list.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<ValidationError> ValidateInScope(
      ITypeEditorEntryView child,
      string propertyName,
      object candidateValue
    )
    {
      if ( propertyName == nameof(ITypeEditorEntryView.Name) )
      {
        // A null or non-string candidate is checked as the empty string. If two types try the name
        // "Pump", the second gets a blocking "not unique" error.
        var candidateName = (candidateValue as string) ?? string.Empty;
        if ( m_NameIndex.IsNameTakenByOther(child, candidateName) )
        {
          return new[]
          {
            new ValidationError
            {
              IsBlockingCommit = true,
              Message = GT._("Type name is not unique"),
            },
          };
        }
      }

      return System.Array.Empty<ValidationError>();
    }
    #endregion

    #region Commands and Lookup

    private void InitializeLookup()
    {
      // Gets this view's lookup, building a CompositeLookup when none exists. The editor also
      // enters its own context list so context-based menus can see it.
      m_Lookup = GlobalContext.LookupManager.GetLookup(
        this,
        _ => new CompositeLookup(),
        true
      );
      ContextsList.Add(this);
    }

    private void InitializeCommands()
    {
      CommandList.AddRange(

        // Add type

        new RoutedCommandModel<object>(
          HmiUserDatasetEditorCommands.AddRootEntry,
          _ =>
          {
            // The add command appends a new empty type and validates it at once. It is enabled
            // only while editable and in the default editing mode.
            var newNode = new TypeNodeView();
            Children.Add(newNode);
            newNode.Validate();
          },
          _ => SupportsEditing && EditingModes.Default.IsCurrent()
        )
      );
    }

    #endregion

    #region private methods

    public static int AbsoluteOrderCounter = 0;
    public static int DepthStep = 15;

    /// <summary>
    /// Collects the names of expanded top-level rows. Rows sharing a name count once.
    /// </summary>
    private HashSet<string> GetExpansionState() =>
      Children.Where(x => x.IsExpanded)
        .Select(x => x.Name)
        .ToHashSet();

    /// <summary>
    /// Only rows that are expandable and whose name is in the set are opened. Other rows keep
    /// whatever state their constructor gave them.
    /// </summary>
    public void RestoreExpansionState(HashSet<string> expansions)
    {
      foreach ( var node in Children )
      {
        if ( node.IsExpandable && expansions.Contains(node.Name) )
        {
          node.IsExpanded = true;
        }
      }
    }

    #endregion

    #region Nested types, constants and fields

    /// <summary>
    /// Holds every top-level entry plus the visible nested entries each one adds through
    /// AddSelfAndVisibleChildren.
    /// </summary>
    private readonly ObservableCollectionEx<ITypeEditorEntryView> m_FlatView;

    private System.IDisposable m_DatasetSubscription;
    private LookupBase m_Lookup;
    private DataGridSession m_DataGridSession;

    /// <summary>
    /// Set only by collection changes that happen outside PopulateNodes.
    /// </summary>
    private bool m_HasCollectionChange;
    private bool m_IsResettingNodes;
    private NameIndex<ITypeEditorEntryView> m_NameIndex;

    #endregion
  }

  /// <summary>
  /// Declares the Name, Type and Kind grid columns, with priorities 100, 200 and 300, for the type
  /// editor.
  /// </summary>
  internal static class TypeEditorDataGridRules
  {
    internal const string DGKey_Name = "TypeEditorColumn_Name";
    internal const string DGKey_Type = "TypeEditorColumn_Type";
    internal const string DGKey_Kind = "TypeEditorColumn_Kind";

    private static System.Collections.Generic.IEnumerable<SimpleDataGridColumnRules> GenerateRules(object target)
    {
      // A target that is not a TypeEditorView gets no columns.
      var editor = target as TypeEditorView;
      if ( editor == null )
      {
        return Enumerable.Empty<SimpleDataGridColumnRules>();
      }
      return new SimpleDataGridColumnRules[]
      {
        new ResourceColumnDataGridRules(DGKey_Name)
        {
          Priority = 100,
          ComparisonKey = DGKey_Name,
          HeaderGenerator = () => GT._("Name"),
          WriteabilityPredicate =
            () => editor.SupportsEditing && EditingModes.Default.IsCurrent(),
          UseCellViewCache = true,
          CellViewGenerator =
            (_, view) => new CellEditors.NameView((ITypeEditorEntryView)view),
          Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent),
        },

        new ResourceColumnDataGridRules(DGKey_Type)
        {
          Priority = 200,
          ComparisonKey = DGKey_Type,
          HeaderGenerator = () => GT._("Type"),
          WriteabilityPredicate =
            () => editor.SupportsEditing && EditingModes.Default.IsCurrent(),
          UseCellViewCache = true,
          CellViewGenerator =
            (_, view) => CellEditors.TypeViewFactory.Create((ITypeEditorEntryView)view),
          Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent),
        },

        new ResourceColumnDataGridRules(DGKey_Kind)
        {
          Priority = 300,
          ComparisonKey = DGKey_Kind,
          HeaderGenerator = () => GT._("Kind"),
          WriteabilityPredicate =
            () => editor.SupportsEditing && EditingModes.Default.IsCurrent(),
          UseCellViewCache = true,
          CellViewGenerator =
            (_, view) => CellEditors.KindViewFactory.Create((ITypeEditorEntryView)view),
          Sensitivity = BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent),
        }
      };
    }

    /// <summary>
    /// Turns an event into a function that subscribes a parameterless action on the publisher's
    /// thread and returns the subscription as a disposable.
    /// </summary>
    private static System.Func<System.Action, System.IDisposable> BuildEventSubscription<T>(
      RALROVO.ApplicationModel.Infrastructure.EventDefinition<T> @event) =>
      action => @event.Subscribe(
        _ => action(),
        Microsoft.Practices.Composite.Presentation.Events.ThreadOption
          .PublisherThread
      );

    /// <summary>
    /// The attributes register these rules as a definition for TypeEditorView.
    /// </summary>
    [ItemDefinition]
    [Definition(typeof(TypeEditorView))]
    internal static IDefinitionChunk s_Rules = new EnumeratedSimpleDataGridRulesGenerator
    {
      Rules = GenerateRules,
    };
  }

  internal static class TypeEditorView_Menu
  {
    /// <summary>
    /// Context-menu entry under the shared add-entry folder that runs the root-entry add command,
    /// shown with the TypeEditorPresent predicate.
    /// </summary>
    [Menu(MenuType = MenuType.ContextContextMenu)]
    internal static readonly MenuPartDefinition s_Context_Specific_AddType =
      MenuPart.Define(
          MenuPath.Create(
            HmiUserDatasetEditorView_Menu.CM_Specific_AddEntryFolder,
            "1 AddType"
          ),
          null,
          HmiUserDatasetEditorCommands.AddRootEntry,
          GT._("Add New Type"),
          HmiUserDatasetEditorView_Menu.TypeEditorPresent
        );

    [Menu(MenuType = MenuType.ContextContextMenu)]
    internal static readonly MenuPartDefinition s_Context_Specific_AddPart =
      MenuPart.Define(
          MenuPath.Create(
            HmiUserDatasetEditorView_Menu.CM_Specific_AddEntryFolder,
            "2 AddPart"
          ),
          null,
          HmiUserDatasetEditorCommands.AddPartEntry,
          GT._("Add New Part"),
          HmiUserDatasetEditorView_Menu.TypeEditorPresent
        );

    /// <summary>
    /// The communication ribbon group applies when any context extends
    /// IDeployPlatformSensitiveEditor, or when any context is the commissioning editing mode.
    /// </summary>
    [Menu(MenuType = MenuType.RibbonMenu)]
    internal static readonly MenuPartDefinition s_Ribbon_Communication =
      MenuPart.Define(
          HmiUserDatasetEditorView_Menu.RM_DatasetEditor_Communication,
          GT._("Comm"),
          string.Empty,
          null,
          false,
          false,
          MenuPredicateExtensions.Any(
              PredicateSources.Contexts,
              Extends<IDeployPlatformSensitiveEditor>.Any)
            | MenuPredicateExtensions.Any(
              PredicateSources.AllContexts,
              c => c.Equals(EditingModes.HmiCommissioning)
            )
        );

    /// <summary>
    /// Start applies in the default mode and Stop in the commissioning mode, so at most one of the
    /// two applies at a time.
    /// </summary>
    [Menu(MenuType = MenuType.RibbonMenu)]
    internal static readonly MenuPartDefinition s_Ribbon_StartCommunication_MenuItem =
      MenuPart.Define(
          MenuPath.Create(
            HmiUserDatasetEditorView_Menu.RM_DatasetEditor_Communication,
            "01StartCommunication"
          ),
          null,
          HmiCommissioningCommands.StartCommunication,
          name: GT._("Start communication"),
          hint: GT._("Start communication"),
          iconName: "communicationStart",
          MenuPredicateExtensions.Any(
            PredicateSources.AllContexts,
            c => c.Equals(EditingModes.Default)
          )
        );

    [Menu(MenuType = MenuType.RibbonMenu)]
    internal static readonly MenuPartDefinition s_Ribbon_StopCommunication_MenuItem =
      MenuPart.Define(
          MenuPath.Create(
            HmiUserDatasetEditorView_Menu.RM_DatasetEditor_Communication,
            "01StopCommunication"
          ),
          null,
          HmiCommissioningCommands.StopCommunication,
          name: GT._("Stop communication"),
          hint: GT._("Stop communication"),
          iconName: "communicationStop",
          MenuPredicateExtensions.Any(
            PredicateSources.AllContexts,
            c => c.Equals(EditingModes.HmiCommissioning)
          )
        );
  }
  #endregion
}
