using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Utility
{
    /// <summary>
    /// Directed graph with adjacency list that refuses edges closing a cycle (as the compiler's
    /// graph of 390 does); GetOrdering lists a node and everything reachable from it, each after
    /// all of its predecessors among them.
    /// </summary>
    public class DependencyGraph<T> where T : class
    {
        private readonly Dictionary<T, List<T>> m_AdjacencyGraph = new Dictionary<T, List<T>>();

        private List<T> GetAdjacencyListInternal(T obj)
        {
            List<T> lst;
            if (!m_AdjacencyGraph.TryGetValue(obj, out lst))
            {
                lst = new List<T>();
                m_AdjacencyGraph[obj] = lst;
            }
            return lst;
        }

        /// <summary>
        /// Adds the edge a→b unless b already reaches a (or a equals b); returns whether it was added.
        /// </summary>
        public bool AddEdge(T a, T b)
        {
            if (IsReachable(b, a))
                return false;
            GetAdjacencyListInternal(a).Add(b);
            return true;
        }

        private bool IsReachable(T a, T b)
        {
            var visited = new HashSet<T>();
            var queue = new Queue<T>();
            queue.Enqueue(a);
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (item.Equals(b))
                    return true;
                if (!visited.Add(item))
                    continue;
                foreach (var next in GetAdjacencyListInternal(item))
                    queue.Enqueue(next);
            }
            return false;
        }

        /// <summary>
        /// The node first, then every node reachable from it in topological order (reverse
        /// post-order of a depth-first walk).
        /// </summary>
        public IEnumerable<T> GetOrdering(T start)
        {
            var visited = new HashSet<T>();
            var postOrder = new List<T>();
            Visit(start, visited, postOrder);
            postOrder.Reverse();
            return postOrder;
        }

        /// <summary>
        /// Every node reachable from the given ones (the starts included), each after all of its
        /// predecessors among them (419's library loading and 369's FBD ordering pass their roots).
        /// </summary>
        public IEnumerable<T> GetOrdering(T[] starts)
        {
            var visited = new HashSet<T>();
            var postOrder = new List<T>();
            foreach (var start in starts)
                Visit(start, visited, postOrder);
            postOrder.Reverse();
            return postOrder;
        }

        private void Visit(T node, HashSet<T> visited, List<T> postOrder)
        {
            if (!visited.Add(node))
                return;
            foreach (var next in GetAdjacencyListInternal(node).ToArray())
                Visit(next, visited, postOrder);
            postOrder.Add(node);
        }
    }
}
