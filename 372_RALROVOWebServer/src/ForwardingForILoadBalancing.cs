using System.Collections.Generic;

namespace RALROVO.WebServer {
    /// <summary>
    /// Load balancing strategy for forwarding prefix. This class is viewed from configuration.
    /// </summary>
    public enum LoadBalancingAlgorithm {
        /// <summary>
        /// Listed path prefixes are used in circular order.
        /// </summary>
        RoundRobin
    }

    /// <summary>
    /// Strategy for forwarding path prefix.
    /// </summary>
    internal abstract class TransparentBumperLoadBalancer {
        /// <summary>
        /// Called on every forwarded request, so implementations must be safe for concurrent calls.
        /// </summary>
        public abstract string GetFwdPath();
    }

    internal class NoLoadBalancer : TransparentBumperLoadBalancer {
        string m_FwdPath;

        public NoLoadBalancer(string fwdPath) {
            m_FwdPath = fwdPath;
        }

        public override string GetFwdPath() {
            return m_FwdPath;
        }
    }

    /// <summary>
    /// Interlocked.Increment keeps the counter correct under concurrency. The uint cast keeps the
    /// index non-negative after int overflow.
    /// </summary>
    internal class RoundRobinLoadBalancer : TransparentBumperLoadBalancer {
        int m_Counter;
        int m_Count;
        string[] m_FwdPaths;

        public RoundRobinLoadBalancer(Forwarding forwarding) {
            var fwdPaths = new List<string>();
            foreach (ForwardingItemForLoadBalancing fwdItem in forwarding) {
                fwdPaths.Add(fwdItem.FwdPath);
            }
            m_FwdPaths = fwdPaths.ToArray();
            m_Count = fwdPaths.Count;
            m_Counter = 0;
        }

        public override string GetFwdPath() {
            // increment strategy
            int counter = System.Threading.Interlocked.Increment(ref m_Counter);
            // The first call returns index 1, not 0. With 3 paths, counter 4 gives index 1.
            // m_Count is at least 1, as checked during mapping creation.
            return m_FwdPaths[(int)((uint)counter % (uint)m_Count)];
        }
    }
}
