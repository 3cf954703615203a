/*
 * Turns a global-search scope into display text for a one-way binding, by looking it up in a
 * per-instance table.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Collections.Generic;

using RALROVO.Core.Gettext;

using static RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures.GlobalSearchInfo;

namespace RALROVO.SharkPLC.IDE.Controls.Converters
{
    public class GlobalSearchScopeToLocalizedScopeConverter : IValueConverter
    {
        /// <summary>
        /// The GT._ calls run once per converter instance, when it is constructed, so the texts
        /// stay fixed from then on.
        /// </summary>
        private Dictionary<ScopeType, string> m_Dictionary = new Dictionary<ScopeType, string>()
        {
            { ScopeType.CurrentProject , GT._("Current Project") },
            { ScopeType.Solution       , GT._("Entire Solution") }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ( value != null )
            {
                // A non-null value that is not a ScopeType makes this cast throw. Null, and scopes
                // missing from the table, fall through and are returned unchanged.
                ScopeType scopeType = (ScopeType)value;
                if ( m_Dictionary.ContainsKey(scopeType) )
                {
                    return m_Dictionary[scopeType];
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
