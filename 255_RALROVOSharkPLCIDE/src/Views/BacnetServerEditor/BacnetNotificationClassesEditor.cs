/*
 * Edits the BACnet notification classes held in a server device item's parameters, showing each
 * class as a child view model in Children. The constructor subscribes to the device item. Whenever
 * its device parameters object is replaced, the editor resubscribes to it and reconciles Children
 * against the stored class array. Child HasChanges notifications are folded through CheckChanges
 * into the editor's HasChanges, which enables the Cancel and Commit commands. Commit writes the
 * children's models back as a new array. Grid columns, session, filter and sort come from
 * GetColumns and are released by CleanupColumnData, which Dispose also calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;

using RALROVO.Controls.Wpf;

using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.SharkPLC.IDE.Controls;

using RALROVO.Core.Extensions;
using static RALROVO.Core.Extensions.Collections;

using Bindable.Linq;

using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor
{
    /// <summary>
    /// View model of bacnet server device's notification classed editor
    /// </summary>
    public class BacnetNotificationClassesEditor : ListViewModelBase<BacnetNotificationClassView>, IActivable, IColumnProvider, IDisposable
    {
        /// <summary>
        /// Default view key for items of <see cref="BacnetNotificationClassesEditor"/>.
        /// </summary>
        public const string DefaultViewKey = "NOTIFICATION_CLASSES_EDITOR";

        /// <summary>
        /// Key for storing column information in <see cref="DataGridSessionService">DataGrid session</see>.
        /// </summary>
        public const string DataGridSessionKey = "BacnetNotificationClasses";

        /// <summary>
        /// Static constructor.
        /// </summary>
        static BacnetNotificationClassesEditor()
        {
            // Maps BacnetNotificationClass models to BacnetNotificationClassView under
            // DefaultViewKey. UpdateChildren depends on this mapping when it asks
            // ViewsManager.GetView for views of stored classes.
            ViewsManager.RegisterView<BacnetNotificationClass, BacnetNotificationClassView>
                (DefaultViewKey);
        }

        /// <summary>
        /// Parent info implementation.
        /// </summary>
        public IParentInfo<object> ParentInfo { get; private set; }

        /// <summary>
        /// Part of locally available commands.
        /// </summary>
        private LookupBase m_Lookup;

        /// <summary>
        /// View location information.
        /// </summary>
        private Item m_WrappedItem;

        /// <summary>
        /// Subscription to the location item.
        /// </summary>
        private IDisposable m_WrappedItemSubscription;

        /// <summary>
        /// Subscription to parameters property changes.
        /// </summary>
        private IDisposable m_ParametersSubscription;

        /// <summary>
        /// Subscription to lookup selection
        /// </summary>
        private IDisposable m_LookupSubscription;

        /// <summary>
        /// Dispose callback for the column provider.
        /// </summary>
        private IDisposable m_ColumnDisposeCallback;

        /// <summary>
        /// Backing store for property HasChanges
        /// </summary>
        private bool m_HasChange = false;
        
        /// <summary>
        /// Property change notification handler for current filter.
        /// </summary>
        private PropertyChangedEventHandler m_CurrentFilterPropertyChangedHandler;

        /// <summary>
        /// Property change notification handler for current sort.
        /// </summary>
        private PropertyChangedEventHandler m_CurrentSortPropertyChangedHandler;

        /// <summary>
        /// DataGrid session
        /// </summary>
        private DataGridSession m_DataGridSession;

        /// <summary>
        /// Gets information about the underlying doucument item.
        /// </summary>
        public Item WrappedItem
        {
            get { return m_WrappedItem; }
        }

        #region Implement IColumnProvider

        /// <summary>
        /// The grid's columns (BacnetEditorColumns); a new call drops the previous ones.
        /// </summary>
        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {
            CleanupColumnData();
            // The previous session and column callback are released first, so calling this again
            // does not leave the old ones alive. The out arguments fill the fields that
            // CleanupColumnData later disposes.
            return BacnetEditorColumns.Create(this, view, DataGridSessionKey, TranslateIdataItem, out m_DataGridSession, out m_ColumnDisposeCallback);
        }

        /// <summary>
        /// Current UI filter.
        /// </summary>
        public FilterBase CurrentFilter { get; private set; }

        /// <summary>
        /// Current UI sort, always non-<see cref="TrueSort.Instance">TrueSort</see>.
        /// </summary>
        public SortBase CurrentSort { get; private set; }

        /// <summary>
        /// Current UI user's sort, could be <see cref="TrueSort.Instance">TrueSort</see>
        /// </summary>
        public SortUnion UserSort { get; private set; }


        #endregion
        #region Implementing commands


        /// <summary>
        /// Holds the collection handler that attaches OnChildPropertyChanged to each added child
        /// and detaches it from each removed one.
        /// </summary>
        private IDisposable m_ChildrenSubscription;

        /// <summary>
        /// True while the edited children differ from the stored classes. It is set by Add, Delete,
        /// Cancel, Commit and child notifications, and raises a change notification through
        /// DoPropertyChange.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return m_HasChange;
            }
            private set
            {
                DoPropertyChange(ref m_HasChange, "HasChanges", value);
            }
        }

        /// <summary>
        /// Always true; it only takes part in the commit command's enable condition.
        /// </summary>
        public bool CanCommit
        {
            get
            {
                return true;
            }
        }

        #endregion

        /// <summary>
        /// The order matters: Children must exist before the collection handler is attached and
        /// before the initial UpdateChildren fills it.
        /// </summary>
        public BacnetNotificationClassesEditor(Item bacnetServerDevice):base(true)
        {
            m_WrappedItem = bacnetServerDevice;
            ParentInfo = new ParentInfo();
            Children = new ObservableCollectionEx<BacnetNotificationClassView>();

            // Without this hook, edits inside a child would never reach the editor's HasChanges.
            m_ChildrenSubscription = Children.AddCollectionChangedHandler<BacnetNotificationClassView>(added => 
                        added.PropertyChanged += OnChildPropertyChanged, 
                    removed =>
                        removed.PropertyChanged -= OnChildPropertyChanged
                    );
            InitializeLookup();
            InitializeCommands();
            //  Track the device parameters presence
            m_WrappedItemSubscription = bacnetServerDevice.AddPropertyChangedHandler<Item>(OnWrappedItemPropertyChanged, string.Empty);
            // A direct call with the DeviceParameters name performs the initial parameters
            // subscription and list fill without waiting for a change.
            OnWrappedItemPropertyChanged(bacnetServerDevice, DeviceProperties.DeviceParameters.Name);
        }

        private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The editor's flag is recomputed rather than copied from the child, because other
            // children, new items or deletions may keep the editor dirty.
            if(e.PropertyName.Equals("HasChanges"))
            {
                HasChanges = CheckChanges();
            }
        }

        #region LOCAL COMMAND HANDLING


        /// <summary>
        /// Initialize locally available commands
        /// </summary>
        private void InitializeCommands()
        {
            // Registers three commands: Add, Cancel and Commit. Each is enabled only in the
            // default editing mode. Add is also disabled when no free id remains, and Cancel and
            // Commit also require HasChanges.
            CommandList.AddRange<ICommand>(
                new RoutedCommandModel<object>(BacnetServerCommands.AddNotificationClass, x =>
                {
                    byte newId;
                    // When every id from 1 to 255 is taken, no class is added.
                    if (!TryGetNextId(out newId)) return;
                    var newItem = new BacnetNotificationClass();
                    BacnetNotificationClassProperties.ClassIdProperty.Set(newItem, newId);
                    // The default object name is built from the id, e.g. id 8 gives the translated
                    // form of "Class_8".
                    BacnetNotificationClassProperties.ObjectNameProperty.Set(newItem, SH.Format(GT._("Class_{0}"), newId));
                    var view = new BacnetNotificationClassView(newItem);
                    // IsNew makes CheckChanges treat the editor as dirty for as long as this view
                    // exists.
                    view.IsNew = true;
                    Children.Add(view);
                    HasChanges = true;
                },
                x => EditingModes.Default.IsCurrent() && TryGetNextId(out var newId) ),

                new RoutedCommandModel<object>(BaseCommands.Cancel, x => DiscardChanges(),
                    x => HasChanges && EditingModes.Default.IsCurrent()),

                new RoutedCommandModel<object>(BacnetServerCommands.NotificationClassEditorCommitChanges, x => CommitChanges(),
                    x => HasChanges && CanCommit && EditingModes.Default.IsCurrent())
            );
        }

        /// <summary>
        /// Picks a class id in the range 1 to 255. An empty list gives 1. Otherwise the result is
        /// max+1 while max is below 255; e.g. ids 1, 4, 7 give 8. When 255 is already used, the
        /// lowest unused id from 1 upward is taken; e.g. 1, 2, 255 give 3. Returns false, with 0,
        /// only when all of 1 to 255 are used.
        /// </summary>
        private bool TryGetNextId(out byte newId)
        {
            if(Children.Count == 0)
            {
                newId = 1;
                return true;
            }

            byte max = 0;
            // Has 256 slots, so every byte value can be used as an index.
            var used = new bool[byte.MaxValue + 1];
            for(int i = 0; i < Children.Count; i++)
            {
                var value = Children[i].Id;
                if (max < value) max = value;
                used[value] = true;
            }
            
            if(max < byte.MaxValue)
            {
                newId = (byte)(max + 1);
                return true;
            }

            // Starts at 1, so 0 is never handed out as a valid id.
            for (int i = 1; i < used.Length; i++)
            {
                if (!used[i])
                {
                    newId = (byte)i;
                    return true;
                }
            }

            newId = 0;
            return false;

        }

        private void DiscardChanges()
        {
            // Rebuilding from the stored array first drops views that were added but never saved
            // and restores deleted ones. Only the remaining views need their own edits reverted.
            UpdateChildren();

            foreach(var ch in Children)
            {
                if(ch.HasChanges)
                {
                    ch.DiscardChanges();
                }
            }
            HasChanges = false;
        }

        private void CommitChanges()
        {
            // The new array follows the current order of Children, not the order of the stored
            // array.
            var updatedEvents = Children.Select(ch => ch.GetUpdatedModel()).ToArray();
            var parameters = DeviceProperties.DeviceParameters.Get(WrappedItem);
            // The whole notification classes array on the parameters is replaced by this new
            // array.
            BacnetDeviceParameters.NotificationClassesProperty.Set(parameters, updatedEvents);
            HasChanges = false;
        }

        #endregion
        private void InitializeLookup()
        {
            // Gets or creates a CompositeLookup keyed on this editor. It is initially given the
            // owning solution as the active document and the device item plus this editor as the
            // selection.
            m_Lookup = GlobalContext.LookupManager.GetLookup<BacnetNotificationClassesEditor, CompositeLookup>(this,
                x => new CompositeLookup(), true);

            m_Lookup.SetValue("ActiveDocument", WrappedItem.ParentsFirstOrDefault("solution"));
            m_Lookup.SetValue("ISelectable", new object[] { WrappedItem, this });
            // Keeps the selection consistent. A selection with neither a notification class view
            // nor a server device item is reset to the device and editor. A selection holding both
            // a class view and a device item is cleared. Any other selection is left as is.
            m_LookupSubscription = m_Lookup.Subscribe<object>("ISelectable", (selected, args) =>
            {
                // The corrections are made inside a transaction on the global lookup.
                using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                {
                    if (selected.OfType<BacnetNotificationClassView>().FirstOrDefault() == null)
                    {
                        if (selected.OfType<Item>().WhereIsItem("hw.server.device").FirstOrDefault() == null)
                        {
                            // Exceptions from resetting the selection are swallowed so the
                            // subscription callback never throws.
                            try
                            {
                                m_Lookup.SetValue("ISelectable", new object[] { WrappedItem, this });
                            }
                            catch { }
                            return;
                        }
                    }
                    else if (selected.OfType<Item>().WhereIsItem("hw.server.device").FirstOrDefault() != null)
                    {
                        // A selection that mixes a class view with the device item is emptied.
                        try
                        {
                            m_Lookup.SetValue("ISelectable", new object[] { });
                        }
                        catch { }
                        return;
                    }
                }
            });

            ContextsList.Add(this);
        }

        /// <summary>
        /// Lookup association.
        /// </summary> 
        protected override void OnActivated()
        {
            // Attaches this editor's lookup as a child of the enclosing BacnetServerEditor's
            // lookup. Nothing happens after Dispose, when m_Lookup is null, or when there is no
            // such predecessor.
            var lookup = m_Lookup;
            if (lookup == null) return;
            var parDevVm = this.GetPredecessor<BacnetServerEditor>();
            if (parDevVm == null) return;
            var predecessorLookup = GlobalContext.LookupManager.GetLookup(parDevVm, true);
            if (predecessorLookup != null)
                predecessorLookup.AddChild(lookup);
        }

        /// <summary>
        /// Lookup association removal.
        /// </summary>
        protected override void OnDeactivated()
        {
            // Reverses OnActivated by detaching the lookup from the enclosing server editor's
            // lookup, under the same early-return conditions.
            var lookup = m_Lookup;
            if (lookup == null) return;
            var parDevVm = this.GetPredecessor<BacnetServerEditor>();
            if (parDevVm == null) return;
            var predecessorLookup = GlobalContext.LookupManager.GetLookup(parDevVm, true);
            if (predecessorLookup != null)
                predecessorLookup.RemoveChild(lookup);
        }

        private void OnWrappedItemPropertyChanged(Item wrappedItem, string propertyName)
        {
            if(propertyName.Equals(DeviceProperties.DeviceParameters.Name))
            {
                // The old subscription is dropped first, so only the current parameters object is
                // watched.
                if(m_ParametersSubscription != null)
                {
                    m_ParametersSubscription.Dispose();
                    m_ParametersSubscription = null;
                }
                var parameters = DeviceProperties.DeviceParameters.Get(wrappedItem);
                // With no parameters there is no subscription, and UpdateChildren then empties the
                // list.
                if(parameters != null)
                {
                    m_ParametersSubscription = parameters.AddPropertyChangedHandler<DeviceParameters>(OnDeviceParametersPropertyChanged, string.Empty);
                }
                UpdateChildren();
            }
        }

        void OnDeviceParametersPropertyChanged(DeviceParameters obj, string propertyName)
        {
            // Only a change of the notification classes array triggers a rebuild.
            if(propertyName.Equals(BacnetDeviceParameters.NotificationClassesProperty.Name))
            {
                UpdateChildren();
            }
        }
 
        /// <summary>
        /// Reconciles Children with the stored class array by comparing each view's WrappedItem
        /// with ==. For example, with views for A and B and stored classes B and C, the view for B
        /// is kept, a view for C is appended and the view for A is removed. Kept views retain any
        /// unsaved edits.
        /// </summary>
        private void UpdateChildren()
        {
            // A snapshot is taken, so views appended during the loop are not matched again.
            var childrenArr = Children.ToArray();
            BacnetNotificationClass[] newChildren = null;
            var parameters = DeviceProperties.DeviceParameters.Get(WrappedItem);
            if(parameters != null)
            {
                newChildren = BacnetDeviceParameters.NotificationClassesProperty.Get(parameters)?.ToArray();
            }
            // A missing or empty array clears the list, removing from the end.
            if(newChildren == null || newChildren.Length == 0)
            {
                while(Children.Count > 0) Children.RemoveAt(Children.Count - 1);
                return;
            }

            for(int i = 0; i < newChildren.Length; i++)
            {
                for(int j = 0; j < childrenArr.Length; j++)
                {
                    // Each stored class consumes at most one view. Matched entries are nulled out
                    // in both arrays, so whatever is left unmatched is added or removed
                    // afterwards.
                    if(childrenArr[j] != null && childrenArr[j].WrappedItem == newChildren[i])
                    {
                        // Has match
                        childrenArr[j] = null;
                        newChildren[i] = null;
                        break;
                    }
                }
                if(newChildren[i] != null)
                {
                    Children.Add(ViewsManager.GetView<BacnetNotificationClassView>(DefaultViewKey, newChildren[i]));
                }
            }

            for(int j = 0; j < childrenArr.Length; j++)
            {
                if (childrenArr[j] != null)
                {
                    Children.Remove(childrenArr[j]);
                }
            }

        }
  
        #region Datagrid support functions

        /// <summary>
        /// Issue view collection refresh - this will cause full recalculation of view collection with current sort and filter rules.
        /// </summary>
        void IssueViewCollRefresh()
        {
            ((ListCollectionView)CollectionViewSource.GetDefaultView(Children)).DelayedRefresh(200);
        }

        /// <summary>
        /// Translate idata item into value
        /// </summary>
        private Tuple<object, IViewModel> TranslateIdataItem(object dataItem)
        {
            // The cast requires every row item to be a BacnetNotificationClassView. The model is
            // paired with its view.
            return Tuple.Create((object)((BacnetNotificationClassView)dataItem).WrappedItem, (IViewModel)dataItem);
        }

        /// <summary>
        /// Datagrid supporting
        /// </summary>
        void CleanupColumnData()
        {

            // Each step checks for null before acting, so a second call in a row does nothing.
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
                // The handler is detached before the filter reference is dropped, so the old
                // filter no longer calls back into this editor.
                CurrentFilter.PropertyChanged -= m_CurrentFilterPropertyChangedHandler;
                CurrentFilter = null;
            }
            m_CurrentFilterPropertyChangedHandler = null;

            if (CurrentSort != null)
            {
                CurrentSort.PropertyChanged -= m_CurrentSortPropertyChangedHandler;
                CurrentSort = null;
            }
            m_CurrentSortPropertyChangedHandler = null;
            if (UserSort != null)
            {
                UserSort = null;
            }
        }

        #endregion
        #region Implementation of IDisposable

        /// <summary>
        /// Releases the lookup subscription, the grid data and both property subscriptions before
        /// the children are removed.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_LookupSubscription != null)
            {
                m_LookupSubscription.Dispose();
                m_LookupSubscription = null;
            }

            CleanupColumnData();

            if (m_WrappedItemSubscription != null)
            {
                m_WrappedItemSubscription.Dispose();
                m_WrappedItemSubscription = null;
            }
            if (m_ParametersSubscription != null)
            {
                m_ParametersSubscription.Dispose();
                m_ParametersSubscription = null;
            }
            // Children are removed from the end one by one. Each removal passes through the
            // collection handler, which detaches OnChildPropertyChanged; disposable children are
            // then disposed.
            while (Children.Count > 0)
            {
                int idx = Children.Count - 1;
                var ch = Children[idx];
                Children.RemoveAt(idx);
                if(ch is IDisposable)
                {
                    ((IDisposable)ch).Dispose();
                } 
            }
            // With m_Lookup null, OnActivated and OnDeactivated return at once.
            m_Lookup = null;
            m_WrappedItem = null;
        }


        #endregion

        #region Context menu handlers

        public void Delete(BacnetNotificationClassView view)
        {
            if(Children.Remove(view))
            {
                // Removing a stored class is always a change. Removing a new one requires a
                // recheck, because it may restore the stored state; e.g. adding one class and
                // deleting it with no other edits gives false.
                HasChanges = !view.IsNew || CheckChanges();
            }
        }

        /// <summary>
        /// Dirty when any view is new, or when the count of non-new views differs from the stored
        /// length, which reveals a deletion. For example, three stored classes with one deleted
        /// give 2 against 3, so true. Failing both, it is dirty if any child reports its own
        /// changes.
        /// </summary>
        private bool CheckChanges()
        {
            if (Children.Any(ch => ch.IsNew)) return true;
            var parameters = DeviceProperties.DeviceParameters.Get(WrappedItem);
            var stored = parameters != null ? BacnetDeviceParameters.NotificationClassesProperty.Get(parameters) : null;
            if (Children.Count(ch => !ch.IsNew) != (stored == null ? 0 : stored.Length)) return true;
            return Children.Any(ch => ch.CheckChanges());
        }
        #endregion
    }
}
