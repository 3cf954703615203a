/*
 * Provides a dockable tool view that lists controller alarms as a flat, sortable and filterable
 * list of AlarmItemView rows, offered in the remote debug mode. Changes to the filter, the sort
 * and the alarm states of child rows each schedule a delayed CollectionViewRefresh, which
 * refreshes the WPF collection view and can recompute which rows are expanded. The acknowledge and
 * reset commands send each selected alarm point to the debug communication channel of that point's
 * controller. A lookup held in m_Lookup is added to the UI context lookup when the view gets focus
 * and removed again in Dispose, which also releases every subscription and the column state.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Complex.Infrastructure;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Collections.Generic;
using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;
using RALROVO.Core.Extensions.ReadWriteLockExtensions;
using RALROVO.Core.Text;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
using RALROVO.SharkPLC.IDE.Definitions.ControllerStateModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static RALROVO.Core.Gettext.GT;

namespace RALROVO.SharkPLC.IDE.Views.Alarms
{
    [ToolView("Documents")]
    public class AlarmsView : ListViewModelBase<AlarmItemView>, IFlatListView<AlarmItemView>, IActivableItems<IPriorityDebugItem>, IToolView, IDisposable
    {
        /// <summary>
        /// Runs once, before the type is first used, and maps each alarm model type to its row view
        /// under "flatview" and to a matching info view under "info".
        /// </summary>
        static AlarmsView()
        {      
            ViewsManager.RegisterView<AlarmsModel, AlarmItemView>("flatview", (string)null);
            ViewsManager.RegisterView<AlarmPathModel, AlarmItemView>("flatview", (string)null);
            ViewsManager.RegisterView<AlarmPointModel, AlarmItemView>("flatview", (string)null);
            ViewsManager.RegisterView<AlarmsModel, AlarmsInfoView>("info", (string)null);
            ViewsManager.RegisterView<AlarmPathModel, AlarmPathInfoView>("info", (string)null);
            ViewsManager.RegisterView<AlarmPointModel, AlarmPointInfoView>("info", (string)null);
        }
        /// <summary>
        /// Marked volatile because OnFocused reads it while Dispose swaps it to null with
        /// Interlocked.
        /// </summary>
        private volatile RALROVO.ApplicationModel.Lookup.LookupBase m_Lookup;

        public bool IsLocked => false;
        public bool HasChange => false;
        public FilterBase CurrentFilter { get; private set; }
        public SortBase CurrentSort { get; private set; }
        public SortUnion UserSort { get; private set; }
        public ObservableCollectionEx<AlarmItemView> FlatView { get; private set; }
        IObservableList<AlarmItemView> IFlatListView<AlarmItemView>.FlatView => FlatView;

        /// <summary>
        /// Two separate DelayedAction keys keep pending sort refreshes and pending filter refreshes
        /// apart.
        /// </summary>
        private const string SortDelayedActionKey = "AlarmsView_FlatView_Refresh_Sort";
        private const string FilterDelayedActionKey = "AlarmsView_FlatView_Refresh_Filter";
        private IDisposable m_ChildrenUpdaterSubscription;
        private DataGridSession m_DataGridSession;
        private IDisposable m_ColumnDisposeCallback;

        private IDisposable m_StatesSubscription;
        /// <summary>
        /// Disposes the old subscription first, so children that have left the list keep no handler
        /// and children still present are not hooked twice. It then listens for "ChildStates" and
        /// "State" changes on every current child.
        /// </summary>
        private void UpdateStatesSubscription()
        {
            if (m_StatesSubscription != null)
            {
                m_StatesSubscription.Dispose();
                m_StatesSubscription = null;
            }
            m_StatesSubscription = Children
                .Select(ch => ch.AddPropertyChangedHandler(OnChildStatesChanged, "ChildStates", "State"))
                .ToDisposable();
        }

        private bool m_IsUserFiltering = false;
        /// <summary>
        /// Acts only while a user filter is in force. Incrementing ChangeCounter on a
        /// TreeStructureFilterEx changes the filter's state, then a refresh with expansion
        /// recalculation is queued after 50 ms.
        /// </summary>
        private void OnChildStatesChanged(AlarmItemView obj)
        {
            if (m_IsUserFiltering)
            {
                if (CurrentFilter is TreeStructureFilterEx filter)
                {
                    filter.ChangeCounter++;
                }
                DelayedAction.Add(FilterDelayedActionKey, 50, () => CollectionViewRefresh(true, true));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnFocused()
        {
            // The field is copied once so that a Dispose on another thread clearing it between the
            // null check and the AddChild call cannot cause a null to be passed.
            var lookup = m_Lookup;
            if (lookup != null)
            {
                GlobalContext.LookupManager.UIContextLookup.AddChild(lookup);
            }
        }

        private void InitializeCommands()
        {
            // Sort and SortMultiselect apply the parameter as a SortBase to UserSort and stay
            // disabled while UserSort is null.
            CommandList.AddRange(new ICommand[]
            {
                new RoutedCommandModel<object>(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.Sort,
                    x => {RALROVO.ApplicationModel.View.Sorting.Helper.SetSort(UserSort, x as SortBase); },
                    x=>UserSort!=null),
                new RoutedCommandModel<object>(RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.SortMultiselect,
                    x => {RALROVO.ApplicationModel.View.Sorting.Helper.SetSortMultiselect(UserSort, x as SortBase); },
                    x=>UserSort!=null),
                new RoutedCommandModel<object>(
                    DebugCommands.AcknowledgeAlarm,
                    x =>
                    {
                        // Points whose controller has no debug communication channel are skipped
                        // silently and the rest are still sent.
                        foreach (var item in SelectedAlarmPointViews)
                        {
                            var alarmPointModelVm = item.WrappedItem;
                            var debugCommChannel = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(alarmPointModelVm.ParentController);
                            if(debugCommChannel != null)
                            {
                                debugCommChannel.AcknowledgeAlarm(alarmPointModelVm.AlarmDefinition);
                            }
                        }
                    },
                    x =>
                    {
                        // Enabled only in RemoteDebug mode, and only when no keyed RoutedCommand
                        // activity is running or the internal activity context is active.
                        // Acknowledge then needs at least one selected point in the Active or
                        // Memory state.
                        if(!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive)
                        {
                            if (ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug))
                            {
                                return SelectedAlarmPointViews.Any(alrPoint =>
                                    AlarmStateWrapper.Active.Equals(alrPoint.State) || AlarmStateWrapper.Memory.Equals(alrPoint.State));
                            }
                        }
                        return false;
                    }),
                new RoutedCommandModel<object>(
                    DebugCommands.ResetAlarm,
                    x =>
                    {
                        foreach (var item in SelectedAlarmPointViews)
                        {
                            var alarmPointModelVm = item.WrappedItem;
                            var debugCommChannel = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(alarmPointModelVm.ParentController);
                            if (debugCommChannel != null)
                            {
                                debugCommChannel.ResetAlarm(alarmPointModelVm.AlarmDefinition);
                            }
                        }
                    },
                    x =>
                    {
                        // Same gate as acknowledge, but reset needs at least one selected point in
                        // the Memory or AckedMemory state. A point that is only Active can be
                        // acknowledged but not reset.
                        if (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive)
                        {
                            if (ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug))
                            {
                                return SelectedAlarmPointViews.Any(alrPoint => 
                                    AlarmStateWrapper.Memory.Equals(alrPoint.State) || AlarmStateWrapper.AckedMemory.Equals(alrPoint.State));
                            }
                        }
                        return false;
                    }),
            });
        }

        /// <summary>
        /// Evaluated anew on each enumeration. Selected rows whose DisplayInfo is not an
        /// AlarmPointInfoView, such as alarm set or path rows, drop out.
        /// </summary>
        public IEnumerable<AlarmPointInfoView> SelectedAlarmPointViews => FlatView
                .Where(v => v.IsSelected)
                .Select(v => v.DisplayInfo)
                .OfType<AlarmPointInfoView>();

        public const string DataGridSessionKey = "AlarmsView";

        /// <summary>
        /// Each handler is detached before its field is nulled, so a filter or sort object that
        /// outlives the view cannot call back into it. The session and the column callback are
        /// disposed and cleared, so calling this twice is harmless.
        /// </summary>
        private void CleanupColumnData()
        {
            if (m_DataGridSession != null)
            {
                m_DataGridSession.Dispose();
                m_DataGridSession = null;
            }
            if (m_ColumnDisposeCallback != null)
            {
                m_ColumnDisposeCallback.Dispose();
                m_ColumnDisposeCallback = null;
            }
            if (CurrentFilter != null)
            {
                CurrentFilter.PropertyChanged -= OnCurrentFilterPropertyChanged;
                CurrentFilter = null;
            }
            if (CurrentSort != null)
            {
                CurrentSort.PropertyChanged -= OnCurrentSortPropertyChanged;
                CurrentSort = null;
            }
            if(UserSort!=null)
            {
                UserSort = null;
            }
        }

        private void OnCurrentFilterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var currentFilter = CurrentFilter;
            if (currentFilter == null) return;
            // The filtering flag is stored for OnChildStatesChanged and also captured in a local,
            // so the delayed refresh uses the value from when it was scheduled, after a 300 ms
            // delay.
            bool isFiltering = m_IsUserFiltering = RALROVO.ApplicationModel.View.Filtering.Helper.AnyChildIsFiletring(currentFilter);
            DelayedAction.Add(FilterDelayedActionKey, 300, () => CollectionViewRefresh(true, isFiltering));
        }

        private void OnCurrentSortPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A sort change only reorders rows, so the refresh leaves the expanded state as it is.
            DelayedAction.Add(SortDelayedActionKey, 300, () => CollectionViewRefresh(false, false));
        }
            
        public void CollectionViewRefresh(bool modifyIsExpanded, bool isUserFiltering = false)
        {
            try
            {
                // Refreshing the default view makes WPF apply the current filter and sort to
                // FlatView again.
                CollectionViewSource.GetDefaultView(FlatView).Refresh();
                if (modifyIsExpanded)
                {
                    // Notifications are deferred while the whole tree is walked, and Children is
                    // copied to an array so changes during the walk cannot break the enumeration.
                    using (FlatView.DeferNotifications())
                    {
                        foreach (var item in Children.ToArray())
                        {
                            SetIsExpandedOnSelfAndChildren(item, isUserFiltering);
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Under a user filter, a row is expanded if either the user or the filter expanded it.
        /// Otherwise only the user flag counts. For example, a row with ExpandByUser false and
        /// ExpandByFilter true stays open while filtering and collapses once the filter is cleared.
        /// The recursion goes as deep as the tree.
        /// </summary>
        private void SetIsExpandedOnSelfAndChildren(AlarmItemView itemView, bool isUserFilter)
        {
            if (isUserFilter)
                itemView.SetIsExpandedInternal(itemView.GetFlag_ExpandByUser() || itemView.GetFlag_ExpandByFilter());
            else
                itemView.SetIsExpandedInternal(itemView.GetFlag_ExpandByUser());

            foreach (AlarmItemView child in itemView.Children.ToArray())
            {
                SetIsExpandedOnSelfAndChildren(child, isUserFilter);
            }
        }

        private Tuple<object, IViewModel> TranslateIdataItem(object dataItem)
        {
            // Pairs the wrapped model with the row view itself. An item that is not an
            // AlarmItemView throws InvalidCastException.
            return new Tuple<object, IViewModel>(((AlarmItemView)dataItem).WrappedItem, (IViewModel)dataItem);
        }

        public IParentInfo<object> ParentInfo { get; private set; }
        /// <summary>
        /// Tool view metadata: docked at the right top, with a localized name and a cached icon.
        /// </summary>
        public ToolViewDock DefaultDock => ToolViewDock.RightTop;
        public string Name => _("Alarm view");
        
        public BitmapSource Icon => BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/alarm_16_enabled.png");
        /// <summary>
        /// A new array is built on each read, and RemoteDebug is its only mode.
        /// </summary>
        public IEnumerable<ModeIdentity> Modes =>
            new ModeIdentity[]
            {
                EditingModes.RemoteDebug,
            };
        public string Id => _ID;

        private const string _ID = "ALARMS_VIEW";

        /// <summary>
        /// Flattens to the direct children of each FlatView row. Children that do not implement
        /// IPriorityDebugItem become null entries through the as cast.
        /// </summary>
        public IObservableEnumerable<IPriorityDebugItem> ActivableItems =>
            FlatView
            .SelectMany(x=>x.Children)
            .Select(x=>x as IPriorityDebugItem)
            .AsObservable();
        
        public void Dispose()
        {
            // Column data goes first, so filter and sort handlers are detached before the
            // subscriptions are released.
            CleanupColumnData();

            if (m_ChildrenUpdaterSubscription != null)
            {
                m_ChildrenUpdaterSubscription.Dispose();
                m_ChildrenUpdaterSubscription = null;
            }
            if (m_StatesSubscription != null)
            {
                m_StatesSubscription.Dispose();
                m_StatesSubscription = null;
            }
            // The current lookup is taken out and the field is cleared in one atomic step. This
            // keeps a later OnFocused from adding it again, and the RemoveChild call undoes the
            // addition made on focus.
            var lookup = Interlocked.CompareExchange(ref m_Lookup, null, m_Lookup);
            if (lookup != null)
            {
                GlobalContext.LookupManager.UIContextLookup.RemoveChild(lookup);
            }
        }
    }
}
