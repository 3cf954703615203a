/*
 * Represents one alarm point as a context-data item. It holds the identity (the project and point
 * guids, combined into the item id), names, value, incident, the alarm state with its previous
 * state and change time, a time zone and two tree paths. Setting ProjectName, PointName or
 * ProjectGroupName rebuilds the full tree path: the project group path with a leading ROOT segment
 * removed, prefixed with the project name and suffixed with the point name. Copies are shallow,
 * and resolver data is gathered by reflection over all public properties under the "AP" prefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using RALROVO.Core.Time;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;

namespace RALROVO.NotificationLibrary.Alarm.Data
{
    [DebuggerDisplay("{m_PointFullTree}")]
    public class AlarmPoint : IConditionEvalCtxDataItem, IJsonType
    {
        private Guid m_PointId; 
        private string m_PointName;
        private Guid m_ProjectId;
        private string m_ProjectName;
        private string m_ProjectGroupName;     
        private string m_PointFullTree;       
        private string[] m_PointFullTreeParsed;
        private string m_TimeZoneId;
        private TimeZoneInfo m_TimeZoneInfo;
        private string m_TreePath;
        private string[] m_TreePathParsed;
        private string m_Id;

        public string PointAlarmName { get; set; }

        public Guid PointId
        {
            get { return m_PointId; }
            set
            {
                // Each time PointId or ProjectId is set, the id is rebuilt; until one of them has
                // been set, GetId returns null.
                m_PointId = value;
                SetId();
            }
        }

        public string PointName
        {
            get { return m_PointName; }
            set
            {
                m_PointName = value;
                RefreshProjectGroupNameParsed();
            }
        }

        public string PointValue { get; set; }

        public DateTime? PointTime { get; set; }

        public Guid ProjectId
        {
            get { return m_ProjectId; }
            set
            {
                m_ProjectId = value;
                SetId();
            }
        }

        public string ProjectName
        {
            get { return m_ProjectName; }
            set
            {
                m_ProjectName = value;
                RefreshProjectGroupNameParsed();
            }
        }

        public Guid IncidentId { get; set; }

        public string ProjectGroupName
        {
            get { return m_ProjectGroupName; }
            set
            {
                // The value is normalized when set. For example, "/ROOT/Site/Hall" is stored as
                // "Site/Hall", and null or empty becomes an empty string.
                var splitted = AlarmPoint.ParseTreePath(value, "ROOT", null, null);
                m_ProjectGroupName = String.Join(AlarmGroup.TreePathDelimiter.ToString(), splitted);
                RefreshProjectGroupNameParsed();
            }
        }


        public string PointFullTree
        {
            get { return m_PointFullTree ?? String.Empty; }
        }

        public IEnumerable<string> PointFullTreeParsed
        {
            get
            {
                return m_PointFullTreeParsed ?? (new string[] { });
            }
        }

        public AlarmState State { get; set; }

        public AlarmState PreviousState { get; set; }

        public DateTime? StateLastChange { get; set; }

        public string Log { get; set; }

        public string ProjectTimeZoneId
        {
            get
            {
                return m_TimeZoneId;
            }
            set
            {
                m_TimeZoneId = value;
                if (!String.IsNullOrEmpty(value))
                {
                    // The zone is resolved once, when the id is set, and GetProjectTimeZone
                    // returns the cached result. A null or empty id clears it.
                    m_TimeZoneInfo = TimeZoneHub.FindZone(value);
                }
                else
                {
                    m_TimeZoneInfo = null;
                }
            }
        }

        public TimeZoneInfo GetProjectTimeZone()
        {
            return m_TimeZoneInfo;
        }

        public string TreePath
        {
            get
            {
                return m_TreePath;
            }
            set
            {
                // The path is normalized without omitting any segment: "/a/b" is stored as "a/b",
                // and null is stored as an empty string with an empty segment array.
                m_TreePathParsed = AlarmPoint.ParseTreePath(value, null, null, null);
                m_TreePath = String.Join(AlarmGroup.TreePathDelimiter.ToString(), m_TreePathParsed);
            }
        }

        public IEnumerable<string> TreePathParsed
        {
            get
            {
                return m_TreePathParsed ?? (new string[] { });
            }
        }

        public AlarmPoint()
        {
        }

        public AlarmPoint(Guid pointId, string pointName, AlarmState state)
        {
            PointId = pointId;
            PointName = pointName;
            State = state;
        }

        public void ChangeAlarmStateProperties(AlarmState newState)
        {
            ChangeAlarmStateProperties(newState, DateTime.UtcNow);
        }

        public void ChangeAlarmStateProperties(AlarmState newState, DateTime stateChangeTime)
        {
            // Setting the current state again changes nothing, so PreviousState and
            // StateLastChange keep describing the last real transition.
            if (newState != State)
            {
                PreviousState = State;
                StateLastChange = stateChangeTime;
                State = newState;
            }
        }

        private void SetId()
        {
            // The id is the project id, an underscore, then the point id, with both guids in their
            // default string format.
            m_Id = String.Format("{0}_{1}", m_ProjectId, m_PointId);
        }

        public string GetId()
        {
            return m_Id;
        }

        public IConditionEvalCtxDataItem Copy()
        {
            // MemberwiseClone is shallow: the parsed path arrays and the TimeZoneInfo are shared
            // with the original. Value fields and immutable strings need no deeper copy.
            return (IConditionEvalCtxDataItem) MemberwiseClone();
        }

        public AlarmPoint CopyTyped()
        {
            return (AlarmPoint)Copy(); 
        }

        public ResolverData GetResolverData()
        {
            var resolverData = new ResolverData("AP"); //AlarmPoint prefix

            // GetType() returns the runtime type, so properties declared by a derived class are
            // included too. Each value is read through its getter, so PointFullTree gives an empty
            // string rather than null.
            var props = GetType().GetProperties();
            foreach (PropertyInfo prop in props)
            {
                resolverData.Add(prop.Name, prop.PropertyType, prop.GetValue(this));
            }

            return resolverData;
        }

        private void RefreshProjectGroupNameParsed()
        {
            // For example, group "Site/Hall", project "P1" and point "Pump" give [P1, Site, Hall,
            // Pump] and a PointFullTree of "P1/Site/Hall/Pump". With an empty group path, only
            // whichever of the project and point names are non-empty remain.
            m_PointFullTreeParsed = ParseTreePath(m_ProjectGroupName, "ROOT", m_ProjectName, m_PointName);
            m_PointFullTree = String.Join(AlarmGroup.TreePathDelimiter.ToString(), m_PointFullTreeParsed);
        }

        private static string[] ParseTreePath(string treePath, string omitFromLeft, string first, string last)
        {
            if (!String.IsNullOrEmpty(treePath))
            {
                var splitted = AlarmPoint.SplitTreePath(treePath);
                //remove omitFromLeft
                if (!String.IsNullOrEmpty(omitFromLeft))
                {
                    List<string> splittedOmit = AlarmPoint.SplitTreePath(omitFromLeft);
                    // Leading segments are removed only while they match the omit path's segments
                    // in order. "ROOT/Site" with omit "ROOT" gives [Site], while "Site/ROOT" is
                    // left unchanged.
                    while ((splitted.Count > 0) && (splittedOmit.Count > 0) && (splitted[0] == splittedOmit[0]))
                    {
                        splitted.RemoveAt(0);
                        splittedOmit.RemoveAt(0);
                    }
                }
                if (!String.IsNullOrEmpty(first))
                    splitted.Insert(0, first);
                if (!String.IsNullOrEmpty(last))
                    splitted.Add(last);
                return splitted.ToArray();
            }
            else
                return new[] { first, last }.Where(s => !String.IsNullOrEmpty(s)).ToArray();
        }

        private static List<string> SplitTreePath(string treePath)
        {
            // Only one leading empty segment, produced by a leading delimiter, is dropped; empty
            // segments anywhere else stay.
            var splitted = treePath.Split(AlarmGroup.TreePathDelimiter).ToList();
            if ((splitted.Count > 0) && (String.IsNullOrEmpty(splitted[0])))
                splitted.RemoveAt(0);
            
            return splitted;
        }
    }
}
