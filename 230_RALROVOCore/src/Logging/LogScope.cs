/*
 * Describes the context a log entry belongs to, as text for a scope prefix. RequestLogScope
 * identifies either an HTTP request, by its trace identifier and concurrency count, or a direct
 * call, by a fresh GUID, together with a main method name and a cancellation token. Callers may
 * attach an ILogScopeItems source; ToString then asks it to fill a LogScopeItems list and renders
 * that list inside the scope text, caching a plain version once the items have been used.
 * LogScopeItems holds ordered name and value pairs and formats them as a comma-separated list.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

using RALROVO.Core.Rest;

namespace RALROVO.Core.Logging
{
    /// <summary>
    /// Base type exposing only the token that signals the logged operation was aborted.
    /// </summary>
    public abstract class LogScope
    {
        public abstract CancellationToken OperationAborted { get; }
    }

    public class RequestLogScope: LogScope
    {
        private string m_ContextType;
        private string m_ScopeIdentifier;
        private string m_MainMethodName;
        private CancellationToken m_OperationAborted;
        private ILogScopeItems m_LogScopeItems;
        /// <summary>
        /// Counts how many times ToString has rendered the items since the last SetLogScopeItems;
        /// it limits how long the items are re-read.
        /// </summary>
        private int m_LogScopeItemsUsedCount;
        private string m_Prefix;
        private string m_Suffix;
        private string m_PrecomputedToString;

        public HttpContext HttpContext { get; private set; }
        public string ContextType { get { return m_ContextType; } }
        public string ScopeIdentifier { get { return m_ScopeIdentifier; } }
        public string MainMethodName { get { return m_MainMethodName; } }
        public override CancellationToken OperationAborted { get { return m_OperationAborted; } }

        object m_Lock = new object();
        
        public RequestLogScope(string mainMethodName, CancellationToken cancellationToken = default(CancellationToken))
        {
            m_OperationAborted = cancellationToken;
            Init("DirectCall", GenerateTraceIdentifier(), mainMethodName);
        }

        public RequestLogScope(HttpContext httpContext, string mainMethodName)
        {
            HttpContext = httpContext;
            // A null context gives a token that is never cancelled and a generated identifier.
            m_OperationAborted = httpContext?.RequestAborted ?? default(CancellationToken);
            string scopeIdentifier = httpContext == null ? GenerateTraceIdentifier() : httpContext.TraceIdentifier?.Replace(":", "");
            RequestScope_StartInfo requestInfo = httpContext?.Items != null && httpContext.Items.TryGetValue(typeof(RequestScope_StartInfo), out object info) ? info as RequestScope_StartInfo : null;
            // Appends the concurrency count from the request's Items, formatted with at least two
            // digits, e.g. 3 becomes ",concur:03".
            if (requestInfo != null) { scopeIdentifier += $",concur:{requestInfo.ConcurrentRequests:00}"; }
            Init("REQ", scopeIdentifier, mainMethodName);
        }

        private void Init(string contextType, string scopeIdentifier, string mainMethodName)
        {
            m_ContextType = contextType;
            m_ScopeIdentifier = scopeIdentifier;
            m_MainMethodName = mainMethodName;
        }

        private string ComputeToString(string detail = null)
        {
            // E.g. context REQ, identifier abc and method Get with no detail give "REQ[abc,Get]:
            // "; any detail text follows the method name inside the brackets.
            return $"{m_ContextType}[{m_ScopeIdentifier},{m_MainMethodName}{detail}]: ";
        }

        private string GenerateTraceIdentifier()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Replacing the items resets the use counter and drops the cached text, so the next
        /// ToString renders the new items.
        /// </summary>
        public void SetLogScopeItems(ILogScopeItems logScopeItems, string prefix, string suffix)
        {
            lock (m_Lock)
            {
                m_LogScopeItems = logScopeItems;
                m_LogScopeItemsUsedCount = 0;
                m_PrecomputedToString = null;
                m_Prefix = prefix;
                m_Suffix = suffix;
            }
        }

        public override string ToString()
        {
            lock (m_Lock)
            {
                if (m_PrecomputedToString == null)
                {
                    // The first two calls after SetLogScopeItems render the items fresh and cache
                    // nothing; the third caches the plain text, which is returned from then on.
                    // With a debugger attached the items are rendered on every call. Without items
                    // the plain text is cached at once.
                    if (m_LogScopeItems != null && (m_LogScopeItemsUsedCount < 2 || Debugger.IsAttached))
                    {
                        m_LogScopeItemsUsedCount++;
                        LogScopeItems logScopeItems = new LogScopeItems();
                        // Only items for LogScopeLevel.MainInfo are requested for the scope text.
                        m_LogScopeItems.AddLogScopeItems(LogScopeLevel.MainInfo, logScopeItems);
                        return ComputeToString(logScopeItems.ToString(m_Prefix, m_Suffix));
                    }

                    else
                    {
                        m_PrecomputedToString = ComputeToString();
                    }
                }

                return m_PrecomputedToString;
            }
        }
    }

    /// <summary>
    /// Ordered name and value pairs rendered as text; the list is created on the first add and
    /// locked for each add and each render.
    /// </summary>
    public class LogScopeItems
    {
        private List<Tuple<string, object>> m_Items;

        public int Count { get { return m_Items?.Count ?? 0; } }
        /// <summary>
        /// A flag is stored with the shared sentinel object, so ToString prints only its name.
        /// </summary>
        public void Add(string flag) { Add(flag, flagObject, true, true); }
        public void Add(string name, object value, bool addIfNull = true, bool addIfEmpty = true)
        {
            bool addIt = true;
            if (!addIfNull && value == null) { addIt = false; }
            else if (!addIfEmpty)
            {
                // With addIfEmpty false, empty strings, Guid.Empty, DateTime.MinValue and
                // TimeSpan.Zero are skipped; other values, including empty collections, are kept.
                if (value is string && string.IsNullOrEmpty((string)value) ||
                    value is Guid && (Guid)value == Guid.Empty ||
                    value is Guid? && ((Guid?)value).Value == Guid.Empty ||
                    value is DateTime && (DateTime)value == DateTime.MinValue ||
                    value is DateTime? && ((DateTime?)value).Value == DateTime.MinValue ||
                    value is TimeSpan && (TimeSpan)value == TimeSpan.Zero ||
                    value is TimeSpan? && ((TimeSpan?)value).Value == TimeSpan.Zero)
                {
                    addIt = false;
                }
            }

            if (addIt)
            {
                m_Items = m_Items ?? new List<Tuple<string, object>>();
                lock (m_Items) { m_Items.Add(new Tuple<string, object>(name, value)); }
            }
        }

        /// <summary>
        /// Nested items are gathered at the requested level into a new list. An empty list is kept
        /// only when addIfEmpty is true, and a null source is recorded as a null value unless
        /// addIfNull is false.
        /// </summary>
        public void AddSubItems(string name, ILogScopeItems subItems, LogScopeLevel level, bool addIfNull = true, bool addIfEmpty = true)
        {
            if (subItems != null)
            {
                LogScopeItems subScopeItems = new LogScopeItems();
                subItems.AddLogScopeItems(level, subScopeItems);
                if (subScopeItems.Count > 0 || addIfEmpty) { Add(name, subScopeItems); }
            }

            else { Add(name, null, addIfNull, true); }
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        static object flagObject;
        static LogScopeItems()
        {
            flagObject = new object();
        }

        public string ToString(string prefix, string suffix)
        {
            // Returning null when nothing was ever added lets ComputeToString omit the detail,
            // prefix and suffix included.
            if (m_Items == null) { return null; } 

            StringBuilder result = new StringBuilder();
            if (prefix != null) { result.Append(prefix); }

            lock (m_Items)
            {
                int lastAppendedPosition = result.Length;
                for (int i = 0; i < m_Items.Count; i++)
                {
                    // A separator is written only when the previous item appended text, so an
                    // unnamed null item leaves no stray comma. E.g. items a=1, flag f and b="x"
                    // render as "a:1, f, b:'x'".
                    if (result.Length > lastAppendedPosition) { result.Append(", "); lastAppendedPosition = result.Length; }

                    var pair = m_Items[i];
                    var name = pair.Item1;
                    var value = pair.Item2;

                    bool hasName = !string.IsNullOrEmpty(name);
                    if (hasName) { result.Append(name); }

                    // The sentinel marks a flag, so neither colon nor value follows its name.
                    // Strings are quoted, date times are shown as day.month.year time plus Kind,
                    // named nested lists are wrapped in parentheses, and byte arrays are reduced
                    // to their length, e.g. "16 B".
                    if (value != flagObject)
                    {
                        if (hasName) { result.Append(":"); }

                        if (value == null)
                        {
                            if (hasName) { result.Append("null"); }
                        }

                        else if (value is string) { result.AppendFormat("'{0}'", (string)value); }
                        else if (value is DateTime) { var dateTime = (DateTime)value; result.AppendFormat("{0} {1}", dateTime.ToString("dd.MM.yyyy HH:mm:ss"), dateTime.Kind); }
                        else if (value is DateTime?)
                        {
                            var dateTime = (DateTime?)value;
                            if (dateTime.HasValue) { result.AppendFormat("{0} {1}", dateTime.Value.ToString("dd.MM.yyyy HH:mm:ss"), dateTime.Value.Kind); }
                            else { result.Append("null"); }
                        }

                        else if (value is LogScopeItems) { if (hasName) { result.Append("("); }  result.Append((LogScopeItems)value); if (hasName) { result.Append(")"); } }
                        else if (value is byte[]) { result.AppendFormat("{0} B", ((byte[])value).Length); }
                        else { result.Append(value); }
                    }
                }
            }

            if (suffix != null) { result.Append(suffix); }

            return result.ToString();
        }
    }
}
