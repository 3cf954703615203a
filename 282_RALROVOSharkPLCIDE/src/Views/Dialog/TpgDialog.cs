/*
 * Backs a dialog that edits a fixed number of schedule entries, optional date-range exceptions and
 * value state descriptions, through four views that share the same data. The schedule is held
 * twice: as graphic items in AddScheduleItemStrategy and as table rows in ScheduleItems. Each view
 * setter converts from the last shown view before switching, so the view being left hands its
 * edits to the other form. Bulk edits set m_SkipValidation so that Validate runs once afterwards
 * rather than on every intermediate change. Reading Result writes rows and exceptions back into
 * the constructor's arrays in place and builds a new state description array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.HelperStructures;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using ColorConverter = System.Windows.Media.ColorConverter;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;


namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    /// <summary>
    /// The result tuple carries the same schedule and exception arrays passed in, so their lengths
    /// fix how many state changes and exceptions can be stored.
    /// </summary>
    public class TpgDialog<T> : DialogLogicBase<(ScheduleDefinition<T>[], ScheduleExceptionDefinition<T>[], StateDescription<T>[])>, ICommandable, ILocallyCommandable
    {
        /// <summary>
        /// Records which view was shown last, so a view setter knows which representation holds the
        /// newest edits and must be converted.
        /// </summary>
        private enum LastView
        {
            Schedule,
            Table,
            Exceptions,
            StateDescriptions
        }

        #region Fields

        private LastView m_LastViewSelected;
        /// <summary>
        /// Set around bulk changes so that the many item and collection events they raise do not
        /// each trigger Validate; callers reset it and call Validate themselves.
        /// </summary>
        private bool m_SkipValidation;
        /// <summary>
        /// Used only when the schedule rows are empty, to create the single row at From 0.
        /// </summary>
        private T m_DefaultValue;
        /// <summary>
        /// Edited in place on every Result read or table Refresh; slots past the used ones get From
        /// 65535.
        /// </summary>
        private ScheduleDefinition<T>[] m_Schedules;
        /// <summary>
        /// Slots with From 0 count as empty, both when loading and when writing back.
        /// </summary>
        private ScheduleExceptionDefinition<T>[] m_Exceptions;
        private StateDescription<T>[] m_StateDescriptions;
        private bool m_ScheduleViewSelected;
        private bool m_TableViewSelected;
        private T m_SelectedValue;

        #region Scheduler

        private bool m_ExceptionsViewSelected;
        private bool m_StateDescriptionsSelected;
        /// <summary>
        /// Holds the graphic schedule as TPGScheduleItem spans with From, To and Value; its events
        /// are wired to Validate in the constructor.
        /// </summary>
        private DefaultAddTPGScheduleItemStrategy m_AddScheduleItemStrategy = new DefaultAddTPGScheduleItemStrategy();
        /// <summary>
        /// Template bound to the add-row inputs; AddItem copies its From and Value into a new row
        /// so later edits to the template do not change added rows.
        /// </summary>
        private ScheduleDefinition<T> m_ItemToAdd = new ScheduleDefinition<T>();
        private ObservableCollection<ScheduleDefinition<T>> m_ScheduleItems = new ObservableCollectionImpl<ScheduleDefinition<T>>();

        #endregion

        #region Scheduler with Exceptions

        /// <summary>
        /// True only when the caller passed a non-empty exception array; it never changes after
        /// construction.
        /// </summary>
        private bool m_ShowExceptionsView;
        private TPGExceptionItem<T> m_ExceptionItemToAdd = new TPGExceptionItem<T>();
        private ObservableCollection<TPGExceptionItem<T>> m_ExceptionItems = new ObservableCollectionImpl<TPGExceptionItem<T>>();

        #endregion

        #region State Description

        private TPGStateDescriptionItem<T> m_StateDescriptionItemToAdd = new TPGStateDescriptionItem<T>();
        private ObservableCollection<TPGStateDescriptionItem<T>> m_StateDescriptionItems = new ObservableCollectionImpl<TPGStateDescriptionItem<T>>();

        #endregion

        private string m_HintMessage;
        private string m_ErrorMessage;

        #endregion

        #region Properties

        #region General

        public bool ScheduleViewSelected
        {
            get { return m_ScheduleViewSelected; }
            set
            {
                // Only the view being selected converts data; a false assignment just stores the
                // flag and revalidates.
                if (value)
                {
                    // The table was edited last, so the rows are rebuilt into graphic spans before
                    // the schedule view shows them.
                    if (m_LastViewSelected == LastView.Table)
                    {
                        m_SkipValidation = true;
                        ScheduleItemsToSchedule();
                        m_SkipValidation = false;
                    }

                    if (m_LastViewSelected == LastView.StateDescriptions)
                    {
                        // Leaving the state description view re-raises the collection binding so
                        // the schedule view reads the edited descriptions.
                        ForceStateDescriptionItemsPropertyChange();
                    }

                    m_LastViewSelected = LastView.Schedule;
                }

                DoPropertyChange(ref m_ScheduleViewSelected, nameof(ScheduleViewSelected), value);
                Validate();
            }
        }

        public bool TableViewSelected
        {
            get { return m_TableViewSelected; }
            set
            {
                if (value)
                {
                    // The graphic schedule was edited last, so its spans are collapsed into rows
                    // before the table shows them.
                    if (m_LastViewSelected == LastView.Schedule)
                    {
                        m_SkipValidation = true;
                        ScheduleToScheduleItems();
                        m_SkipValidation = false;
                    }

                    if (m_LastViewSelected == LastView.StateDescriptions)
                    {
                        ForceStateDescriptionItemsPropertyChange();
                    }

                    m_LastViewSelected = LastView.Table;
                }

                DoPropertyChange(ref m_TableViewSelected, nameof(TableViewSelected), value);
                Validate();
            }
        }

        public T SelectedValue
        {
            get { return m_SelectedValue; }
            set { DoPropertyChange(ref m_SelectedValue, nameof(SelectedValue), value); }
        }

        #endregion

        #region Schedule

        public bool ExceptionsViewSelected
        {
            get { return m_ExceptionsViewSelected; }
            set
            {
                if (value)
                {
                    // Both conversions keep the schedule in step even though this view does not
                    // show it, so switching back to either schedule view or reading Result starts
                    // from current data.
                    if (m_LastViewSelected == LastView.Schedule)
                    {
                        m_SkipValidation = true;
                        ScheduleToScheduleItems();
                        m_SkipValidation = false;
                    }

                    if (m_LastViewSelected == LastView.Table)
                    {
                        m_SkipValidation = true;
                        ScheduleItemsToSchedule();
                        m_SkipValidation = false;
                    }

                    if (m_LastViewSelected == LastView.StateDescriptions)
                    {
                        ForceStateDescriptionItemsPropertyChange();
                    }

                    m_LastViewSelected = LastView.Exceptions;
                }

                DoPropertyChange(ref m_ExceptionsViewSelected, nameof(ExceptionsViewSelected), value);
                Validate();
            }
        }

        public bool StateDescriptionsSelected
        {
            get { return m_StateDescriptionsSelected; }
            set
            {
                if (value)
                {
                    // No StateDescriptions branch here: reselecting this view leaves the
                    // description collection as it is.
                    if (m_LastViewSelected == LastView.Schedule)
                    {
                        m_SkipValidation = true;
                        ScheduleToScheduleItems();
                        m_SkipValidation = false;
                    }

                    if (m_LastViewSelected == LastView.Table)
                    {
                        m_SkipValidation = true;
                        ScheduleItemsToSchedule();
                        m_SkipValidation = false;
                    }

                    m_LastViewSelected = LastView.StateDescriptions;
                }

                DoPropertyChange(ref m_StateDescriptionsSelected, nameof(StateDescriptionsSelected), value);
                Validate();
            }
        }

        public DefaultAddTPGScheduleItemStrategy AddScheduleItemStrategy
        {
            get { return m_AddScheduleItemStrategy; }
            set { DoPropertyChange(ref m_AddScheduleItemStrategy, nameof(AddScheduleItemStrategy), value); }
        }

        public ScheduleDefinition<T> ItemToAdd => m_ItemToAdd;

        public ObservableCollection<ScheduleDefinition<T>> ScheduleItems => m_ScheduleItems;

        #endregion

        #region Schedule with Exceptions

        public bool ShowExceptionsView
        {
            get { return m_ShowExceptionsView; }
            // Private setter: set once in the constructor from whether any exception slots exist.
            private set { DoPropertyChange(ref m_ShowExceptionsView, nameof(ShowExceptionsView), value); }
        }

        public TPGExceptionItem<T> ExceptionItemToAdd => m_ExceptionItemToAdd;

        public ObservableCollection<TPGExceptionItem<T>> ExceptionItems => m_ExceptionItems;

        #endregion

        #region State Descriptions

        public TPGStateDescriptionItem<T> StateDescriptionItemToAdd => m_StateDescriptionItemToAdd;

        public ObservableCollection<TPGStateDescriptionItem<T>> StateDescriptionItems => m_StateDescriptionItems;

        #endregion

        /// <summary>
        /// Each read flushes the current edits into the arrays and sets HasResult, so reading it
        /// has side effects.
        /// </summary>
        public override (ScheduleDefinition<T>[], ScheduleExceptionDefinition<T>[], StateDescription<T>[]) Result => UpdateAndGetResult();

        public string HintMessage
        {
            get => m_HintMessage;
            set => DoPropertyChange(ref m_HintMessage, nameof(HintMessage), value);
        }

        public string ErrorMessage
        {
            get => m_ErrorMessage;
            set
            {
                DoPropertyChange(ref m_ErrorMessage, nameof(ErrorMessage), value);
                // Makes WPF re-query the CanExecute state of commands, since error state may gate
                // them.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #endregion

        #region Constructors
        public TpgDialog(ScheduleDefinition<T>[] schedules, ScheduleExceptionDefinition<T>[] exceptions, StateDescription<T>[] stateDescriptions, T selectedValue, T defaultValue)
        {
            // Stored before the first FixScheduleItems call, which may need it for an empty
            // schedule.
            m_DefaultValue = defaultValue;

            SelectedValue = selectedValue;
            // The add templates start with the caller's selected value.
            ItemToAdd.Value = selectedValue;

            ExceptionItemToAdd.Value = selectedValue;

            m_Schedules = schedules;
            m_Exceptions = exceptions;
            m_StateDescriptions = stateDescriptions;

            ShowExceptionsView = m_Exceptions != null && m_Exceptions.Length > 0;

            // With init true this only sets HasResult; nothing is converted yet because the views
            // are not filled.
            UpdateAndGetResult(true);

            AddScheduleItemStrategy.ItemAdded += Validate;
            AddScheduleItemStrategy.ItemPropertyChanged += Validate;

            // Hooked before the rows are loaded, so every row added later, including the initial
            // ones, gets its PropertyChanged handler and removed rows lose it.
            ScheduleItems.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (ScheduleDefinition<T> i in e.NewItems)
                        i.PropertyChanged += Item_PropertyChanged;
                if (e.OldItems != null)
                    foreach (ScheduleDefinition<T> i in e.OldItems)
                        i.PropertyChanged -= Item_PropertyChanged;
            };

            if (ShowExceptionsView)
            {
                // Only wired when exceptions exist; otherwise ExceptionItems stays empty and
                // unobserved.
                ExceptionItems.CollectionChanged += (s, e) =>
                {
                    if (e.NewItems != null)
                        foreach (TPGExceptionItem<T> i in e.NewItems)
                            i.PropertyChanged += Item_PropertyChanged;
                    if (e.OldItems != null)
                        foreach (TPGExceptionItem<T> i in e.OldItems)
                            i.PropertyChanged -= Item_PropertyChanged;
                };
                ExceptionsToExceptionItems();
            }

            // Sorts only the default view by Value; the underlying collection keeps insertion
            // order, which is the order written back.
            CollectionViewSource.GetDefaultView(StateDescriptionItems).SortDescriptions.Add(new SortDescription(nameof(TPGStateDescriptionItem<T>.Value), ListSortDirection.Ascending));

            // Loads rows from m_Schedules, then builds the graphic spans from them.
            // m_LastViewSelected is still Schedule (the enum default), so selecting the schedule
            // view converts nothing and just validates.
            SchedulesToScheduleItems();
            ScheduleItemsToSchedule();
            ScheduleViewSelected = true;
            ScheduleStateDescriptionsToStateDescriptionItems();

            InitializeCommands();
        }

        #endregion

        /// <summary>
        /// Changes to an item's ErrorMessage are ignored because ValidateExceptions sets that
        /// property on items; reacting to it would run Validate again from inside Validate.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IInputControlValidator.ErrorMessage))
                Validate();
        }

        /// <summary>
        /// Nulling the field and raising the change, then restoring it and raising again, makes
        /// bindings drop and re-read the same collection instance.
        /// </summary>
        private void ForceStateDescriptionItemsPropertyChange()
        {
            ObservableCollection<TPGStateDescriptionItem<T>> tmp = m_StateDescriptionItems;
            m_StateDescriptionItems = null;
            RaisePropertyChanged(nameof(StateDescriptionItems));
            m_StateDescriptionItems = tmp;
            RaisePropertyChanged(nameof(StateDescriptionItems));
        }

        #region Commands

        private void InitializeCommands()
        {
            // Each branch removes the parameter only from the collection of its own type; Validate
            // runs once at the end.
            CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Delete, s =>
                    {
                        if (s is ScheduleDefinition<T> scheduleDefinition)
                        {
                            m_SkipValidation = true;
                            ScheduleItems.Remove(scheduleDefinition);
                            m_SkipValidation = false;
                        }

                        if (ShowExceptionsView && s is TPGExceptionItem<T> tpgExceptionItem)
                        {
                            m_SkipValidation = true;
                            ExceptionItems.Remove(tpgExceptionItem);
                            m_SkipValidation = false;
                        }

                        if (s is TPGStateDescriptionItem<T> tpgStateDescriptionItem)
                        {
                            m_SkipValidation = true;
                            m_StateDescriptionItems.Remove(tpgStateDescriptionItem);
                            m_SkipValidation = false;
                        }

                        Validate();
                    },
                    s =>
                    {
                        // A schedule row can be deleted only while at least two remain; exception
                        // items only when the exception view exists; state descriptions always.
                        if (s is ScheduleDefinition<T>)
                            return ScheduleItems.Count > 1;
                        if (ShowExceptionsView)
                            if (s is TPGExceptionItem<T>)
                                return true;
                        if (s is TPGStateDescriptionItem<T>)
                            return true;

                        return false;
                    }));

            // Adds to whichever view is selected; the schedule view has no branch here since its
            // spans are added through AddScheduleItemStrategy.
            CommandList.Add(new RoutedCommandModel<object>(BaseCommands.AddItem, x =>
                    {
                        if (TableViewSelected)
                        {
                            var item = new ScheduleDefinition<T> {From = ItemToAdd.From, Value = ItemToAdd.Value};
                            m_SkipValidation = true;
                            ScheduleItems.Add(item);
                            m_SkipValidation = false;
                        }

                        if (ExceptionsViewSelected)
                        {
                            m_SkipValidation = true;
                            ExceptionItems.Add(ExceptionItemToAdd.Copy());
                            m_SkipValidation = false;
                        }

                        if (StateDescriptionsSelected)
                        {
                            m_SkipValidation = true;
                            // Value acts as a key: an existing description with an equal Value is
                            // replaced by a copy of the template. For example, adding Value 3 when
                            // 3 is already listed leaves one entry for 3.
                            TPGStateDescriptionItem<T> result = StateDescriptionItems.Where(i => StateDescriptionItemToAdd.Value.Equals(i.Value)).FirstOrDefault();
                            if (result != null)
                                m_StateDescriptionItems.Remove(result);

                            m_StateDescriptionItems.Add(StateDescriptionItemToAdd.Copy());
                            m_SkipValidation = false;
                        }

                        Validate();
                    },
                    x => true));

            // In the table view, rows are written into m_Schedules and read back, which sorts
            // them, merges neighbours with equal values, trims to the array length and drops the
            // padded slots. This changes the caller's array entries before the dialog returns.
            CommandList.Add(new RoutedCommandModel<object>(BaseCommands.Refresh, x =>
                    {
                        if (TableViewSelected)
                        {
                            m_SkipValidation = true;
                            ScheduleItemsToSchedules();
                            SchedulesToScheduleItems();
                            m_SkipValidation = false;
                        }

                        if (ExceptionsViewSelected)
                        {
                            m_SkipValidation = true;
                            FixExceptionItems();
                            m_SkipValidation = false;
                        }

                        Validate();
                    },
                    x => true));
        }

        #endregion

        #region Private Metohds

        private void ClearMessages()
        {
            ErrorMessage = null;
            HintMessage = null;
        }

        private void SetErrorMessage(string errorMessage)
        {
            ErrorMessage = errorMessage;
            HintMessage = null;
        }

        /// <summary>
        /// Hints never overwrite an existing error or an earlier hint, so the first validator's
        /// hint wins.
        /// </summary>
        private void SetHintMessage(string hintMessage)
        {
            if (HintMessage == null && ErrorMessage == null)
            {
                ErrorMessage = null;
                HintMessage = hintMessage;
            }
        }

        /// <summary>
        /// Called with init false on every Result read.
        /// </summary>
        private (ScheduleDefinition<T>[], ScheduleExceptionDefinition<T>[], StateDescription<T>[]) UpdateAndGetResult(bool init = false)
        {
            if (!init)
            {
                m_SkipValidation = true;

                // If the table, exception or description view was last, the rows were already
                // refreshed by the view switch. Only edits in the schedule view still need
                // converting.
                if (m_LastViewSelected == LastView.Schedule)
                    ScheduleToScheduleItems();

                ScheduleItemsToSchedules();

                if (ShowExceptionsView)
                    ExceptionItemsToExceptions();

                StateDescriptionsItemsToScheduleStateDescriptions();

                m_SkipValidation = false;
            }

            HasResult = true;

            // Without an exception view an empty array is returned instead of m_Exceptions.
            return (m_Schedules, ShowExceptionsView ? m_Exceptions : (new ScheduleExceptionDefinition<T>[0]), m_StateDescriptions);
        }

        /// <summary>
        /// Copies m_Schedules into the rows in array order until the first entry with From at or
        /// above 10080; everything after it is ignored, which drops the 65535 padding. Entries are
        /// sorted and cloned, so editing rows never touches the array. Existing row objects are
        /// reused by index to keep their handlers, new ones are appended and surplus rows removed
        /// from the end. For example, From values [480, 1020, 65535] give rows 480 and 1020, then
        /// FixScheduleItems inserts a 0 row with the value of the 1020 row.
        /// </summary>
        private void SchedulesToScheduleItems()
        {
            var tmp = new List<ScheduleDefinition<T>>();
            foreach (ScheduleDefinition<T> i in m_Schedules)
            {
                if (i.From >= 10080)
                    break;
                tmp.Add(i);
            }
            object[] id = tmp.OrderBy(i => i.From).Select(i => i.Clone()).ToArray();

            int idi = 0;
            foreach (object i in id)
            {
                if (ScheduleItems.Count > idi)
                {
                    ScheduleItems[idi].From = ((ScheduleDefinition<T>) i).From;
                    ScheduleItems[idi].Value = ((ScheduleDefinition<T>) i).Value;
                }
                else
                    ScheduleItems.Add((ScheduleDefinition<T>) i);

                idi++;
            }

            for (int i = (ScheduleItems.Count - 1); i >= idi; i--)
                ScheduleItems.RemoveAt(i);

            FixScheduleItems(ScheduleItems);
        }

        /// <summary>
        /// Walks rows in From order and writes only the first row of each run of equal values into
        /// the next free slot; once all slots are used, further value changes are dropped. For
        /// example, rows (0,A),(300,A),(600,B) with four slots give (0,A),(600,B) and two slots
        /// with From 65535; those slots keep their old Value.
        /// </summary>
        private void ScheduleItemsToSchedules()
        {
            FixScheduleItems(ScheduleItems);

            ScheduleDefinition<T>[] sid = ScheduleItems.OrderBy(s => s.From).ToArray();
            int mi = 0;
            ScheduleDefinition<T> mls = null;

            foreach (ScheduleDefinition<T> i in sid)
            {
                if (mls == null || !Equals(mls.Value, i.Value))
                {
                    if (mi < m_Schedules.Length)
                    {
                        m_Schedules[mi].From = i.From;
                        m_Schedules[mi].Value = i.Value;
                        mls = m_Schedules[mi];
                        mi++;
                    }
                }
            }

            for (int i = mi; i < m_Schedules.Length; i++)
            {
                m_Schedules[i].From = 65535;
            }
        }

        /// <summary>
        /// Each sorted row becomes a span ending where the next row starts, and the last ends at
        /// 10080. For example, rows at 0, 480 and 1020 give spans 0–480, 480–1020 and 1020–10080.
        /// The strategy is cleared first, so spans are rebuilt rather than merged.
        /// </summary>
        private void ScheduleItemsToSchedule()
        {
            FixScheduleItems(ScheduleItems);
            ScheduleDefinition<T>[] id = ScheduleItems.OrderBy(s => s.From).ToArray();
            AddScheduleItemStrategy.Items.Clear();
            for (int idi = 0; idi < id.Length; idi++)
            {
                if (idi < (id.Length - 1))
                    AddScheduleItemStrategy.AddItem(new TPGScheduleItem(id[idi].From, id[idi + 1].From, id[idi].Value));
                else
                    AddScheduleItemStrategy.AddItem(new TPGScheduleItem(id[idi].From, 10080, id[idi].Value));
            }
        }

        /// <summary>
        /// Only each span's From is used; a gap between spans is absorbed by the preceding value.
        /// Spans with the same value as the previous span are merged into one row, and rows are
        /// reused by index as in SchedulesToScheduleItems.
        /// </summary>
        private void ScheduleToScheduleItems()
        {
            TPGScheduleItem[] sid = AddScheduleItemStrategy.Items.OrderBy(i => i.From).ToArray();

            int mi = 0;
            ScheduleDefinition<T> mls = null;

            foreach (TPGScheduleItem i in sid)
            {
                if (mls == null || !Equals(mls.Value, i.Value))
                {
                    if (ScheduleItems.Count > mi)
                    {
                        mls = ScheduleItems[mi];
                    }
                    else
                    {
                        mls = new ScheduleDefinition<T>();
                        ScheduleItems.Add(mls);
                    }

                    mls.From = (ushort) i.From;
                    // A span value whose runtime type is not exactly T becomes default(T).
                    mls.Value = i.Value.GetType() == typeof(T) ? (T) i.Value : default(T);
                    mi++;
                }
            }

            for (int i = ScheduleItems.Count - 1; i >= mi; i--)
                ScheduleItems.RemoveAt(i);
        }

        private void ExceptionsToExceptionItems()
        {
            // Slots with From 0 are the empty ones written by ExceptionItemsToExceptions and are
            // skipped.
            ScheduleExceptionDefinition<T>[] ed = m_Exceptions.Where(i => i.From != 0).OrderBy(i => i.From).ToArray();
            ExceptionItems.Clear();
            foreach (ScheduleExceptionDefinition<T> e in ed)
            {
                try
                {
                    var item = new TPGExceptionItem<T>(e.Value);
                    DateValue dvFixed = null;
                    // The decoder reports through dvFixed when it had to correct a stored date;
                    // the user is then shown both the stored and the corrected value.
                    item.DateFrom = TPG.ExceptionUIntToDateValue(e.From, ref dvFixed);
                    if (dvFixed != null)
                        MessageBox.Show(SH.Format(GT._("Value '{0}' is not valid for DateFrom in Exception Item.\nFixed to '{1}'."), dvFixed, item.DateFrom), GT._("Invalid value in Exception item"));
                    item.TimeFrom = TPG.ExceptionUIntToTimeValue(e.From);
                    dvFixed = null;
                    item.DateTo = TPG.ExceptionUIntToDateValue(e.To, ref dvFixed);
                    if (dvFixed != null)
                        MessageBox.Show(SH.Format(GT._("Value '{0}' is not valid for DateTo in Exception Item.\nFixed to '{1}'."), dvFixed, item.DateTo), GT._("Invalid value in Exception item"));
                    item.TimeTo = TPG.ExceptionUIntToTimeValue(e.To);
                    ExceptionItems.Add(item);
                }
                catch (Exception)
                {
                    // Don't add just skip bad item
                }
            }

            // Loaded items are normalised immediately, so the view never shows reversed, empty or
            // mergeable ranges.
            FixExceptionItems();
        }

        /// <summary>
        /// Items beyond the array length are dropped; unused slots are zeroed so the next load
        /// skips them.
        /// </summary>
        private void ExceptionItemsToExceptions()
        {
            FixExceptionItems();
            TPGExceptionItem<T>[] s1d = ExceptionItems.OrderBy(s => s.From).ToArray();
            for (int i = 0; i < m_Exceptions.Length; i++)
            {
                if (i < s1d.Length)
                {
                    m_Exceptions[i].From = s1d[i].From;
                    m_Exceptions[i].To = s1d[i].To;
                    m_Exceptions[i].Value = s1d[i].Value;
                }
                else
                {
                    m_Exceptions[i].From = 0;
                    m_Exceptions[i].To = 0;
                    m_Exceptions[i].Value = default(T);
                }
            }
        }

        /// <summary>
        /// With no stored descriptions the method returns early and leaves the item collection
        /// unchanged.
        /// </summary>
        private void ScheduleStateDescriptionsToStateDescriptionItems()
        {
            if (m_StateDescriptions == null || m_StateDescriptions.Length == 0)
                return;

            IOrderedEnumerable<StateDescription<T>> s4d = m_StateDescriptions.OrderBy(i => i.Value);
            m_StateDescriptionItems.Clear();
            foreach (StateDescription<T> sd in s4d)
            {
                // Colours are stored as strings and parsed with the WPF ColorConverter; writing
                // back uses Color.ToString, which gives the #AARRGGBB form.
                var item = new TPGStateDescriptionItem<T> {Value = sd.Value, Description = sd.Description, Color = (System.Windows.Media.Color) ColorConverter.ConvertFromString(sd.Color)};
                m_StateDescriptionItems.Add(item);
            }
        }

        private void StateDescriptionsItemsToScheduleStateDescriptions()
        {
            // Unlike schedules and exceptions, a new array is built, sized to the current item
            // count and in collection order.
            m_StateDescriptions = new StateDescription<T>[m_StateDescriptionItems.Count];
            for (int i = 0; i < m_StateDescriptionItems.Count; i++)
            {
                m_StateDescriptions[i] = new StateDescription<T>
                {
                    Value = m_StateDescriptionItems[i].Value,
                    Description = m_StateDescriptionItems[i].Description,
                    Color = m_StateDescriptionItems[i].Color.ToString()
                };
            }
        }

        #region Validator

        /// <summary>
        /// The selected view is checked first and exceptions second; since errors replace hints and
        /// only the first hint sticks, the selected view's message takes precedence. In the state
        /// description view nothing is checked and messages stay cleared.
        /// </summary>
        private void Validate()
        {
            if (m_SkipValidation)
                return;

            ClearMessages();

            if (ScheduleViewSelected)
            {
                ValidateSchedule();
                if (ErrorMessage == null)
                    ValidateExceptions();
            }
            else if (TableViewSelected)
            {
                ValidateTable();
                if (ErrorMessage == null)
                    ValidateExceptions();
            }
            else if (ExceptionsViewSelected)
            {
                ValidateExceptions();
                if (ErrorMessage == null)
                    ValidateTable();
            }
        }

        /// <summary>
        /// Collapses the graphic spans into a temporary row list, merging equal neighbours like
        /// ScheduleToScheduleItems, so the count can be checked without touching ScheduleItems.
        /// </summary>
        private void ValidateSchedule()
        {
            TPGScheduleItem[] sid = AddScheduleItemStrategy.Items.OrderBy(item => item.From).ToArray();
            var tmp = new List<ScheduleDefinition<T>>();
            ScheduleDefinition<T> mls = null;

            foreach (TPGScheduleItem i in sid)
            {
                if (mls == null || !Equals(mls.Value, i.Value))
                {
                    mls = new ScheduleDefinition<T>();
                    mls.From = (ushort)i.From;
                    mls.Value = i.Value.GetType() == typeof(T) ? (T)i.Value : default(T);
                    tmp.Add(mls);
                }
            }

            ValidateScheduleItems(tmp);
        }

        private void ValidateTable()
        {
            // Passes a sorted copy, so the row that FixScheduleItems may insert goes into the copy
            // rather than the table.
            ValidateScheduleItems(ScheduleItems.OrderBy(s => s.From).ToList());
        }

        /// <summary>
        /// Repeats the run counting of ScheduleItemsToSchedules: idc counts runs that fit into
        /// m_Schedules and maxDifference counts later items whose value differs from the last run
        /// that fitted. For example, values A,B,C,D,E with four slots give idc 4 and maxDifference
        /// 1, so the error says 5 state changes exceed the available 4.
        /// </summary>
        private void ValidateScheduleItems(IList<ScheduleDefinition<T>> scheduleItems)
        {
            FixScheduleItems(scheduleItems);

            int idc = 0;
            int maxDifference = 0;
            ScheduleDefinition<T> mainLastSchedule = null;

            foreach (ScheduleDefinition<T> i in scheduleItems)
            {
                if (mainLastSchedule == null || !Equals(mainLastSchedule.Value, i.Value))
                {
                    if (idc < m_Schedules.Length)
                    {
                        mainLastSchedule = i;
                        idc++;
                    }
                    else
                        maxDifference++;
                }
            }

            if (maxDifference > 0)
            {
                SetErrorMessage(SH.Format(GT._("Schedule will be converted to {0} state change.", "Schedule will be converted to {0} state changes.", idc + maxDifference), idc + maxDifference) + " " +
                                SH.Format(GT._("It exceeds available {0} state change.", "It exceeds available {0} state changes.", m_Schedules.Length), m_Schedules.Length));
            }

            // Also called after an error, but SetHintMessage then has no effect.
            SetHintMessage(SH.Format(GT._("Schedule will be converted to {0} state change.", "Schedule will be converted to {0} state changes.", idc + maxDifference), idc + maxDifference) + " " +
                           SH.Format(GT._("Available {0} state change.", "Available {0} state changes.", m_Schedules.Length), m_Schedules.Length));
        }

        private void ValidateExceptions()
        {
            if (!ShowExceptionsView)
                return;

            // Resets each item's error first, then flags items whose From is not before To.
            foreach (TPGExceptionItem<T> i in ExceptionItems)
            {
                i.ErrorMessage = null;
                if (i.From >= i.To)
                {
                    string eh = GT._("From must be smaller than To.");
                    SetErrorMessage(eh);
                    i.ErrorMessage = eh;
                }
            }

            int rid = 0;
            var ei1 = new List<TPGExceptionItem<T>>();
            // Each item is compared with all earlier ones; ranges that overlap strictly and carry
            // different values are marked on both items with a shared id number so the pair can be
            // matched in the view.
            foreach (TPGExceptionItem<T> i1 in ExceptionItems)
            {
                foreach (TPGExceptionItem<T> i2 in ei1)
                {
                    if (i1.From < i2.To && i2.From < i1.To && !Equals(i1.Value, i2.Value))
                    {
                        string es1 = GT._("Overlapping exceptions with different values.");
                        SetErrorMessage(es1);
                        i1.ErrorMessage = es1 + " [id: " + rid + "]";
                        i2.ErrorMessage = es1 + " [id: " + rid + "]";
                        rid++;
                    }
                }

                ei1.Add(i1);
            }

            // Simulates the merge that FixExceptionItems performs, with inclusive bounds so
            // touching ranges of equal value merge, to predict how many exceptions will be stored.
            // For example, A on 1–5, A on 4–8 and B on 10–12 merge to two items.
            ei1 = new List<TPGExceptionItem<T>>();
            foreach (TPGExceptionItem<T> i1 in ExceptionItems)
            {
                TPGExceptionItem<T> current = i1.Copy();
                var r = new List<TPGExceptionItem<T>>();

                foreach (TPGExceptionItem<T> i2 in ei1)
                {
                    if (current.From <= i2.To && i2.From <= current.To && Equals(current.Value, i2.Value))
                    {
                        if (current.From > i2.From)
                        {
                            current.DateFrom = i2.DateFrom;
                            current.TimeFrom = i2.TimeFrom;
                        }

                        if (current.To < i2.To)
                        {
                            current.DateTo = i2.DateTo;
                            current.TimeTo = i2.TimeTo;
                        }

                        r.Add(i2);
                    }
                }

                ei1.Add(current);
                foreach (TPGExceptionItem<T> t in r)
                    ei1.Remove(t);
            }

            if (ei1.Count > m_Exceptions.Length)
            {
                SetErrorMessage(SH.Format(GT._("Exceptions list will be trimmed to {0} item.", "Exceptions list will be trimmed to {0} items.", ei1.Count), ei1.Count) + " " +
                                SH.Format(GT._("It exceeds available {0} exception.", "It exceeds available {0} exceptions.", m_Exceptions.Length), m_Exceptions.Length));
            }

            SetHintMessage(SH.Format(GT._("Exceptions list will be merged to {0} item.", "Exceptions list will be merged to {0} items.", ei1.Count), ei1.Count) + " " +
                           SH.Format(GT._("Available {0} exception.", "Available {0} exceptions.", m_Exceptions.Length), m_Exceptions.Length));
        }

        #endregion

        /// <summary>
        /// Normalises the exception list in four steps: zero-length ranges are removed, reversed
        /// ranges get their date and time parts swapped, overlapping or touching ranges with equal
        /// values are merged, and items are reordered by From.
        /// </summary>
        private void FixExceptionItems()
        {
            TPGExceptionItem<T>[] ids = ExceptionItems.Where(i => i.From == i.To).ToArray();
            foreach (TPGExceptionItem<T> item in ids)
                ExceptionItems.Remove(item);

            ids = ExceptionItems.Where(i => i.From > i.To).ToArray();
            foreach (TPGExceptionItem<T> i in ids)
            {
                DateValue tdv = i.DateFrom;
                TimeValue ttv = i.TimeFrom;
                i.DateFrom = i.DateTo;
                i.TimeFrom = i.TimeTo;
                i.DateTo = tdv;
                i.TimeTo = ttv;
            }

            // Iterates a snapshot because the collection is modified inside the loop. Each item,
            // including one already merged away, is replaced by a copy widened over every
            // overlapping equal-valued item still in the collection, and those items are removed.
            // Every surviving item is therefore a new object, which the CollectionChanged handler
            // subscribes to.
            ids = ExceptionItems.ToArray();
            foreach (TPGExceptionItem<T> i in ids)
            {
                TPGExceptionItem<T> current = i.Copy();
                var r = new List<TPGExceptionItem<T>>();

                foreach (TPGExceptionItem<T> i2 in ExceptionItems)
                {
                    if (current.From <= i2.To && i2.From <= current.To && Equals(current.Value, i2.Value))
                    {
                        if (current.From > i2.From)
                        {
                            current.DateFrom = i2.DateFrom;
                            current.TimeFrom = i2.TimeFrom;
                        }

                        if (current.To < i2.To)
                        {
                            current.DateTo = i2.DateTo;
                            current.TimeTo = i2.TimeTo;
                        }

                        r.Add(i2);
                    }
                }

                ExceptionItems.Add(current);
                foreach (TPGExceptionItem<T> ri in r)
                    ExceptionItems.Remove(ri);
            }

            // Sorts by copying field values into the existing items by index rather than moving
            // objects, so item identity per position stays while contents follow From order.
            ids = ExceptionItems.OrderBy(i => i.From).Select(i => i.Copy()).ToArray();
            for (int i = 0; i < ids.Length; i++)
            {
                ExceptionItems[i].DateFrom = ids[i].DateFrom;
                ExceptionItems[i].TimeFrom = ids[i].TimeFrom;
                ExceptionItems[i].DateTo = ids[i].DateTo;
                ExceptionItems[i].TimeTo = ids[i].TimeTo;
                ExceptionItems[i].Value = ids[i].Value;
            }
        }

        /// <summary>
        /// Keeps the rows valid: never empty, and starting at From 0.
        /// </summary>
        private void FixScheduleItems(IList<ScheduleDefinition<T>> scheduleItems)
        {
            ScheduleDefinition<T>[] ids = scheduleItems.OrderBy(s => s.From).ToArray();

            if (ids.Length == 0)
            {
                // schedule needs to be never empty
                var schedule = new ScheduleDefinition<T>();
                schedule.From = 0;
                schedule.Value = m_DefaultValue;
                scheduleItems.Add(schedule);
                return;
            }

            if (ids[0].From != 0)
            {
                // first schedule needs to always begin at 0:0
                // so we duplicate last schedule
                var schedule = new ScheduleDefinition<T>();
                schedule.From = 0;
                // The row taken is the one with the largest From, so the value in force at the end
                // carries over to the start. For example, rows at 480 (A) and 1020 (B) get a new
                // row at 0 with B. The new row is inserted at index 0 of the given list whatever
                // its order.
                schedule.Value = ids.Last().Value;
                scheduleItems.Insert(0, schedule);
            }
        }

        #endregion
    }
}
