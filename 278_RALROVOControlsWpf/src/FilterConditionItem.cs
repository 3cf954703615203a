/*
 * Turns a FilterCondition value into a shared display object. Get returns one cached instance per
 * condition, so the same condition always yields the same object, and ToString gives a short
 * operator symbol. Both lookups use static dictionaries keyed by the same eight conditions.
 */
using System.Collections.Generic;

namespace RALROVO.Controls.Wpf
{
    public class FilterConditionItem
    {
        /// <summary>
        /// Display symbols; Contain and NotContain have no standard operator, so they are shown as
        /// "%" and "!%".
        /// </summary>
        private static Dictionary<FilterCondition, string> m_ToStringDictionary = 
            new Dictionary<FilterCondition, string>
                {
                 {FilterCondition.Equal, "="},
                 {FilterCondition.NotEqual, "≠"},
                 {FilterCondition.Greater, ">"},
                 {FilterCondition.Less, "<"},
                 {FilterCondition.GreaterOrEqual, "≥"},
                 {FilterCondition.LessOrEqual, "≤"},
                 {FilterCondition.Contain, "%"},
                 {FilterCondition.NotContain, "!%"}
                 };

        /// <summary>
        /// One instance per condition, created once when the class is initialized and shared by
        /// every caller of Get.
        /// </summary>
        private static readonly Dictionary<FilterCondition, FilterConditionItem> m_FilterConditionItemsDictionary = 
            new Dictionary<FilterCondition, FilterConditionItem>
                {
                 {FilterCondition.Equal, new FilterConditionItem(FilterCondition.Equal)},
                 {FilterCondition.NotEqual, new FilterConditionItem(FilterCondition.NotEqual)},
                 {FilterCondition.Greater, new FilterConditionItem(FilterCondition.Greater)},
                 {FilterCondition.Less, new FilterConditionItem(FilterCondition.Less)},
                 {FilterCondition.GreaterOrEqual, new FilterConditionItem(FilterCondition.GreaterOrEqual)},
                 {FilterCondition.LessOrEqual, new FilterConditionItem(FilterCondition.LessOrEqual)},
                 {FilterCondition.Contain, new FilterConditionItem(FilterCondition.Contain)},
                 {FilterCondition.NotContain, new FilterConditionItem(FilterCondition.NotContain)}
                 };

        private FilterCondition m_FilterCondition;
        public FilterCondition FilterCondition
        {
            get { return m_FilterCondition; }
            // The setter is public, so changing it on a shared instance changes what Get and
            // ToString give every holder of that instance.
            set { m_FilterCondition = value; }
        }
        private FilterConditionItem(FilterCondition filterCondition)
        {
            FilterCondition = filterCondition;
        }
        /// <summary>
        /// Throws KeyNotFoundException for any value outside the eight keys, such as an undefined
        /// cast integer.
        /// </summary>
        public static FilterConditionItem Get(FilterCondition filterCondition)
        {
            return m_FilterConditionItemsDictionary[filterCondition];
        }

        public override string ToString()
        {
            // The lookup uses the current FilterCondition, with the same KeyNotFoundException for
            // values outside the table.
            return m_ToStringDictionary[FilterCondition];
        }
    }
}
