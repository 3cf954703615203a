/*
 * Gives one method call a log prefix built from the module name, a fresh per-instance identifier
 * and the method name, and exposes a cancellation token through OperationAborted. The names and
 * identifier are fixed at construction. SetLogScopeItems can later attach an items source whose
 * MainInfo items are placed inside the brackets. ToString and SetLogScopeItems share state under
 * one lock, so the prefix can be read from several threads while the source is being replaced.
 */
using System;
using System.Threading;

namespace RALROVO.Core.Logging
{
    public class MethodLogScope : LogScope
    {
        public string ScopeIdentifier
        {
            get
            {
                return m_ScopeIdentifier;
            }
        }
        public string ModuleName
        {
            get
            {
                return m_ModuleName;
            }
        }
        public string MainMethodName
        {
            get
            {
                return m_MainMethodName;
            }
        }
        public override CancellationToken OperationAborted
        {
            get
            {
                return m_OperationAborted;
            }
        }

        private string m_ScopeIdentifier;
        private string m_ModuleName;
        private string m_MainMethodName;
        private CancellationToken m_OperationAborted;
        private ILogScopeItems m_LogScopeItems;
        private int m_LogScopeItemsUsedCount;
        private string m_Prefix;
        private string m_Suffix;
        /// <summary>
        /// Cached prefix; null means it is not yet computed, and SetLogScopeItems clears it so that
        /// a newly attached source is consulted again.
        /// </summary>
        private string m_PrecomputedToString;
        private object m_Lock = new object();

        public MethodLogScope(string moduleName, string mainMethodName, CancellationToken cancellationToken = default(CancellationToken))
        {
            m_ModuleName = moduleName;
            m_MainMethodName = mainMethodName;
            m_OperationAborted = cancellationToken;
            m_ScopeIdentifier = GenerateTraceIdentifier();
        }

        /// <summary>
        /// Yields text shaped like Module[id,Method detail]: and inserts detail right after the
        /// method name with no separator of its own.
        /// </summary>
        private string ComputeToString(string detail = null)
        {
            return $"{m_ModuleName}[{m_ScopeIdentifier},{m_MainMethodName}{detail}]: ";
        }

        private string GenerateTraceIdentifier()
        {
            // Format N gives 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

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
                    // While others can use logScopeItems anytime, we lets other use it twice (be in a mess) then we compute ToString without it
                    if (m_LogScopeItems != null && m_LogScopeItemsUsedCount < 2)
                    {
                        // Trace with a source attached: the first and second calls each rebuild
                        // the items and return without caching, while the third call skips this
                        // branch and caches the plain prefix without any detail.
                        m_LogScopeItemsUsedCount++;
                        var logScopeItems = new LogScopeItems();
                        m_LogScopeItems.AddLogScopeItems(LogScopeLevel.MainInfo, logScopeItems);
                        return ComputeToString(logScopeItems.ToString(m_Prefix, m_Suffix));
                    }

                    // If m_LogScopeItems is already used and was in a mess, the ToString stuff is precomputed.
                    m_PrecomputedToString = ComputeToString();
                }

                return m_PrecomputedToString;
            }
        }
    }
}
