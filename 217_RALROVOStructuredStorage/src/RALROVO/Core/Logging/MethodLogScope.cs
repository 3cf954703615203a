/*
 * A log scope that renders as the prefix "Module[id,MethodDetail]: ", with a new 32-character hex
 * GUID as its id. Optional scope items add detail to the first two ToString calls after
 * SetLogScopeItems; later calls return a cached prefix without detail.
 */
using System;
using System.Runtime.InteropServices;

namespace RALROVO.Core.Logging
{
    internal class MethodLogScope : LogScope
    {
        // Fields...
        string m_ScopeIdentifier; // custom scope identifier assigned
        string m_ModuleName; // associated module name
        string m_MainMethodName; // method name of entry point
        System.Threading.CancellationToken m_OperationAborted;
        ILogScopeItems m_LogScopeItems;
        /// <summary>
        /// Number of detailed renderings since the last SetLogScopeItems call.
        /// </summary>
        int m_LogScopeItemsUsedCount;
        string m_Prefix, m_Suffix;
        string m_PrecomputedToString;

        /// <summary>
        /// Guards the item fields and the cached string, so SetLogScopeItems and ToString always
        /// work on consistent values.
        /// </summary>
        object m_Lock = new object();

        // Properties
        public string ScopeIdentifier { get { return m_ScopeIdentifier; } }
        public string ModuleName { get { return m_ModuleName; } }
        public string MainMethodName { get { return m_MainMethodName; } }
        public override System.Threading.CancellationToken OperationAborted { get { return m_OperationAborted; } }

        // Constructors...

        public MethodLogScope(string moduleName, string mainMethodName, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            m_ModuleName = moduleName;
            m_MainMethodName = mainMethodName;
            m_OperationAborted = cancellationToken;

            m_ScopeIdentifier = GenerateTraceIdentifier();
        }

        // Methods..

        string ComputeToString(string detail = null)
        {
            // The detail follows the method name with no separator; e.g. module "Engine", method
            // "Lock" and no detail give "Engine[<id>,Lock]: ".
            return string.Format("{0}[{1},{2}{3}]: ", ModuleName, ScopeIdentifier, MainMethodName, detail);
        }

        string GenerateTraceIdentifier()
        {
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
                    // Detailed output is produced at most twice per SetLogScopeItems call and is
                    // not cached; the third call caches the plain form, which lasts until
                    // SetLogScopeItems clears it.
                    if (m_LogScopeItems != null && m_LogScopeItemsUsedCount < 2)
                    {
                        m_LogScopeItemsUsedCount += 1;
                        LogScopeItems detail = new LogScopeItems();
                        m_LogScopeItems.AddLogScopeItems(LogScopeLevel.ShownInToString, detail);
                        return ComputeToString(detail.ToString(m_Prefix, m_Suffix));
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

}
