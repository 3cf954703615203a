using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    /// <summary>
    /// Maps group paths to the group items of one template, so data points can be filed under
    /// nested groups and missing groups are created on demand.
    /// </summary>
    internal class DpGroupGenerator : IDisposable
    {
        #region Properties.

        private DpTableTemplate m_DpTableTemplate;
        private Dictionary<string, DpTableItem> m_GroupsDictionary;
        private object m_GroupsDictionary_Lock = new object();

        #endregion

        private DpGroupGenerator(DpTableTemplate dpTableTemplate)
        {
            m_DpTableTemplate = dpTableTemplate;
            // The dictionary is built once, from the groups already in the template. Groups
            // created later are added to it by GetOrCreateGroup.
            m_GroupsDictionary = GetGroupsDictionary(dpTableTemplate.Items);
        }

        /// <summary>
        /// Create <see cref="DpGroupGenerator"/> for specific <see cref="DpTableTemplate"/>.
        /// </summary>
        /// <param name="dpTableTemplate"><see cref="DpTableTemplate"/> to be foundation of generator.</param>
        /// <returns>Generator.</returns>
        public static DpGroupGenerator Create(DpTableTemplate dpTableTemplate)
        {
            var generator = new DpGroupGenerator(dpTableTemplate);
            return generator;
        }

        /// <summary>
        /// Add <see cref="DpTableItem"/>s to group located on specific path.
        /// </summary>
        /// <param name="groupPath">Path of a group.</param>
        /// <param name="dataPointItems">Collection of <see cref="DpTableItem"/>s.</param>
        public void AddDataPointItems(string groupPath, IEnumerable<DpTableItem> dataPointItems)
        {
            // An empty or whitespace path, or a lone backslash, means the root, so the items go
            // straight into the template's top level.
            if (string.IsNullOrWhiteSpace(groupPath) || groupPath == "\\")
            {
                m_DpTableTemplate.Items.AddRange(dataPointItems);
            }
            else
            {
                var dpTableGroup = GetOrCreateGroup(groupPath);
                dpTableGroup.Children.AddRange(dataPointItems);
            }
        }

        /// <summary>
        /// Takes each item out of the group its current path points to, then adds all of them under
        /// groupPath. An item whose old group is not in the dictionary, or does not hold it, stays
        /// where it is and is still added again.
        /// </summary>
        public void UpdateDataPointItems(string groupPath, IEnumerable<DpTableItem> dataPointItems)
        {
            foreach (var dataPointItem in dataPointItems)
            {
                // The old path is read from the item before it is moved, so it names the group the
                // item is leaving.
                var groupPathToBeUpdated = DpTableTemplateHelpers.GetGroupPath(dataPointItem);
                if (string.IsNullOrWhiteSpace(groupPathToBeUpdated) || groupPathToBeUpdated == "\\")
                {
                    if (m_DpTableTemplate.Items.Contains(dataPointItem))
                    {
                        m_DpTableTemplate.Items.Remove(dataPointItem);
                    }
                }
                else
                {
                    if(m_GroupsDictionary.TryGetValue(groupPathToBeUpdated, out var dpTableGroup))
                    {
                        if (dpTableGroup.Children.Contains(dataPointItem))
                        {
                            dpTableGroup.Children.Remove(dataPointItem);
                        }
                    }
                }
            }
            // The items are added only after the removal loop. An item whose old path equals
            // groupPath is therefore not removed again once it is added.
            AddDataPointItems(groupPath, dataPointItems);
        }

        /// <summary>
        /// Get or create a new group of <see cref="DpTableItem"/>s.
        /// </summary>
        /// <param name="groupPath">Path of a group.</param>
        /// <returns>Group of <see cref="DpTableItem"/>s or created <see cref="DpTableItem"/> which represents a group.</returns>
        private DpTableItem GetOrCreateGroup(string groupPath)
        {
            if (m_GroupsDictionary.TryGetValue(groupPath, out var group))
            {
                return group;
            }
            else
            {
                // Trailing backslashes are trimmed before the split. For example, "a\b\" gives
                // parent "a\" and name "b". For "b" alone the index is -1, so the parent is "" and
                // the group goes to the root.
                var trimedPath = groupPath.TrimEnd('\\');
                var index = trimedPath.LastIndexOf('\\');
                var groupParentPath = trimedPath.Substring(0, index + 1); // + 1 because index is position of '\\' (ex. where 'a\b', 'a\' is parent and 'b' is group).
                var groupName = trimedPath.Substring(index + 1);
                var currentNewGroup = DpTableTemplateHelpers.CreateGroup(groupName);
                if (string.IsNullOrWhiteSpace(groupParentPath) || groupParentPath == "\\")
                {
                    m_DpTableTemplate.Items.Add(currentNewGroup);
                }
                else
                {
                    // The recursion creates missing ancestors first. Each level drops the last
                    // segment, so it always ends at the root.
                    var groupParent = GetOrCreateGroup(groupParentPath);
                    groupParent.Children.Add(currentNewGroup);
                }
                // The key is the path as given, trailing backslash included, so "a\b" and "a\b\"
                // are separate keys. Parent paths built above always end with a backslash.
                m_GroupsDictionary.Add(groupPath, currentNewGroup);
                return currentNewGroup;
            }
        }

        /// <summary>
        /// Set the dictionary with key as full path to group and value as DpTableItem.
        /// </summary>
        /// <param name="dpTableItems">Collection of <see cref="DpTableItem"/>s.</param>
        /// <returns>Dictionary with key as full path to group and value as DpTableItem.</returns>
        private static Dictionary<string, DpTableItem> GetGroupsDictionary(IEnumerable<DpTableItem> dpTableItems)
        {
            // Breadth-first walk. Only groups have their children queued, so anything below a
            // non-group item is never visited.
            var groupRee = new Queue<DpTableItem>(dpTableItems);
            var groupDictionary = new Dictionary<string, DpTableItem>();

            while (groupRee.Count > 0)
            {
                var current = groupRee.Dequeue();
                if (current.IsItem("dpt_group"))
                {
                    var path = DpTableTemplateHelpers.GetGroupPath(current);
                    // When two groups share a path, the first one reached, which is the
                    // shallowest, is kept.
                    if (!groupDictionary.ContainsKey(path))
                    {
                        groupDictionary.Add(DpTableTemplateHelpers.GetGroupPath(current), current);
                    }
                    foreach (var child in current.Children)
                    {
                        groupRee.Enqueue(child);
                    }
                }
            }

            return groupDictionary;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            m_GroupsDictionary?.Clear();
        }

        #endregion
    }
}
