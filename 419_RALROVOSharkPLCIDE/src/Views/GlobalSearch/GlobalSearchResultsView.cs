/*
 * Keeps a single, lazily created tool view that holds global search results and the user's
 * selection among them. SetNewSearchResults replaces the list and activates the view, and both a
 * solution-closed subscription and Dispose empty it. The constructor registers how each result is
 * wrapped in a GlobalSearchResultView and adds the view to the contexts list that menu predicates
 * inspect. It also binds ShowGlobalSearchResult to a handler that forwards the first selected
 * result to BaseCommands.ShowGlobalSearchResult. Each time the view gains focus, it adds its
 * lookup as a child of the UI context lookup.
 */
namespace RALROVO.SharkPLC.IDE.Views.GlobalSearch
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using Microsoft.Practices.Composite.Presentation.Events;

    using RALROVO.ApplicationModel;
    using RALROVO.ApplicationModel.Definitions.Commands;
    using RALROVO.ApplicationModel.Definitions.Events;
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.ApplicationModel.View;

    using RALROVO.Controls.Wpf;

    using RALROVO.Core.Collections;
    using RALROVO.Core.Extensions;
    using RALROVO.Core.Gettext;

    using RALROVO.SharkPLC.IDE.Definitions.Events;
    using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;

    // Command containing record used as <see cref="ICommand.Command"/> attribute parameter. 
    public static class GlobalSearchResultsViewCommands
    {
        /// <summary>
        /// Marked for MEF export. The view's command list binds it to a handler, and the results
        /// menu uses it for its Go to item.
        /// </summary>
        [Export]
        public static readonly RoutedCommand ShowGlobalSearchResult = new RoutedCommand("RALROVO.SharkPLC.IDE.Views.GlobalSearchResultsViewCommands.ShowGlobalSearchResult", typeof(GlobalSearchResultsViewCommands));
    }

    // View displaying global search results. NOTE: Due to instance sharing this type is exclusive.
    [ToolView]
    public class GlobalSearchResultsView : ModelCollectionViewModel<GlobalSearchResult, GlobalSearchResultView>, IToolView, IViewModel, IActivable, IHiddeable, IIdentification, ISelector<GlobalSearchResultView>, ICommandable, IGuiContextProvider, IFocusable, IDisposable
    {
        // Current instance access.
        public static GlobalSearchResultsView Current { get { if (m_Instance == null) new GlobalSearchResultsView(); return m_Instance; } }

        /// <summary>
        /// Assigned inside the private constructor rather than by Current, which only constructs
        /// the view and then reads this field. Once the field is set, every later Current call
        /// returns the same object.
        /// </summary>
        private static GlobalSearchResultsView m_Instance;

        /// <summary>
        /// Private, so Current is the way to obtain the view. The name passed to the base is the
        /// same key used below when registering the result view creator.
        /// </summary>
        private GlobalSearchResultsView() : base("globalSearchResultsView")
        {
            // The only instance allowed - store reference to a static member.
            m_GlobalSearchResult = new ObservableCollectionImpl<GlobalSearchResult>();
            // Both collections must exist before ModelCollection is bound and before a
            // solution-closed event can reach ClearSearchResults.
            m_SelectedItems = new ObservableCollectionImpl<GlobalSearchResultView>();

            // Register view creator.
            ViewsManager.RegisterView<GlobalSearchResult, GlobalSearchResultView>("globalSearchResultsView", x => new GlobalSearchResultView(x as GlobalSearchResult));

            // Adding self to the context list.
            ContextsList.Add(this);

            // Setting model bindings.
            ModelCollection = m_GlobalSearchResult;

            // Set only after the collections, the view registration and the context entry are in
            // place.
            m_Instance = this;

            m_SolutionClosedSubscription = SolutionEvents.SolutionClosedEvent.Subscribe(sol =>
            {
                // The solution argument is ignored, so closing any solution drops all results.
                // ThreadOption.UIThread makes this clearing run on the UI thread.
                ClearSearchResults();
            }, ThreadOption.UIThread);

            // Initialize command list.
            CommandList.AddRange(
                new RoutedCommandModel<object>(
                    GlobalSearchResultsViewCommands.ShowGlobalSearchResult,
                    x => BaseCommands.ShowGlobalSearchResult.InvokeIfCan(SelectedItems.First().WrappedItem),
                    x => SelectedItems.Count() == 1
                )
            );
        }

        // Observable-Collection holding search results. 
        private ObservableCollectionImpl<GlobalSearchResult> m_GlobalSearchResult;

        /// <summary>
        /// Backs both SelectedItems and SelectedItemsList. The SelectedItem setter appends to it
        /// rather than replacing the selection.
        /// </summary>
        private readonly ObservableCollectionImpl<GlobalSearchResultView> m_SelectedItems;

        /// <summary>
        /// The selection is emptied before the results, so no selected wrapper remains once its
        /// result is gone. Each collection is drained with RemoveAt(0) until its count reaches
        /// zero.
        /// </summary>
        private void ClearSearchResults()
        {
            while (m_SelectedItems.Count > 0)
            {
                m_SelectedItems.RemoveAt(0);
            }

            while (m_GlobalSearchResult.Count > 0)
            {
                m_GlobalSearchResult.RemoveAt(0);
            }
        }

        public void SetNewSearchResults(IEnumerable<GlobalSearchResult> results)
        {
            ClearSearchResults();
            // Nothing filters the input, so duplicate results are kept as separate entries.
            m_GlobalSearchResult.AddRange(results);

            // The view is marked active after every new search, even when the results are empty.
            IsActive = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // GetLookup(this, true) supplies the lookup for this view, and that lookup is attached
            // to the UI context lookup on every focus.
            GlobalContext.LookupManager.UIContextLookup.AddChild(GlobalContext.LookupManager.GetLookup(this, true));
        }

        /// <summary>
        /// Held so Dispose can end the subscription and the event stops calling ClearSearchResults
        /// on this view.
        /// </summary>
        IDisposable m_SolutionClosedSubscription;

        /// <summary>
        /// The subscription is disposed once and then nulled, so a second call only clears
        /// collections that are already empty. The static m_Instance still refers to this object
        /// afterwards.
        /// </summary>
        public void Dispose()
        {

            if (m_SolutionClosedSubscription != null)
            {
                m_SolutionClosedSubscription.Dispose();
                m_SolutionClosedSubscription = null;
            }

            ClearSearchResults();
        }

        #region IToolView implementation
        /// <summary>
        /// The view docks at the bottom by default and is offered in every mode the mode manager
        /// lists.
        /// </summary>
        public ToolViewDock DefaultDock { get { return ToolViewDock.Bottom; } }
        public IEnumerable<ModeIdentity> Modes { get { return GlobalContext.ModeManager.Modes; } }
        #endregion

        #region ISelector implementation
        // Name of the selector IView.
        public string Name { get { return GT._("Find Results"); } }

        // Icon of the selector IView.
        public BitmapSource Icon { get { return m_Icon ?? (m_Icon = BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/search_16_enabled.png")); } }
        /// <summary>
        /// Filled by BitmapCache.GetCreate on the first read of Icon and reused afterwards. If that
        /// call returns null, the lookup repeats on the next read.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource m_Icon;

        // Identifier of an IView.
        public string Id { get { return "FIND_RESULTS"; } }
        #endregion  

        // Gets first selected item or (if none) null instance.
        public object SelectedItem { set { SelectedItemsList.Add(value); } get { return SelectedItems.FirstOrDefault(); } }

        // Gets list of selected items.
        public IObservableEnumerable<GlobalSearchResultView> SelectedItems { get { return m_SelectedItems; } }

        // Gets list of selected items.
        public IObservableList<object> SelectedItemsList { get { return m_SelectedItems.AsObservableList<object>(false); } }
    }
}
