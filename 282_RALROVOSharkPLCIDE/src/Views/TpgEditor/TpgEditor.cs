/*
 * Edits a weekly time program shared by one or more target objects. The constructor reads each
 * target's TimeProgramDefinition through the getter, builds editors for schedules, exceptions,
 * state descriptions and the default value, and sets IsMultipleValues when the targets disagree.
 * UpdateTPGControl turns those editors into week-long schedule items and colored description items
 * for display. The Open command edits everything in a TpgDialog, writes the result back through
 * the wrapped property view, commits it, and rebuilds the display. Open and Reset both do nothing
 * while values are mixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using static RALROVO.SharkPLC.IDE.Definitions.View.PropertyGridRules;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.SharkPLC.IDE.Views.TpgEditor
{
	public class TpgEditor<T> : ViewModelBase, ILocallyCommandable
	{
		#region Variables&Properties
		#region Fields
		#region Implicit
		/// <summary>
		/// Receives the display intervals, and UpdateSchedules clears and refills whichever
		/// strategy is set when it runs.
		/// </summary>
		private IAddTPGScheduleItemStrategy m_AddScheduleItemStrategy = new DefaultAddTPGScheduleItemStrategy();
		#endregion
		private IEnumerable<TPGStateDescriptionItem<T>> m_StateDescriptionItems;

		/// <summary>
		/// The targets and the getter are kept so that Reset can regenerate the editors from the
		/// same objects.
		/// </summary>
		private object[] m_Targets;
		private Func<object, TimeProgramDefinition<T>> m_Getter;
		/// <summary>
		/// This is the fallback used when a target has no StateDescriptions of its own, and the set
		/// that Reset restores; it may be null.
		/// </summary>
		private StateDescription<T>[] m_DefaultDescriptions;
		#endregion

		#region Properties
		public string Hint { get; private set; }

		/// <inheritdoc />
		public bool IsWritable => true;

		public ScheduleEditor<T>[] Schedules { get; private set; }
		public ScheduleExceptionEditor<T>[] Exceptions { get; private set; }
		public SimplePropertyView<StateDescription<T>[]> DescriptionsEditor { get; private set; }
		public SimplePropertyView<T> DefaultValue { get; private set; }

		public bool IsMultipleValues { get; private set; }

		public IAddTPGScheduleItemStrategy AddScheduleItemStrategy
		{
		    get { return m_AddScheduleItemStrategy; }
		    set { DoPropertyChange(ref m_AddScheduleItemStrategy, nameof(AddScheduleItemStrategy), value); }
		}

		public IEnumerable<TPGStateDescriptionItem<T>> StateDescriptionItems
		{
		    get
		    {
		        return m_StateDescriptionItems;
		    }
		    set
		    {
                DoPropertyChange(ref m_StateDescriptionItems, nameof(StateDescriptionItems), value);
            }
		}
		#endregion
        #endregion

        #region Constructors
        private TpgEditor(SimplePropertyViewWrapper<TimeProgramDefinition<T>> propertyView, object[] targets, Func<object, TimeProgramDefinition<T>> getter, T selectedValue, StateDescription<T>[] defaultDescriptions)
		{
			m_Targets = targets;
			m_Getter = getter;
			m_DefaultDescriptions = defaultDescriptions;
            IsMultipleValues = false;

            Schedules = ScheduleEditor<T>.Generate(targets, getter);
            // Distinct().Count() != 1 is true when the targets hold different values for a
            // schedule slot, for example two targets starting at 480 and 540.
            IsMultipleValues |= Schedules.Any(s => s.Values.Distinct().Count() != 1);

            Exceptions = ScheduleExceptionEditor<T>.Generate(targets, getter);
            IsMultipleValues |= Exceptions.Any(e => e.Values.Distinct().Count() != 1);

            // A null value here is taken to mean the targets have differing descriptions, so the
            // whole editor counts as mixed.
            DescriptionsEditor = (SimplePropertyView<StateDescription<T>[]>)SimplePropertyGrid.GenerateSingle(this, targets.Select(t => getter(t)).ToArray(), "descriptions", x => x.StateDescriptions ?? defaultDescriptions, (x, value) => x.StateDescriptions = value, defaultDescriptions, PropertyFlags.DefaultView | PropertyFlags.Undoable, new CommonWrappingRules<object>());
		    if (DescriptionsEditor.Value == null) IsMultipleValues = true;

            var dvs = targets.Select(t => getter(t)).ToArray();
		    // The setter is a no-op, so edits made through this view never reach the targets; for
		    // a value-type T, the null check below can never be true.
		    DefaultValue = (SimplePropertyView<T>)SimplePropertyGrid.GenerateSingle(this, dvs, "defaultvalue", x => x.DefaultValue, (x, value) => { }, default(T), PropertyFlags.DefaultView | PropertyFlags.Undoable, new CommonWrappingRules<object>());
		    if (DefaultValue.Value == null) IsMultipleValues = true;

            UpdateTPGControl();

            #region Commands
            CommandList.Add(new RoutedCommandModel<object>(TpgEditorCommands.Open, async x =>
			{
			    // Mixed values cannot be shown in one dialog, so the command returns without
			    // opening it.
			    if (IsMultipleValues) return;
			    var dialog = new TpgDialog<T>(Schedules.Select(s => new ScheduleDefinition<T>{From = s.StartingMinuteEditor.Value, Value = s.StateEditor.Value}).ToArray(), Exceptions.Select(s => new ScheduleExceptionDefinition<T>{From = s.StartingMinuteEditor.Value, To = s.EndingMinuteEditor.Value, Value = s.StateEditor.Value}).ToArray(), DescriptionsEditor.Value, selectedValue, DefaultValue.Value);
				var result = await dialog.ShowAsync(GT._("TPG Editor"));
				if (!result.HasValue) return;

				var timeProgramDefinition = new TimeProgramDefinition<T> { Schedules = result.Value.Item1, Exceptions = result.Value.Item2, StateDescriptions = result.Value.Item3 };
				// The definition is assigned only when the dialog produced a different one, and
				// the commit then needs an "editable" view that implements IEditable.
				if (!propertyView.Value.Equals(timeProgramDefinition)) propertyView.Value = timeProgramDefinition;

                ((propertyView.AllViews["editable"]) as IEditable).CommitChanges();

                UpdateTPGControl();
            }, x => true));
            #endregion
        }
        #endregion

        #region Methods

        #region Internal
        /// <summary>
        /// Both steps read the current editors, so this must run after any change to Schedules,
        /// Exceptions or DescriptionsEditor.
        /// </summary>
        public void UpdateTPGControl()
        {
            UpdateSchedules();
            UpdateStateDescriptions();
        }

        private void UpdateSchedules()
        {
            var scheduleList = new List<ScheduleDefinition<T>>();
            foreach (var s in Schedules)
            {
                // 7*24*60 = 10080 minutes is one week; the loop stops at the first schedule
                // starting at or past that minute, so any schedules after it are dropped too.
                if (s.StartingMinuteEditor.Value >= 7 * 24 * 60) break;

                scheduleList.Add(new ScheduleDefinition<T>{ From = s.StartingMinuteEditor.Value, Value = s.StateEditor.Value});
            }

            var schedule2List = scheduleList.OrderBy(i => i.From).ToList();

            // An empty list falls back to one all-week interval with DefaultValue. Otherwise, when
            // the first start is not 0, the week's last value is carried over to minute 0 as the
            // week wraps.
            if (schedule2List.Count() == 0)
            {
                var def = new ScheduleDefinition<T> { From = 0, Value = DefaultValue.Value };
                schedule2List.Add(def);
            }
            else if (schedule2List.First().From != 0)
            {
                var def = new ScheduleDefinition<T> { From = 0, Value = schedule2List.Last().Value };
                schedule2List.Insert(0, def);
            }

            AddScheduleItemStrategy.Items.Clear();
            // A full-week background item holding default(T) is added before the real intervals.
            AddScheduleItemStrategy.AddItem(new TPGScheduleItem(0, 7*24*60, default(T)));
            // Each interval runs to the next start, and the last one runs to minute 10080; for
            // example, starts 480 (A) and 1020 (B) give 0–480 B, 480–1020 A and 1020–10080 B.
            for (int i = 0; i < schedule2List.Count; i++)
            {
                if(i < schedule2List.Count - 1)
                   AddScheduleItemStrategy.AddItem(new TPGScheduleItem((int)schedule2List[i].From, (int)schedule2List[i + 1].From, schedule2List[i].Value));
                else
                   AddScheduleItemStrategy.AddItem(new TPGScheduleItem((int)schedule2List[i].From, 7*24*60, schedule2List[i].Value));
            }
        }

        private void UpdateStateDescriptions()
        {
            var items = new List<TPGStateDescriptionItem<T>>();
            // With mixed values the list stays empty, so any descriptions already shown are
            // cleared.
            if (!IsMultipleValues)
            {
                var descriptions = DescriptionsEditor.Value;
                if (descriptions != null)
                {
                    foreach (var description in descriptions)
                    {
                        // ColorConverter.ConvertFromString throws on a string it cannot parse, so
                        // each description's Color must be a valid WPF color string.
                        var item = new TPGStateDescriptionItem<T>()
                        {
                            Value = description.Value,
                            Description = description.Description,
                            Color = (Color)ColorConverter.ConvertFromString(description.Color)
                        };
                        items.Add(item);
                    }
                }
            }
            StateDescriptionItems = items;
        }

        public void Reset()
        {
            // Regenerates the schedule and exception editors from the stored targets and restores
            // the default descriptions, leaving DefaultValue as it is.
            if (!IsMultipleValues)
            {
                this.Schedules = ScheduleEditor<T>.Generate(this.m_Targets, this.m_Getter);
                this.Exceptions = ScheduleExceptionEditor<T>.Generate(this.m_Targets, this.m_Getter);

                this.DescriptionsEditor.Value = this.m_DefaultDescriptions;

                UpdateTPGControl();
            }
        }
        #endregion

        #region Static
        public static TpgEditor<T> Create(SimplePropertyViewWrapper<TimeProgramDefinition<T>> propertyView, object[] targets, Func<object, TimeProgramDefinition<T>> getter, T selectedValue, StateDescription<T>[] defaultDescriptions = null)
		{
			// With no targets, Create returns null instead of an editor, so callers must check the
			// result.
			if (targets.Length == 0) return null;
			return new TpgEditor<T>(propertyView, targets, getter, selectedValue, defaultDescriptions);
        }

        #endregion
        #endregion
    }
}
