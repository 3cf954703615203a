/*
 * Keeps a list of build results for the console, made of trace entries shown as ResultsEntryView
 * items, and filters them by the error, warning and information flags. OnEntry either refreshes a
 * view already listed in m_CurrentSet or appends the entry. OnRemoveFilesFromSolutionEvent fills
 * m_CurrentSet with the views on screen, keyed by content. Entries that are reported again then
 * update those views in place, and OnDeleteElementsFromSolutionEvent later removes every entry
 * whose content was never reported again. Solution, debug-mode and clear events empty both Entries
 * and m_CurrentSet together, so the set never points at entries that are gone.
 */
#region using

using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.Core.Logging;
using RALROVO.Core.Collections;

#endregion

namespace RALROVO.SharkPLC.IDE.Views.Console
{
    #region ResultsViewCommands Class
    /// <summary>
    /// Routed commands exported through MEF so that menu definitions and views can share the same
    /// instances; GoTo backs the "Go to .." context item.
    /// </summary>
    public static class ResultsViewCommands {
        [Export]
        public static readonly System.Windows.Input.RoutedCommand GoTo = new System.Windows.Input.RoutedCommand("RALROVO.SharkPLC.IDE.Views.ResultsViewCommands.AddItem", typeof(ResultsViewCommands));

        [Export]
        public static readonly System.Windows.Input.RoutedCommand ClearResultItems = new System.Windows.Input.RoutedCommand("RALROVO.SharkPLC.IDE.Views.ResultsViewCommands.ClearResultItems", typeof(ResultsViewCommands));
    }

    #endregion

    #region ResultsView Class

    [ToolView]
    public class ResultsView : ConsoleViewBase<TraceEntry<CommonTraceEntryContent>>, IIdentification, ISelector<ResultsEntryView> {

        private IDisposable m_Subscriptions;

        /// <summary>
        /// Runs once per type, before any instance exists, and registers ResultsEntryView under the
        /// "console" key as the view for TraceEntry&lt;CommonTraceEntryContent&gt;.
        /// </summary>
        static ResultsView() {
            ViewsManager.RegisterView<TraceEntry<CommonTraceEntryContent>, ResultsEntryView>("console", null, false);
        }
        public System.Windows.Media.Imaging.BitmapSource Icon {
            get {
                return BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/results_16_enabled.png");
            }
        }

        /// <summary>
        /// Set by OnEntry to true when an entry arrives while the view is not focused, and to false
        /// when it is.
        /// </summary>
        bool m_HasChange;
        public bool HasChange {
            get { return m_HasChange; }
            set { DoPropertyChange(ref m_HasChange, "HasChange", value); }
        }

        private bool m_ShowErrors;
        public bool ShowErrors
        {
            get { return m_ShowErrors; }
            set { DoPropertyChange(ref m_ShowErrors, "ShowErrors", value); }
        }

        private bool m_ShowWarnings;
        public bool ShowWarnings
        {
            get { return m_ShowWarnings; }
            set { DoPropertyChange(ref m_ShowWarnings, "ShowWarnings", value); }
        }

        private bool m_ShowInformations;
        public bool ShowInformations
        {
            get { return m_ShowInformations; }
            set { DoPropertyChange(ref m_ShowInformations, "ShowInformations", value); }
        }

