/*
 * Holds path-based selectors for alarm points: a project id, a tree id, a root flag and a list of
 * paths. Each path is a list of typed path items, and each item has a negation flag. Copy at each
 * level clones the object and rebuilds the child lists from copies, so a copy shares no list or
 * path with its source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.NotificationLibrary.Shared.Condition;
using RALROVO.NotificationLibrary.Shared.Data.Persistence;

namespace RALROVO.NotificationLibrary.Alarm.Data
{
    public class AlarmPointPaths : IConditionEvalCtxDataItemPaths, IJsonType
    {
        public List<AlarmPointPath> Paths { get; set; }

        public Guid ProjectId { get; set; }

        public string TreeId { get; set; }

        public bool AddRootDps { get; set; }

        public AlarmPointPaths()
        {
            Paths = new List<AlarmPointPath>();
        }

        public IConditionEvalCtxDataItemPaths Copy()
        {
            // MemberwiseClone copies the scalar properties, and Paths is then replaced, so changes
            // to the copy's paths do not reach the original.
            var copy = (AlarmPointPaths)this.MemberwiseClone();
            copy.Paths = this.Paths.Select(path => path.Copy()).ToList();
            return copy;
        }
    }

    public class AlarmPointPath
    {
        public List<AlarmPointPathItem> Items { get; set; }

        public AlarmPointPath()
        {
            Items = new List<AlarmPointPathItem>();
        }

        public AlarmPointPath Copy()
        {
            var copy = (AlarmPointPath)this.MemberwiseClone();
            // The Items list is rebuilt from item copies, so the two paths can be changed
            // independently.
            copy.Items = this.Items.Select(item => item.Copy()).ToList();
            return copy;
        }
    }

    public class AlarmPointPathItem
    {
        public AlarmPointPathItemType PathType { get; set; }
        public string Path { get; set; }
        public bool IsNegation { get; set; }

        public AlarmPointPathItem Copy()
        {
            // Path is an immutable string and IsNegation is a bool, so the clone needs nothing
            // deeper for them.
            var copy = (AlarmPointPathItem)this.MemberwiseClone();
            return copy;
        }
        
    }
}
