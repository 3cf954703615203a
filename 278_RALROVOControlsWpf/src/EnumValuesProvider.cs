/*
 * Lists an enum type's values, optionally narrowed by a name filter, computing them on first read
 * and caching the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Controls.Wpf
{
    public class EnumValuesProvider
    {
        /// <summary>
        /// Once set, later changes to Type or ValuesFilter no longer change Values.
        /// </summary>
        private object                     m_Values;
        public  System.Type                Type          { get; set; }
        public  string                     ValuesFilter  { get; set; }
        public  object                     Values        {
            get {
                if (m_Values != null) return m_Values;
                // Only enum types have System.Enum as base type; the null result is not cached, so
                // this check reruns on each read.
                if (Type.BaseType != typeof(System.Enum)) return null;
                Array arrEnums = Enum.GetValues(Type);
                m_Values = arrEnums;
                if (!string.IsNullOrWhiteSpace(ValuesFilter)) {
                    // Names are lowercased and trimmed, so "Red; blue" yields {"red","blue"} and
                    // matching ignores case.
                    string[] arrValuesFilter = ValuesFilter.ToLowerInvariant()
                                                           .Split(new char[] { ',', ';' },
                                                                  StringSplitOptions.RemoveEmptyEntries)
                                                           .Select(value => value.Trim())
                                                           .ToArray();
                    HashSet<string> includeValuesSet = new HashSet<string>(arrValuesFilter);                                       
                    // Order follows Enum.GetValues, not the filter; filter names matching no
                    // member are ignored.
                    m_Values = arrEnums.Cast<Enum>()
                                       .Where(enumItem => includeValuesSet.Contains(enumItem.ToString().ToLowerInvariant()))
                                       .ToArray();
                }
                return m_Values;
            }
        }
    }
}
