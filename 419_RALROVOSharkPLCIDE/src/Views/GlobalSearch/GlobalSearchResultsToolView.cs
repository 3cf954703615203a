/*
 * Tool view model that lists global search results as view wrappers and lets the user jump to one.
 * The private constructor registers the factory that turns each GlobalSearchResult into a
 * GlobalSearchResultView under the view key. It also records the instance as Current and wires up
 * the go-to command and a solution-closed subscription. SetNewSearchResults replaces the list
 * through that factory, and closing the solution or calling Dispose empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.Core.Gettext;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;


namespace RALROVO.SharkPLC.IDE.Views.GlobalSearch;


[ToolView]
public class GlobalSearchResultsToolView : ViewModelBase, IToolView, ISelector<GlobalSearchResultView>, IDisposable
{
    public const string GlobalSearchResultsTool_ViewKey = "GlobalSearchResultsTool_ViewKey";
    /// <summary>
    /// Set by the constructor, so Current refers to the most recently constructed instance.
    /// </summary>
    private static GlobalSearchResultsToolView m_Current;

    private System.Windows.Media.Imaging.BitmapSource m_Icon;
    private IDisposable m_SolutionClosedSubscription;

    public static GlobalSearchResultsToolView Current => m_Current;

    public ObservableCollectionEx<GlobalSearchResultView> Items => m_Items;
    private readonly ObservableCollectionEx<GlobalSearchResultView> m_Items = new ObservableCollectionEx<GlobalSearchResultView>();

    public ToolViewDock DefaultDock => ToolViewDock.Right;
    public IEnumerable<ModeIdentity> Modes => GlobalContext.ModeManager.Modes;
    public string Name => GT._("Find Results");
    /// <summary>
    /// Loaded from the resource on first access, then served from m_Icon.
    /// </summary>
    public BitmapSource Icon => m_Icon ?? (m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/search_16_enabled.png"));
    public string Id => "FIND_RESULTS";
    public IObservableEnumerable<GlobalSearchResultView>? SelectedItems => m_SelectedItems;
    public object? SelectedItem
    {
        get => SelectedItems.FirstOrDefault();
        // Adds the value to the selection without removing items that are already selected.
        set => SelectedItemsList.Add(value);
    }
    public IObservableList<object>? SelectedItemsList => m_SelectedItems.AsObservableList<object>();
    private readonly ObservableCollectionEx<GlobalSearchResultView> m_SelectedItems = new();



    private GlobalSearchResultsToolView()
    {
        // SetNewSearchResults looks views up by this key, so this registration must happen before
        // any results are set.
        ViewsManager.RegisterView<GlobalSearchResult, GlobalSearchResultView>(GlobalSearchResultsTool_ViewKey, model => new GlobalSearchResultView(model as GlobalSearchResult));

        m_Current = this;
        ContextsList.Add(this);
     
        // The go-to command is enabled only while exactly one result is selected. It passes that
        // result's wrapped item to the shared ShowGlobalSearchResult command.
        CommandList.AddRange(
            new ICommand[]
            {
                    new RoutedCommandModel<object>(
                            GlobalSearchResultsToolViewCommands.ShowGlobalSearchResultsToolView,
                            x => RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.ShowGlobalSearchResult.InvokeIfCan(SelectedItems?.First()?.WrappedItem),
                            x => SelectedItems.Count() == 1
                        )
            });

        // The clearing handler is dispatched on the UI thread.
        m_SolutionClosedSubscription = SolutionEvents.SolutionClosedEvent.Subscribe(
            _ => ClearSearchResults(),
            Microsoft.Practices.Composite.Presentation.Events.ThreadOption.UIThread);
    }


    private void ClearSearchResults()
    {
        m_SelectedItems.Clear();
        Items.Clear();
    }


    public void SetNewSearchResults(IEnumerable<GlobalSearchResult>? searchResults)
    {
        // Old results and the selection are dropped first. A null argument therefore leaves the
        // list empty but still activates the view.
        ClearSearchResults();

        var searchResutlViews = searchResults?.Select(
            searchResult => (GlobalSearchResultView)ViewsManager.GetView(GlobalSearchResultsTool_ViewKey, searchResult)).ToArray();

        if (searchResutlViews != null)
        {
            Items.AddRange(searchResutlViews);
        }

        IsActive = true;
    }


    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override void OnFocused()
    {
        // Adds this view's lookup to the UI context lookup each time the view gains focus.
        GlobalContext.LookupManager.UIContextLookup.AddChild(GlobalContext.LookupManager.GetLookup(this));
    }


    public void Dispose()
    {
        // Nulling the field makes a second Dispose skip the unsubscribe.
        m_SolutionClosedSubscription?.Dispose();
        m_SolutionClosedSubscription = null;
        ClearSearchResults();
    }
}
