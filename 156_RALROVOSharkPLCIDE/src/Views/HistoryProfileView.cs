/*
 * Holds an editable copy of a history profile for the view, so the UI can bind to and change its
 * settings and its ordered list of database key rows. The constructor creates the collections
 * first and subscribes to their changes. It then loads the values with Update and builds the Add,
 * Remove, MoveUp and MoveDown commands last. GetHistoryProfile builds a new parameters object from
 * the current state, writing the keys in OrderIndex order. Every subscription and command goes
 * into m_Subscription, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf;
using RALROVO.Controls.Wpf.Commands;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// Sits under ViewModelBase and uses DoPropertyChange for property change notice; ISelectable
    /// supplies the IsSelected name that the command refresh handler listens for.
    /// </summary>
    public class HistoryProfileView : ViewModelBase, ISelectable, IOrderIndex, IDisposable
    {
        /// <summary>
        /// Collects the collection and property handlers from the constructor and all four
        /// commands, so Dispose releases them together.
        /// </summary>
        private CompoundDisposable<IDisposable> m_Subscription = new CompoundDisposable<IDisposable>();

        private Guid m_Id;
        private string m_Name;
        private string m_Url;
        private string m_User;
        private string m_Password;
        private uint m_DecimalPlaces;
        private bool m_ReadOnly;
        private bool m_SamplingPeriodEnabled;
        private TimeSpanValue m_SamplingPeriod;
        private bool m_HysteresisEnabled;
        private HysteresisTrigger m_Hysteresis;
        private double m_HysteresisParameter;
        private TimeSpanValue m_HysteresisMinSavePeriod;
        /// <summary>
        /// Rows are kept in storage order; display order comes from each row's OrderIndex through
        /// the live-sorted default collection view set up in the constructor.
        /// </summary>
        private ObservableCollectionImpl<DbKeyView> m_DbKeys;
        private DbKeyView m_SelectedItem;
        private int m_OrderIndex;

        private DelegateCommand<object> m_AddCommand;
        private DelegateCommand<object> m_RemoveCommand;
        private DelegateCommand<object> m_MoveUpCommand;
        private DelegateCommand<object> m_MoveDownCommand;


        public Guid Id
        {
            get => m_Id;
            private set => DoPropertyChange(ref m_Id, value);
        }

        public string Name
        {
            get => m_Name;
            set => DoPropertyChange(ref m_Name, value);
        }

        public string Url
        {
            get => m_Url;
            set => DoPropertyChange(ref m_Url, value);
        }

        public string User
        {
            get => m_User;
            set => DoPropertyChange(ref m_User, value);
        }

        public string Password
        {
            get => m_Password;
            set => DoPropertyChange(ref m_Password, value);
        }

        public uint DecimalPlaces
        {
            get => m_DecimalPlaces;
            set => DoPropertyChange(ref m_DecimalPlaces, value);
        }
        public bool ReadOnly
        {
            get => m_ReadOnly;
            set => DoPropertyChange(ref m_ReadOnly, value);
        }

        public bool SamplingPeriodEnabled
        {
            get => m_SamplingPeriodEnabled;
            set => DoPropertyChange(ref m_SamplingPeriodEnabled, value);
        }
        public TimeSpanValue SamplingPeriod
        {
            get => m_SamplingPeriod;
            private set => DoPropertyChange(ref m_SamplingPeriod, value);
        }

        public bool HysteresisEnabled
        {
            get => m_HysteresisEnabled;
            set => DoPropertyChange(ref m_HysteresisEnabled, value);
        }
        public HysteresisTrigger Hysteresis
        {
            get => m_Hysteresis;
            set => DoPropertyChange(ref m_Hysteresis, value);
        }
        public double HysteresisParameter
        {
            get => m_HysteresisParameter;
            set => DoPropertyChange(ref m_HysteresisParameter, value);
        }
        public TimeSpanValue HysteresisMinSavePeriod
        {
            get => m_HysteresisMinSavePeriod;
            private set => DoPropertyChange(ref m_HysteresisMinSavePeriod, value);
        }

        public ObservableCollectionImpl<DbKeyView> DbKeys
        {
            get => m_DbKeys;
            private set => DoPropertyChange(ref m_DbKeys, value);
        }

        public DbKeyView SelectedItem
        {
            get => m_SelectedItem;
            set => DoPropertyChange(ref m_SelectedItem, value);
        }

        public int OrderIndex
        {
            get => m_OrderIndex;
            set => DoPropertyChange(ref m_OrderIndex, value);
        }


        public DelegateCommand<object> AddCommand
        {
            get => m_AddCommand;
            set => DoPropertyChange(ref m_AddCommand, value);
        }

        public DelegateCommand<object> RemoveCommand
        {
            get => m_RemoveCommand;
            set => DoPropertyChange(ref m_RemoveCommand, value);
        }

        public DelegateCommand<object> MoveUpCommand
        {
            get => m_MoveUpCommand;
            set => DoPropertyChange(ref m_MoveUpCommand, value);
        }

        public DelegateCommand<object> MoveDownCommand
        {
            get => m_MoveDownCommand;
            set => DoPropertyChange(ref m_MoveDownCommand, value);
        }


        /// <summary>
        /// A null historyProfile makes Update return early, leaving an empty key list and new empty
        /// TimeSpanValue instances.
        /// </summary>
        public HistoryProfileView(HistoryProfileParameters historyProfile)
        {
            DbKeys = new ObservableCollectionImpl<DbKeyView>();
            SamplingPeriod = new TimeSpanValue();
            HysteresisMinSavePeriod = new TimeSpanValue();

            //subscribe db keys properties changes
            PropertyChangedEventHandler dbKeyViewPropertyChangedHandler = (s, e) => RaisePropertyChanged(e.PropertyName);
            // Handlers are attached before Update runs, so key rows loaded from the profile also
            // get the forwarding handler and raise the DbKeys notice.
            m_Subscription.Add(

                //subscribe db keys collection changes
                DbKeys.AddCollectionChangedHandler(
                    added =>
                        {
                            // Each added row forwards its own property changes under the same
                            // name, so a row's IsSelected change is raised here as IsSelected and
                            // reaches the command refresh handler below.
                            added.PropertyChanged += dbKeyViewPropertyChangedHandler;

                            RaisePropertyChanged(nameof(DbKeys));
                        },
                    removed =>
                        {
                            // Detaching on removal stops a removed row from driving notices and
                            // command refreshes on this view.
                            removed.PropertyChanged -= dbKeyViewPropertyChangedHandler;

                            RaisePropertyChanged(nameof(DbKeys));
                        }),

                SamplingPeriod.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(SamplingPeriod)), nameof(TimeSpanValue.StringValue)),
                HysteresisMinSavePeriod.AddPropertyChangedHandler(_ => RaisePropertyChanged(nameof(HysteresisMinSavePeriod)), nameof(TimeSpanValue.StringValue)),

                this.AddPropertyChangedHandler(_ =>
                    {
                        // The null-conditional calls are needed because Update adds rows before
                        // InitializeCommands has created the commands, which raises DbKeys at that
                        // point.
                        RemoveCommand?.RaiseCanExecuteChanged();
                        MoveUpCommand?.RaiseCanExecuteChanged();
                        MoveDownCommand?.RaiseCanExecuteChanged();
                    }, nameof(IsSelected), nameof(DbKeys)));

            // set the collection view default sort [Order Ascending]
            ((ListCollectionView)CollectionViewSource.GetDefaultView(DbKeys)).CustomSort = new SortUnion(new SortBase[]
            { new Sort<int>(item => (item: (item as IOrderIndex).OrderIndex, isAuto: true)) { SortDirection = ListSortDirection.Ascending, SortOrder = 1 } }.AsObservable());
            ((ListCollectionView)CollectionViewSource.GetDefaultView(DbKeys)).LiveSortingProperties.Add(nameof(DbKeyView.OrderIndex));
            ((ListCollectionView)CollectionViewSource.GetDefaultView(DbKeys)).IsLiveSorting = true;

            // Update must run after the subscriptions and the sort setup, so rows it adds are
            // forwarded and shown sorted.
            Update(historyProfile);

            InitializeCommands();
        }

        private void InitializeCommands()
        {
            AddCommand = new DelegateCommand<object>(
                x =>
                    {
                        // The new index is one past the highest existing index, not the count. For
                        // example, indices 0, 1 and 4 give 5 and the text key5 and value5. An
                        // empty list gives 0.
                        DbKeyView lastItem = DbKeys.OrderBy(i => i.OrderIndex).LastOrDefault();
                        int orderIndex = lastItem == null ? 0 : lastItem.OrderIndex + 1;
                        DbKeyView dbKey = new DbKeyView(new DbKeyParameters())
                                              {
                                                  Key = $"key{orderIndex}",
                                                  Value = $"value{orderIndex}",
                                                  OrderIndex = orderIndex
                                              };
                        DbKeys.Add(dbKey);

                        // select new item
                        SelectedItem = dbKey;
                    },
                x => true);
            // Disposing the profile view also disposes the command.
            m_Subscription.Add(AddCommand);

            RemoveCommand = new DelegateCommand<object>(
                x =>
                    {
                        // Sorting is what lets itemsToRemove.Last() below be the removed row with
                        // the highest OrderIndex.
                        DbKeyView[] itemsToRemove =
                            DbKeys.OrderBy(i => i.OrderIndex).Where(i => i.IsSelected)
                                  .ToArray();                                                                    //sort required

                        DbKeys.RemoveRange(itemsToRemove);

                        // Selection is updated only when rows remain; removing every row leaves
                        // SelectedItem as it was.
                        if (DbKeys.Count() > 0)
                        {
                            // Indices are not renumbered after removal. For example, with rows 0
                            // to 4, removing 1 and 3 gives lastRemovedIndex 3 and selects row 4.
                            // Removing 4 finds no higher index and falls back to DbKeys.Last(),
                            // the last row in storage order.
                            int lastRemovedIndex = itemsToRemove.Last().OrderIndex;
                            DbKeyView itemToSelect = DbKeys.Where(i => i.OrderIndex > lastRemovedIndex).OrderBy(i => i.OrderIndex).FirstOrDefault();
                            if (itemToSelect == null)
                                itemToSelect = DbKeys.Last();

                            // select close item
                            SelectedItem = itemToSelect;
                        }
                    },
                x => DbKeys.Any(i => i.IsSelected));
            m_Subscription.Add(RemoveCommand);

            // MoveUp is enabled only if at least one row is selected and every selected row passes
            // CanMoveUp, so a single blocked row disables the whole move.
            MoveUpCommand = new DelegateCommand<object>(
                x =>
                    {
                        DbKeyView[] itemsToSwap =
                            DbKeys.Where(i => i.IsSelected)
                                  .ToArray();

                        // Only OrderIndex values change here. The live-sorted view picks up the
                        // new positions because OrderIndex is in LiveSortingProperties.
                        itemsToSwap.MoveUp(DbKeys);

                        // Collection View is automatically sorted after OrderIndex changing.

                        //property changed is not raised by sort operation
                        RaisePropertyChanged(nameof(DbKeys));
                    },
                x => DbKeys.Any(i => i.IsSelected) && DbKeys.Where(i => i.IsSelected).All(i => i.CanMoveUp(DbKeys)));
            m_Subscription.Add(MoveUpCommand);

            // MoveDown mirrors MoveUp, with CanMoveDown checked for every selected row.
            MoveDownCommand = new DelegateCommand<object>(
                x =>
                    {
                        DbKeyView[] itemsToSwap =
                            DbKeys.Where(i => i.IsSelected)
                                       .ToArray();

                        itemsToSwap.MoveDown(DbKeys);

                        // Collection View is automatically sorted after OrderIndex changing.

                        //property changed is not raised by sort operation
                        RaisePropertyChanged(nameof(DbKeys));
                    },
                x => DbKeys.Any(i => i.IsSelected) && DbKeys.Where(i => i.IsSelected).All(i => i.CanMoveDown(DbKeys)));
            m_Subscription.Add(MoveDownCommand);
        }

        /// <summary>
        /// Reads each parameter into the matching property; a null profile changes nothing.
        /// </summary>
        private void Update(HistoryProfileParameters historyProfile)
        {
            if (historyProfile == null)
                return;

            Id = HistoryProfileParameters.Id.Get(historyProfile);
            Name = HistoryProfileParameters.Name.Get(historyProfile);
            Url = HistoryProfileParameters.Url.Get(historyProfile);
            User = HistoryProfileParameters.User.Get(historyProfile);
            Password = HistoryProfileParameters.Password.Get(historyProfile);
            DecimalPlaces = HistoryProfileParameters.DecimalPlaces.Get(historyProfile);
            ReadOnly = HistoryProfileParameters.ReadOnly.Get(historyProfile);
            SamplingPeriodEnabled = HistoryProfileParameters.SamplingPeriodEnabled.Get(historyProfile);
            // The existing TimeSpanValue instances get a new TimeSpan instead of being replaced,
            // because the StringValue handlers from the constructor are attached to these
            // instances.
            SamplingPeriod.TimeSpan = HistoryProfileParameters.SamplingPeriod.Get(historyProfile);
            HysteresisEnabled = HistoryProfileParameters.HysteresisEnabled.Get(historyProfile);
            Hysteresis = HistoryProfileParameters.Hysteresis.Get(historyProfile);
            HysteresisParameter = HistoryProfileParameters.HysteresisParameter.Get(historyProfile);
            HysteresisMinSavePeriod.TimeSpan = HistoryProfileParameters.HysteresisMinSavePeriod.Get(historyProfile);

            var dbKeys = HistoryProfileParameters.DbKeys.Get(historyProfile);
            // A null or empty key list adds no rows.
            if (dbKeys != null && dbKeys.Count() > 0)
            {
                int orderIndex = 0;
                // Loaded rows are numbered 0, 1, 2 and so on in source order. Select is lazy, so
                // the captured counter advances as AddRange enumerates the sequence.
                var items = dbKeys.Select(dbKey => new DbKeyView(dbKey) { OrderIndex = orderIndex++ });
                DbKeys.AddRange(items);
            }
        }

        /// <summary>
        /// Builds a new parameters object on each call instead of changing the one passed to the
        /// constructor.
        /// </summary>
        public HistoryProfileParameters GetHistoryProfile()
        {
            var historyProfile = new HistoryProfileParameters();

            HistoryProfileParameters.Id.Set(historyProfile, Id);
            HistoryProfileParameters.Name.Set(historyProfile, Name);
            HistoryProfileParameters.Url.Set(historyProfile, Url);
            HistoryProfileParameters.User.Set(historyProfile, User);
            HistoryProfileParameters.Password.Set(historyProfile, Password);
            HistoryProfileParameters.DecimalPlaces.Set(historyProfile, DecimalPlaces);
            HistoryProfileParameters.ReadOnly.Set(historyProfile, ReadOnly);
            HistoryProfileParameters.SamplingPeriodEnabled.Set(historyProfile, SamplingPeriodEnabled);
            // A TimeSpanValue with no TimeSpan leaves that parameter unset on the new object
            // instead of writing a value.
            if (SamplingPeriod.TimeSpan.HasValue)
                HistoryProfileParameters.SamplingPeriod.Set(historyProfile, SamplingPeriod.TimeSpan.Value);
            HistoryProfileParameters.HysteresisEnabled.Set(historyProfile, HysteresisEnabled);
            HistoryProfileParameters.Hysteresis.Set(historyProfile, Hysteresis);
            HistoryProfileParameters.HysteresisParameter.Set(historyProfile, HysteresisParameter);
            // Same rule as SamplingPeriod: the minimum save period is written only when its
            // TimeSpan has a value.
            if (HysteresisMinSavePeriod.TimeSpan.HasValue)
                HistoryProfileParameters.HysteresisMinSavePeriod.Set(historyProfile, HysteresisMinSavePeriod.TimeSpan.Value);

            // Keys are written in display order, and OrderIndex itself is not saved. Gaps such as
            // 0, 2 and 5 are lost, and a later Update numbers these rows 0, 1 and 2.
            var dbKeys = DbKeys
                         .OrderBy(i => i.OrderIndex)
                         .Select(i => i.GetDbKey())
                         .ToArray();
            HistoryProfileParameters.DbKeys.Set(historyProfile, dbKeys);

            return historyProfile;
        }

        #region IDisposable implementation

        /// <summary>
        /// The null check guards the field, which is set only at construction.
        /// </summary>
        public void Dispose()
        {
            if (m_Subscription != null)
                m_Subscription.Dispose();
        }
        #endregion
    }
}