        /// <summary>
        /// Changing any of the three filter flags refreshes the collection view so the filter runs
        /// again; every property name is still passed on to the base class.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if(propertyName == "ShowErrors" || propertyName == "ShowWarnings" || propertyName == "ShowInformations")
            {
                RefreshCollectionView();
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Refresh re-applies the filter and sort of the default view over Children.
        /// </summary>
        private void RefreshCollectionView()
        {
            var listCollectionView = CollectionViewSource.GetDefaultView(this.Children) as ListCollectionView;
            listCollectionView.Refresh();
        }
        /// <summary>
        /// Holds views waiting to be either reused by OnEntry or deleted by
        /// OnDeleteElementsFromSolutionEvent, keyed by the content they display.
        /// </summary>
        private System.Collections.Generic.Dictionary<CommonTraceEntryContent, ResultsEntryView> m_CurrentSet;

        /// <summary>
        /// Removing the key after the update keeps that view from being deleted later. For example,
        /// if the set holds A and B and an entry for A arrives, A's view gets the new entry and
        /// only B is still pending.
        /// </summary>
        protected override void OnEntry(TraceEntry<CommonTraceEntryContent> entry)
        {
            HasChange = !IsFocused;
            if (m_CurrentSet.ContainsKey(entry.Content))
            {
                m_CurrentSet[entry.Content].WrappedItem = entry;
                m_CurrentSet.Remove(entry.Content);
                return;
            }
            Entries.Add(entry);
        }

        /// <summary>
        /// Null or empty tags clear everything. Otherwise the code removes each entry whose tags
        /// contain all of the given tags; for example, {Build} matches an entry tagged {Build,
        /// Error} but not one tagged {Deploy}.
        /// </summary>
        private void ClearResultItems(TraceTags traceTags) {
            if (traceTags == null || traceTags == TraceTags.Empty) {
                Entries.Clear();
                m_CurrentSet.Clear();
                return;
            }

            // Copied to an array first so that removing from Entries does not disturb the
            // enumeration.
            var items = Entries.Where(item => item.TraceTags.IsSupersetOf(traceTags)).ToArray();
            Entries.RemoveRange(items);
            foreach (var item in items) {
                Entries.Remove(item);
                m_CurrentSet.Remove(item.Content);
            }
        }

        public string Id {
            get { return "RESULTS_VIEW"; }
        }

        private readonly ObservableCollectionImpl<ResultsEntryView> m_SelectedItems;
        public object SelectedItem {
            get { return SelectedItems.FirstOrDefault(); }
            // Adds to the selection rather than replacing it, so the value set is returned by the
            // getter only if the selection was empty before.
            set { SelectedItemsList.Add(value); }
        }

        public IObservableEnumerable<ResultsEntryView> SelectedItems {
            get { return m_SelectedItems; }
        }

        public IObservableList<object> SelectedItemsList {
            get { return m_SelectedItems.AsObservableList<object>(false); }
        }

        /// <summary>
        /// Passes the received tags straight to ClearResultItems, which clears everything when the
        /// tags are null or empty.
        /// </summary>
        private void OnApplicationLoaded(TraceTags x) {
            ClearResultItems(x);
        }

        private void OnNewSolutionEvent(SolutionDocument x)
        {
            Entries.Clear();
            m_CurrentSet.Clear();
        }

        private void onAddFilesToSolutionEvent(Item[] x) {
            Entries.Clear();
            m_CurrentSet.Clear();
        }

        /// <summary>
        /// IsActive is updated only while KeyedSingletonActivityContext holds some RoutedCommand
        /// key; it becomes true exactly when there is at least one child.
        /// </summary>
        private void OnWindowActivationUpdateEvent(bool x) {
            if (KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()) {
                IsActive = Children.Count() > 0;
            }
        }

        /// <summary>
        /// Takes a snapshot of every displayed entry view by content, so entries reported again can
        /// be matched against it.
        /// </summary>
        private void OnRemoveFilesFromSolutionEvent(Item[] x) {
            m_CurrentSet.Clear();
            foreach (var item in Children.OfType<ResultsEntryView>()) {
                m_CurrentSet[item.WrappedItem.Content] = item;
            }
        }

        /// <summary>
        /// Deferred with ContinuePost. It groups Entries by content using
        /// CommonTraceEntryContentComparer, removes every entry whose content is still pending in
        /// m_CurrentSet, and then empties the set. With A and B pending and B never reported again,
        /// all of B's entries are removed.
        /// </summary>
        private void OnDeleteElementsFromSolutionEvent(Item[] x) {
            TaskBundleContext.Current.ContinuePost(a => {
                var map = Entries.GroupBy(_x => _x.Content, CommonTraceEntryContentComparer.Current).ToDictionary(_x => _x.Key, _x => _x, CommonTraceEntryContentComparer.Current);
                foreach (var item in m_CurrentSet)
                {
                    if (map.ContainsKey(item.Key))
                    {
                        Entries.RemoveRange(map[item.Key]);
                    }
                }
                m_CurrentSet.Clear();

                if (KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()) {
                    IsActive = Children.Count() > 0;
                }
            });
        }

        private void OnDebugModeChangedDebugMode((DebugMode, Item[]) state) {
            Entries.Clear();
            m_CurrentSet.Clear();
        }

        /// <summary>
        /// Sends the content of the first selected entry to the shared GoTo command.
        /// </summary>
        private void GoTo(object x) {
            BaseCommands.GoTo.InvokeIfCan(SelectedItems.First().WrappedItem.Content);
        }

        /// <summary>
        /// The command is enabled only when exactly one entry is selected.
        /// </summary>
        private bool CanGoTo(object x) {
            return SelectedItems.Count() == 1;
        }

        private void Clear(object x) {
            Entries.Clear();
            m_CurrentSet.Clear();
        }

        /// <summary>
        /// Compares Type in lower case, so "Error" and "error" both match. An item is shown if any
        /// enabled flag matches its type; with all three flags off, nothing is shown.
        /// </summary>
        private bool filterItem(object item)
        {
            ResultsEntryView entry = item as ResultsEntryView;

            if (ShowErrors && entry.Type.ToLower() == "error") return true; 
            if (ShowWarnings && entry.Type.ToLower() == "warning") return true;
            if (ShowInformations && entry.Type.ToLower() == "information") return true;

            return false;
        }
    }

    #endregion
}
