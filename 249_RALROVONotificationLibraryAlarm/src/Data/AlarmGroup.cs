/*
 * Adds to the generic group an alarm group type, an alarm state filter that AlarmGraph passes down
 * to its conditions, a client id and a slash-delimited tree path. The tree path is kept both as
 * the raw string and split into segments. Copy duplicates the filter so that two groups never
 * share one, and the tree path is added to the group's resolver data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Data;

namespace RALROVO.NotificationLibrary.Alarm.Data
{
    public class AlarmGroup : Group
    {
        public const char TreePathDelimiter = '/';

        public AlarmGroupType GroupType { get; set; }
        public AlarmStateTransitionFilter AlarmStateFilter { get; set; }

        private string m_TreePath;
        public string TreePath
        {
            get
            {
                return m_TreePath;
            }
            set
            {
                m_TreePath = value;
                if (!System.String.IsNullOrEmpty(value))
                {
                    //if you want to provide treePath without first tree connection slash char
                    //add such char yourselves -> if exists and before field TreePath is about 
                    //to fill -> first cell filled with String.Empty -> then first (empty) cell will be removed 
                    //and rest of treePath is valid
                    var splitted = value.Split(TreePathDelimiter).ToList();
                    // Only one leading empty segment is dropped. "/a/b" and "a/b" both give [a,
                    // b], while "a/b/" keeps a trailing empty segment: [a, b, ""].
                    if ((splitted.Count > 0) && (String.IsNullOrEmpty(splitted[0])))
                        splitted.RemoveAt(0);
                    m_TreePathParsed = splitted.ToArray();
                }
            }
        }
        private string[] m_TreePathParsed;
        public IEnumerable<string> TreePathParsed
        {
            get
            {
                // Never returns null: until a non-empty TreePath is set, it yields an empty
                // sequence.
                return m_TreePathParsed ?? (new string[] { });
            }
        }

        public string ClientId { get; set; }

        public AlarmGroup()
        {

        }

        public AlarmGroup(Guid id, string version, string name, AlarmGroupType groupType) : base(id, version, name)
        {
            GroupType = groupType;
        }

        public IEnumerable<AlarmGraph> GetAlarmGraphs()
        {
            return NotificationGraphs.OfType<AlarmGraph>();
        }

        public override Group Copy(CopyType copyType)
        {
            AlarmGroup newGroup = base.Copy<AlarmGroup>(copyType);
            if (this.AlarmStateFilter != null)
                newGroup.AlarmStateFilter = this.AlarmStateFilter.Copy(); 
            return newGroup;
        }

        public override ResolverData GetResolverData()
        {
            var resolverData = base.GetResolverData();
            // The type comes from the coalesced value, so it is string even when TreePath is null,
            // while the stored value stays null.
            resolverData.Add(nameof(TreePath), (TreePath ?? String.Empty).GetType(), TreePath);
            return resolverData;
        }
    }
}
