/*
 * Defines the DataGrid column rules for the alarms view as a static definition chunk attached to
 * AlarmsView. There are seven columns: name, state, priority and four timestamps (raise, cancel,
 * acknowledge, reset). Each column has a resource key, a priority, a comparison key, a sort and a
 * filter. Every sort and filter reads its cell value from the row as a pair of value and presence
 * flag. Nullable properties pass through ToValueTuple, so a missing value becomes (default, false)
 * rather than null. Name uses a substring filter, state and priority use equality filters, and the
 * timestamps use range filters.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions.StructExtensions;
using System;

namespace RALROVO.SharkPLC.IDE.Views.Alarms
{
    /// <summary>
    /// DataGrid rules for AlarmsView.
    /// </summary>
    internal static class DataGridRulesAlarmsView
    {
        #region private methods

        /// <summary>
        /// Converts <see cref="Nullable{T}"/> to a value tuple of the value and a flag telling whether the value is present.
        /// </summary>
        /// <typeparam name="T">Value type without <see langword="null"/>-references.</typeparam>
        /// <param name="value">Value to convert.</param>
        /// <returns>The value of <paramref name="value"/> and whether it is present.</returns>
        private static (T, bool) ToValueTuple<T>(T? value) where T : struct
        {
            // The pattern match unwraps the Nullable: a priority of 5 gives (5, true), while null
            // gives (0, false). Sorts and filters should therefore rely on the flag, not the
            // value, to detect an empty cell.
            return value is T x ? (ref_value: x, valid: true) : (ref_value: default, valid: false);
        }

        #endregion private methods

        /// <summary>
        /// Member returning list of rules used by DataGrid.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(AlarmsView))]
        private static readonly IDefinitionChunk m_rules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = target => new SimpleDataGridColumnRules[]
            {
                new ResourceColumnDataGridRules("AlarmsView_Name")
                {
                    // Priorities descend 1000, 900, 700, 600, 500, 400, 300 in array order. Every
                    // getter casts the row to AlarmItemView, so a row of any other type throws
                    // InvalidCastException. For State, a value that is not an AlarmStateWrapper,
                    // including null, yields (null, false), and its equality filter offers
                    // AlarmStateWrapper.KnownStateNames as options. The priority and time filters
                    // start from empty FilterValue inputs, and the time ranges have both bounds
                    // empty. The Rules lambda ignores its target and builds a new array on each
                    // call.
                    Priority = 1000,
                    ComparisonKey = Tuple.Create<string>("@Name"),
                    Sort = new NameStringSort(x => (((AlarmItemView)x).Name, true)),
                    Filter = ContainFilter.Create<string>(x => (((AlarmItemView)x).Name, true), null)
                },
                new ResourceColumnDataGridRules("AlarmsView_State")
                {
                    Priority = 900,
                    ComparisonKey = Tuple.Create<string>("@State"),
                    Sort = Sort.Create<string>(x => ((AlarmItemView)x).State is AlarmStateWrapper state ? (state.Name, true) : ((string)null, false)),
                    Filter = new EqualFilter<string>(x => ((AlarmItemView)x).State is AlarmStateWrapper state ? (state.Name, true) : ((string)null, false), new EnumeratedFilterValue<string> { Options = AlarmStateWrapper.KnownStateNames })
                },
                new ResourceColumnDataGridRules("AlarmsView_Priority")
                {
                    Priority = 700,
                    ComparisonKey = Tuple.Create<string>("@Priority"),
                    Sort = Sort.Create<int>(x => ToValueTuple(((AlarmItemView)x).Priority)),
                    Filter = new EqualFilter<int>(x => ToValueTuple(((AlarmItemView)x).Priority), new FilterValue<int>())
                },
                new ResourceColumnDataGridRules("AlarmsView_RaiseTime")
                {
                    Priority = 600,
                    ComparisonKey = Tuple.Create<string>("@RaiseTime"),
                    Sort = Sort.Create<DateTime>(x => ToValueTuple(((AlarmItemView)x).RaiseTime)),
                    Filter = new RangeFilter<DateTime>(x => ToValueTuple(((AlarmItemView)x).RaiseTime), new RangeFilterValue<DateTime>(new FilterValue<DateTime>(), new FilterValue<DateTime>()))
                },
                new ResourceColumnDataGridRules("AlarmsView_CancelTime")
                {
                    Priority = 500,
                    ComparisonKey = Tuple.Create<string>("@CancelTime"),
                    Sort = Sort.Create<DateTime>(x => ToValueTuple(((AlarmItemView)x).CancelTime)),
                    Filter = new RangeFilter<DateTime>(x => ToValueTuple(((AlarmItemView)x).CancelTime), new RangeFilterValue<DateTime>(new FilterValue<DateTime>(), new FilterValue<DateTime>()))
                },
                new ResourceColumnDataGridRules("AlarmsView_AckedTime")
                {
                    Priority = 400,
                    ComparisonKey = Tuple.Create<string>("@AckedTime"),
                    Sort = Sort.Create<DateTime>(x => ToValueTuple(((AlarmItemView)x).AckedTime)),
                    Filter = new RangeFilter<DateTime>(x => ToValueTuple(((AlarmItemView)x).AckedTime), new RangeFilterValue<DateTime>(new FilterValue<DateTime>(), new FilterValue<DateTime>()))
                },
                new ResourceColumnDataGridRules("AlarmsView_ResetTime")
                {
                    Priority = 300,
                    ComparisonKey = Tuple.Create<string>("@ResetTime"),
                    Sort = Sort.Create<DateTime>(x => ToValueTuple(((AlarmItemView)x).ResetTime)),
                    Filter = new RangeFilter<DateTime>(x => ToValueTuple(((AlarmItemView)x).ResetTime), new RangeFilterValue<DateTime>(new FilterValue<DateTime>(), new FilterValue<DateTime>()))
                },
            }
        };
    }
}
