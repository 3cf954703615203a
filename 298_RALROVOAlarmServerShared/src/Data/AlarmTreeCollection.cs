/*
 * Owns the list of permission trees in a configuration. Outside code can add and read trees, while
 * clearing and bulk filling stay inside this assembly for ServerConfiguration.ReadFrom.
 */
using System.Collections.Generic;
using RALROVO.Core.Access.Tree;
using RALROVO.Core.Collections.Tree;

namespace RALROVO.AlarmServer.Shared.Data
{
    public class AlarmTreeCollection
    {
        private List<PermissionItemTree<AlarmPointTreeItem>> m_AlarmTrees;

        public AlarmTreeCollection()
        {
            m_AlarmTrees = new List<PermissionItemTree<AlarmPointTreeItem>>();
        }

        public void Add(PermissionItemTree<AlarmPointTreeItem> physicalTree)
        {
            m_AlarmTrees.Add(physicalTree);
        }

        /// <summary>
        /// A read-only wrapper over the live list, not a copy, so trees added later show through
        /// it.
        /// </summary>
        public IList<PermissionItemTree<AlarmPointTreeItem>> Items
        {
            get
            {
                return m_AlarmTrees.AsReadOnly();
            }
        }

        internal void Clear()
        {
            m_AlarmTrees.Clear();
        }

        /// <summary>
        /// A null sequence leaves the list unchanged.
        /// </summary>
        internal void AddRange(IEnumerable<PermissionItemTree<AlarmPointTreeItem>> trees)
        {
            if (trees != null)
            {
                m_AlarmTrees.AddRange(trees);
            }
        }
    }
}
