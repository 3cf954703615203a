/*
 * Backs the endpoint list of the Modbus TCP scan dialog: it holds ScanEndpointView rows as
 * Children and exposes commands for single and multi-column sort and for clearing filter values.
 * Filter and sort changes trigger a refresh of the WPF default collection view over Children,
 * either at once or after a delay. Its lookup is attached to the parent lookup on activation and
 * detached on deactivation. Dispose releases the data grid session and unhooks the filter and sort
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SettingsModel;
using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using static RALROVO.Core.Gettext.GT;



namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.TcpScanner
{
    /// <summary>
    /// Registers itself in its own ContextsList and lookup, so commands and selection queries
    /// resolve against this instance.
    /// </summary>
    internal sealed class ScanEndpointListView : ListViewModelBase<ScanEndpointView>, IChild<object>, IDisposable
    {
        public const string DataGridSessionKey = "ModbusTcpScanner_ScanEndpointListView";

        /// <summary>
        /// Filter and sort refreshes are queued under separate keys, so a pending sort refresh is
        /// scheduled independently of a pending filter refresh.
        /// </summary>
        private const string DelayedActionFilterKey = "ModbusTcpScanner_ScanEndpointListView_Refresh_Filter";
        private const string DelayedActionSortKey = "ModbusTcpScanner_ScanEndpointListView_Refresh_Sort";

        /// <summary>
        /// Read once into a local in OnActivated and OnDeactivated, so the null check and the
        /// Add/RemoveChild call see the same reference.
        /// </summary>
        private volatile LookupBase m_Lookup;
        private DataGridSession m_DataGridSession;

        public ScanEndpointListView()
        {
            ParentInfo = new ParentInfo();

            m_Lookup = GlobalContext.LookupManager.GetLookup(this, x => new CompositeLookup(), true);
            // Publishes this view under the "ISelectable" key so consumers of the lookup can reach
            // the list for selection.
            m_Lookup.SetValue("ISelectable", this);
            ContextsList.Add(this);

            CommandList.AddRange(
                new RoutedCommandModel<object>(BaseCommands.Sort, x =>
                    {
                        // A parameter that is not a SortBase arrives as null because of the "as"
                        // cast; the command is disabled while UserSort is null.
                        UserSort.SetSort(x as SortBase);
                    },
                    x => UserSort != null),
                new RoutedCommandModel<object>(BaseCommands.SortMultiselect, x =>
                {
                    UserSort.SetSortMultiselect(x as SortBase);                    
                },
                    x => UserSort != null),
                new RoutedCommandModel<object>(BaseCommands.ClearFilterValues, async x =>
                    {
                        // Walks the whole filter tree, root included, and awaits each returned
                        // CommandContext before clearing the next filter, so clears run in order.
                        if (CurrentFilter is FilterBase fb)
                        {
                            foreach (var filter in fb.DescendantsAndSelf())
                            {
                                if (filter.ClearFilterValue() is CommandContext context)
                                    await context.AttachConfigureAwait();
                            }
                        }
                    },
                    x =>
                    {
                        // Enabled only when some filter is active and the view shows zero rows,
                        // i.e. the filters have hidden every endpoint.
                        if
                            (CollectionViewSource.GetDefaultView(Children) is ListCollectionView lcw &&
                             CurrentFilter.AnyChildIsFiletring() &&
                             lcw.Count == 0)
                        {
                            return true;
                        }
                        return false;
                    })
                );
        }

        #region Scroll into View

        private ScanEndpointView m_ScrollIntoView;

        public ScanEndpointView ScrollIntoView
        {
            get => m_ScrollIntoView;
            set => ChangeProperty(ref m_ScrollIntoView, value);
        }

        #endregion

        #region Filter/Sort

        public FilterBase CurrentFilter { get; private set; }

        public SortBase CurrentSort { get; private set; }

        public SortUnion UserSort { get; private set; }

        private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

        /// <summary>
        /// When a filter refresh leaves the view empty, InvalidateRequerySuggested makes WPF re-run
        /// CanExecute, which is what turns the ClearFilterValues command on.
        /// </summary>
        private void IssueViewCollectionRefresh(bool issuedByFilter = false)
        {
            // Only OperationCanceledException is swallowed; the direct cast throws if the default
            // view is not a ListCollectionView.
            try
            {
                var lcw = (ListCollectionView)CollectionViewSource.GetDefaultView(Children);
                lcw.Refresh();
                if (issuedByFilter && lcw.Count <= 0)
                {
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (OperationCanceledException) { }
        }

        private void OnCurrentFilterPropertyChanged(object sender, object args)
        {
            // With this setting on, every filter change refreshes immediately; otherwise the
            // refresh runs after a delay of 200 under the filter key.
            if (SettingsService.Current.Settings.UserCommitContainFilters)
            {
                IssueViewCollectionRefresh(true);
                return;
            }

            DelayedAction.Add(DelayedActionFilterKey, 200, () => IssueViewCollectionRefresh(true));
        }

        private void OnCurrentSortPropertyChanged(object sender, object args)
        {
            DelayedAction.Add(DelayedActionSortKey, 200, () => IssueViewCollectionRefresh());
        }

        #endregion

        public IParentInfo<object> ParentInfo { get; private set; }

        /// <summary>
        /// Pairs with OnDeactivated: the lookup is added to the parent's lookup only while active,
        /// and nothing happens if the parent has no lookup.
        /// </summary>
        protected override void OnActivated()
        {
            var lookup = m_Lookup;
            if (lookup is not null)
                ParentInfo.Lookup()?.AddChild(lookup);
        }

        protected override void OnDeactivated()
        {
            var lookup = m_Lookup;
            if (lookup is not null)
                ParentInfo.Lookup()?.RemoveChild(lookup);
        }

        /// <summary>
        /// Clears the scroll target too, so the disposed list no longer references a row.
        /// </summary>
        public void Dispose()
        {
            CleanupColumnData();
            m_ScrollIntoView = null;
        }

        /// <summary>
        /// Handlers are detached before the properties are nulled, because the unsubscribe needs
        /// the current filter and sort instances.
        /// </summary>
        private void CleanupColumnData()
        {
            m_DataGridSession?.Dispose();
            m_DataGridSession = null;

            if (CurrentFilter != null)
                CurrentFilter.PropertyChanged -= OnCurrentFilterPropertyChanged;
            if (CurrentSort != null)
                CurrentSort.PropertyChanged -= OnCurrentSortPropertyChanged;

            CurrentFilter = null;
            CurrentSort = null;
        }
    }
}
