/*
 * Backs an editor for an HMI user dataset, pairing a type editor and an instance editor over the
 * dataset's type and instance nodes and combining their change, error and commit state. The
 * internal constructor opens a read-only editor pinned to a device and to the first deploy
 * platform that accepts it. The public constructor opens an editable one that restores the last
 * target and platform from the parent item and writes them back whenever they change. Lookup and
 * commands are set up first, then deploy registration, then the editors, and subscriptions last
 * because they attach handlers to those editors. Commit writes pending instance edits back,
 * composes the dataset, reloads both editors and reports diagnostics to the results view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.IDE.Definitions.Lookup;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Console;
using RALROVO.SharkPLC.IDE.Views.Utility;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor
{
  public sealed class HmiUserDatasetEditorView
          : ModelViewModel<HmiUserDataset>, IEditorView, IDeployPlatformSensitiveEditor
  {
    /// <summary>
    /// Attaches m_Lookup on focus or activation and detaches it on deactivation; the editable
    /// constructor uses the UI-context singleton, the read-only one takes it as a parameter.
    /// </summary>
    private readonly ILookupPropagator m_LookupPropagator;
    private LookupBase m_Lookup;
    /// <summary>
    /// Holds the two handlers that keep at most one of TypeEditor and InstanceEditor active.
    /// </summary>
    private IDisposable m_ActiveEditorTracker;
    /// <summary>
    /// Set only for editable views, because RegisterDeployPlatformEditor returns before assigning
    /// it when SupportsEditing is false.
    /// </summary>
    private IDisposable m_DeployContextTracker;
    private IDisposable m_Subscriptions;
    private bool m_IsVerticalLayout;
    private System.Windows.Media.Imaging.BitmapSource m_Icon;

    /// <summary>
    /// Assigned by RegisterDeployPlatformEditor and cleared to null by
    /// UnregisterDeployPlatformEditor during Dispose.
    /// </summary>
    public IEditorDeployContext DeployContext { get; private set; }

    /// <summary>
    ///   Represents the view of the HmiUserDatasetEditor.
    /// </summary>
    internal HmiUserDatasetEditorView(Item device, HmiUserDataset document,
                              ILookupPropagator lookupPropagator)
            : base("editor", document)
    {
      IsVerticalLayout   = true;
      m_LookupPropagator = lookupPropagator;
      ParentInfo         = new ParentInfo { Parent = WrappedItem.ParentItem };
      // Must be set before RegisterDeployPlatformEditor runs, since false makes it skip persisting
      // the platform and target.
      SupportsEditing    = false;

      InitializeLookup();
      InitializeCommands();

      EditorRegistrationParameters CreateParameters()
      {
        // Takes the first platform registered for this editor type whose TargetFilter accepts the
        // device; if none does, construction fails after lookup and commands are already set up.
        var platform = DeployPlatformsManager.Current.GetPlatformsForEditor(typeof(HmiUserDatasetEditorView))
                                             .FirstOrDefault(dp => dp.TargetFilter(device));

        if (platform == null)
          throw new ArgumentException("No deploy platforms support device: " + device.GetName(), nameof(device));

        // The target stays editable while the platform is fixed to the one found above.
        return new EditorRegistrationParameters(this,
                                                ResolutionBehaviour.UseDefault,
                                                isTargetEditable: true,
                                                isPlatformEditable: false, //deploy platform is also not editable if we open HMI User Dataset
                                                device,
                                                platform.Key);
      }

      RegisterDeployPlatformEditor(CreateParameters());

      // The editors must exist before InitializeSubscriptions, which attaches handlers to them.
      InitializeEditors();
      InitializeSubscriptions();
    }

    /// <summary> Creates an editor view for the data collection. </summary>
    /// <param name="document"> The document item that wraps the data collection. </param>
    public HmiUserDatasetEditorView([NotNull] HmiUserDataset document)
            : base("editor", document)
    {
      if (document == null)
        throw new ArgumentNullException(nameof(document));

      IsVerticalLayout     = true;
      m_LookupPropagator   = UIContextLookupPropagator.Instance;
      ParentInfo           = new ParentInfo {Parent = document.ParentItem};
      SupportsEditing      = true;

      InitializeLookup();
      InitializeCommands();

      EditorRegistrationParameters CreateParameters()
      {
        // The stored target is a reference resolved through Element, so a missing reference yields
        // a null target.
        var lastTarget        = HmiUserDatasetItemProperties.LastDeployTarget.Get(WrappedItem.ParentItem)?.Element;
        var lastPlatformKey   = HmiUserDatasetItemProperties.LastDeployPlatformKey.Get(WrappedItem.ParentItem);

        return new EditorRegistrationParameters(this, ResolutionBehaviour.UseDefault,
                                                isTargetEditable: true,
                                                isPlatformEditable: true, lastTarget, lastPlatformKey);
      }

      RegisterDeployPlatformEditor(CreateParameters());

      InitializeEditors();
      InitializeSubscriptions();
    }

    /// <summary>
    /// Raises change notification through ChangeProperty; both constructors start with true.
    /// </summary>
    public bool IsVerticalLayout
    {
      get { return m_IsVerticalLayout; }
      set { ChangeProperty(ref m_IsVerticalLayout, value, nameof(IsVerticalLayout)); }
    }

    public TypeEditorView TypeEditor     { get; private set; }

    public InstanceEditorView InstanceEditor { get; private set; }

    public TypeNodeSelector TypeSelector { get; private set; }

    /// <summary>
    /// Registers with the deploy platforms manager, then for editable views mirrors the active
    /// platform key and target into the parent item's properties.
    /// </summary>
    void RegisterDeployPlatformEditor(EditorRegistrationParameters parameters)
    {
      DeployContext = DeployPlatformsManager.Current.RegisterEditor(parameters);

      if (!SupportsEditing)
        return;

      void OnPlatfomChanged(IEditorDeployContext context)
      {
        var key = context.ActivePlatform?.Platform?.Key;

        HmiUserDatasetItemProperties.LastDeployPlatformKey.Set(WrappedItem.ParentItem, key);
      }

      void OnTargetChanged(IEditorDeployContext context)
      {
        var target = context.ActiveTarget?.GetRef();

        HmiUserDatasetItemProperties.LastDeployTarget.Set(WrappedItem.ParentItem, target);
      }

      IDisposable platformTracker = null;
      if (parameters.IsPlatformEditable)
      {
        // Runs once immediately so the stored value matches the context at once, then again on
        // every change of the property.
        OnPlatfomChanged(DeployContext);
        platformTracker = DeployContext.AddPropertyChangedHandler(OnPlatfomChanged, nameof(DeployContext.ActivePlatform));
      }

      IDisposable targetTracker = null;
      // Both constructors pass isTargetEditable true, so for editable views the target is always
      // tracked.
      if (parameters.IsTargetEditable)
      {
        OnTargetChanged(DeployContext);
        targetTracker = DeployContext.AddPropertyChangedHandler(OnTargetChanged, nameof(DeployContext.ActiveTarget));
      }

      m_DeployContextTracker = CompoundDisposable.Create(platformTracker, targetTracker);
    }

    void UnregisterDeployPlatformEditor()
    {
      DeployPlatformsManager.Current.DeregisterEditor(this);
      DeployContext = null;
    }

    public System.Windows.Media.Imaging.BitmapSource Icon
    {
      get
      {
        // Loaded on first access and then served from m_Icon.
        return m_Icon ?? (m_Icon = BitmapCache.GetCreate(
                                  new Uri("pack://application:,,,/RALROVO.SharkPLC.IDE.Hmi.Base;component/Resources/Images/dataPointTable_16_enabled.png"),
                                  BitmapCachingOptions.None, true));
      }
    }

    public bool SupportsEditing {get;}

    public IParentInfo<object> ParentInfo { get; private set; }

    public string Name
    {
      get { return ItemProperties.NameProperty.Get(WrappedItem.ParentItem); }
    }

    /// <summary>
    /// A null editor, before InitializeEditors or after Dispose, counts as having no change; the
    /// same holds for HasErrors.
    /// </summary>
    public bool HasChange
    {
      get
      {
        return (TypeEditor?.HasChange == true)
               || (InstanceEditor?.HasChange == true);
      }
    }

    public bool HasErrors
    {
      get
      {
        return TypeEditor?.HasErrors == true
               || InstanceEditor?.HasErrors == true;
      }
    }

    public bool CanCommit
    {
      get
      {
        // Needs both editors to allow commit, so a null editor makes this false.
        return TypeEditor?.CanCommit == true
               && InstanceEditor?.CanCommit == true;
      }
    }

    public bool IsCommunicationAllowed
    {
      get
      {
        // Communication is allowed only when the stored dataset has no errors and neither editor
        // holds uncommitted edits.
        return !WrappedItem.HasErrors
               && !HasChange;
      }
    }

    void InitializeLookup()
    {
      // One lookup per view, created as a CompositeLookup on first request; it exposes the dataset
      // under "ActiveDocument".
      m_Lookup = GlobalContext.LookupManager
                     .GetLookup(this, _ => new CompositeLookup());

      m_Lookup.SetValue("ActiveDocument", WrappedItem);

      ContextsList.AddRange(this);
    }

    void InitializeCommands()
    {
      CommandList.AddRange(
              new RoutedCommandModel<object>(
                      command: HmiUserDatasetEditorCommands.CommitChanges,
                      executeHandler: _ =>
                                  {
                                    // Old results are cleared first so the results view shows only
                                    // this commit's diagnostics.
                                    ClearResultsView();

                                    ComposeDataset(ResultsViewDiagnosticSink.Instance);

                                    ResultsView resultsView;
                                    // The results view is brought forward only when composing left
                                    // diagnostics on the dataset.
                                    if (WrappedItem.Diagnostics.Count > 0
                                        && TryFindResultsView(out resultsView))
                                    {
                                      TryActivateResultsView(resultsView);
                                    }
                                  },
                      canExecuteHandler: _ => SupportsEditing && HasChange && CanCommit
              ),

              new RoutedCommandModel<object>(
                      command: HmiUserDatasetEditorCommands.DiscardChanges,
                      executeHandler: _ =>
                                  {
                                    // Reloads both editors from the dataset's stored nodes, which
                                    // drops unsaved edits; HasChange is then raised by hand so
                                    // bindings and command states refresh.
                                    TypeEditor.PopulateNodes(WrappedItem.TypeNodes);
                                    InstanceEditor.PopulateInstances(WrappedItem.InstanceNodes);

                                    RaisePropertyChanged(nameof(HasChange));
                                  },
                      canExecuteHandler: _ => SupportsEditing && HasChange
              ),

              new RoutedCommandModel<object>(
                      command: HmiUserDatasetEditorCommands.DisplayDiagnostics,
                      executeHandler: _ =>
                                  {
                                    ResultsView resultsView;
                                    // Without a results view nothing happens, not even clearing.
                                    if (!TryFindResultsView(out resultsView))
                                      return;

                                    ClearResultsView();

                                    var sink = ResultsViewDiagnosticSink.Instance;
                                    // Replays the diagnostics already stored on the dataset rather
                                    // than composing again.
                                    foreach (var diagnostic in WrappedItem.Diagnostics)
                                    {
                                      sink.Report(diagnostic);
                                    }

                                    TryActivateResultsView(resultsView);
                                  },
                      canExecuteHandler: _ => EditingModes.Default.IsCurrent()
              )
      );
    }

    void InitializeEditors()
    {
      TypeEditor     = new TypeEditorView(this, WrappedItem.TypeNodes);
      InstanceEditor = new InstanceEditorView(this, WrappedItem.InstanceNodes);
      // The selector accepts every node and also offers native types.
      TypeSelector   = SelectorViewFactoryHmi.CreateTypeNode(TypeEditor, _ => true, includeNativeTypes: true);
    }

    //Create subscription to listen to property changes or modifications.
    void InitializeSubscriptions()
    {
      // Re-raises the editors' HasChange, HasErrors and CanCommit notifications as this view's
      // own, so bindings and the commands' canExecute see the combined values.
      m_Subscriptions = CompoundDisposable.Create(
              // Solution Explorer is notified on name change.
              WrappedItem.ParentItem.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(Name)),
                                                               ItemProperties.NameProperty.Name),

              TypeEditor.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(HasChange)), nameof(HasChange)),
              TypeEditor.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(HasErrors)), nameof(HasErrors)),
              TypeEditor.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(CanCommit)), nameof(CanCommit)),

              InstanceEditor.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(HasChange)), nameof(HasChange)),
              InstanceEditor.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(HasErrors)), nameof(HasErrors)),
              InstanceEditor.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(CanCommit)), nameof(CanCommit)));

      // Activating one editor deactivates the other; the IsActive check keeps the resulting false
      // notification from cascading back.
      m_ActiveEditorTracker = CompoundDisposable.Create(
              TypeEditor.AddPropertyChangedHandler(editor =>
                                                   {
                                                     if (editor.IsActive)
                                                       InstanceEditor.IsActive = false;
                                                   }, nameof(IsActive)),
              InstanceEditor.AddPropertyChangedHandler(editor =>
                                                       {
                                                         if (editor.IsActive)
                                                           TypeEditor.IsActive = false;
                                                       }, nameof(IsActive)));
    }

    static bool TryFindResultsView(out ResultsView view)
    {
      // Looks only in the "Anchorables" region and takes the first ResultsView found there.
      view = GlobalContext.RegionManager.Regions["Anchorables"].Views
                          .OfType<ResultsView>()
                          .FirstOrDefault();

      return view != null;
    }

    static void TryActivateResultsView([NotNull] ResultsView resultsView)
    {
      if (resultsView == null)
        return;

      // A visible view has IsActive toggled so activation is raised again even when it is already
      // active.
      if (resultsView.IsVisible)
      {
        // Resolve tick issue
        resultsView.IsActive = false;
        resultsView.IsActive = true;
      }
      else
      {
        // A hidden view is posted to the UI context, so it is shown and activated later on the UI
        // thread.
        GlobalContext.UIContext.Post(_ => // Marshal to UI thread
                                     {
                                       // During discard event, control is not visible.
                                       if (!resultsView.IsVisible)
                                         resultsView.IsVisible = true;

                                       resultsView.IsActive = true;
                                     });
      }
    }

    void ComposeDataset(IDiagnosticSink sink)
    {
      // Instances are gathered through WrappedItem below, so each child must first write its edits
      // into its node; types are instead rebuilt with MakeNode.
      foreach (var instance in InstanceEditor.Children)
      {
        instance.CommitToNode();
      }

      var types     = TypeEditor.Children.Select(c => c.MakeNode()).ToList();
      var instances = InstanceEditor.Children.Select(c => c.WrappedItem).ToList();

      // Compose reports problems to the sink; both editors are then reloaded from the dataset's
      // resulting nodes so they show the composed state.
      WrappedItem.Compose(types, instances, sink);

      TypeEditor.PopulateNodes(WrappedItem.TypeNodes);
      InstanceEditor.PopulateInstances(WrappedItem.InstanceNodes);

      RaisePropertyChanged(nameof(HasChange));
    }

	  static void ClearResultsView()
	  {
		  // Publishes one clear event for each of the three tags.
		  SolutionEvents.ClearResultItemsEvent.Publish(SharkIdeInfTraceTags.Information);
		  SolutionEvents.ClearResultItemsEvent.Publish(SharkIdeInfTraceTags.Warnings);
		  SolutionEvents.ClearResultItemsEvent.Publish(SharkIdeInfTraceTags.Errors);
	  }

	  public void Dispose()
    {
      // Handlers are released before the editors are disposed and set to null, after which
      // HasChange and HasErrors read false.
      DisposeHelpers.Cleanup(ref m_Subscriptions, ref m_ActiveEditorTracker, ref m_DeployContextTracker);

      UnregisterDeployPlatformEditor();

      if (TypeEditor != null)
      {
        TypeEditor.Dispose();
        TypeEditor = null;
      }

      if (InstanceEditor != null)
      {
        InstanceEditor.Dispose();
        InstanceEditor = null;
      }
    }

    protected override void OnFocused()
    {
      // The field is copied to a local and null-checked before attaching; the same attach runs on
      // activation, and deactivation detaches it.
      var lookup = m_Lookup;
      if (lookup != null)
        m_LookupPropagator.Attach(lookup);
    }

    protected override void OnActivated()
    {
      var lookup = m_Lookup;
      if (lookup != null)
        m_LookupPropagator.Attach(lookup);
    }

    protected override void OnDeactivated()
    {
      var lookup = m_Lookup;
      if (lookup != null)
        m_LookupPropagator.Detach(lookup);
    }
  }
}
