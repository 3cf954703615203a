using System.Collections.Generic;
using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.Audit.Shared
{
    /// <summary>
    /// Filter for details.
    /// </summary>
    public class AuditDetailItemFilterDetails : List<AuditDetailItemFilter>, ILogScopeItems
    {
        #region Construction

        /// <summary>
        /// Default ctor.
        /// </summary>
        public AuditDetailItemFilterDetails() 
        { }


        /// <summary>
        /// Static instance builder. Used for example by JsonSerializer from Newtonsoft.<br/>
        /// If <paramref name="source"/> array is null then null is returned.
        /// </summary>
        public static AuditDetailItemFilterDetails New(IEnumerable<AuditDetailItemFilter> source)
        {
            // A null source gives null rather than an empty list, so "no filter" stays different
            // from "empty filter".
            if (source == null)
                return null;

            var ret = new AuditDetailItemFilterDetails();
            ret.AddRange(source);
            return ret;
        }

        #endregion




        #region ILogScopeItems interface

        /// <summary>
        /// Implementation of <see cref="ILogScopeItems"/> interface.
        /// </summary>
        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            foreach (var item in this)
            {
                // Every filter adds entries under the same keys, so with several filters the keys
                // repeat for each one.
                logItems.Add("Key", item.Key, false, false);
                logItems.Add("Op", item.Operator, false, false);
                // Missing values are logged as an empty string; values are joined with semicolons.
                logItems.Add("Vals", item.Values == null ? "" : string.Join(";", item.Values), false, false);
                logItems.Add("Case", (item.CaseSensitive ? "Sensitive" : "Insensitive"), false, false);
            }
        }

        #endregion
    }
}
