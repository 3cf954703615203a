/*
 * Builds an in-memory tree of data points from a flat, depth-tagged list and selects data points
 * from it using group path, group name and data point name filters. The DpsTree constructor turns
 * the list into nested DpsTreePath nodes under a depth-0 root. GetDpsThatMeetCriteria walks the
 * root's children with the include filters, removes whatever the exclude filters match, and
 * returns the remaining points keyed by Id. GetPathOfDp walks the same tree to rebuild a
 * slash-separated path for one data point. The tree is built once in the constructor, and the
 * query methods here only read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.DesignerServices;
using System.ServiceModel;
using RALROVO.Core.Access.Client;
using RALROVO.Core.RemoteAccess;
using RALROVO.SCADA.Modules.Notifications.Shared;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Alarms;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.Modules;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Shared.UserManagement;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule : SystemModule, IAlarmHistoryProvider
    {
        /// <summary>
        /// Parsed once when the type is initialized and shared by all instances of the module.
        /// </summary>
        public static Guid HistoryProviderId = Guid.Parse("55592FB3-D59D-4307-9DB8-FF0ECE340C86");

        /// <summary>
        /// Holds include (Positive) and exclude (Negative) filters for one tree query. An empty
        /// list means no restriction of that kind. Group paths are pre-split into one pattern per
        /// tree level.
        /// </summary>
        private class DpsTreeFilterCriteria
        {
            public List<string[]> GroupPathParsed_Positive = new List<string[]>();
            public List<string[]> GroupPathParsed_Negative = new List<string[]>();
            public List<string> GroupName_Positive = new List<string>();
            public List<string> GroupName_Negative = new List<string>();
            public List<string> DpName_Positive = new List<string>();
            public List<string> DpName_Negative = new List<string>();
            /// <summary>
            /// When true, data points attached directly to the root, outside any group, are also
            /// considered.
            /// </summary>
            public bool AddRootDp = false;
        }

        private partial class DpsTree
        {
            private DpsTreePath Root { get; }

            /// <summary>
            /// Expects sourceTree in depth-first order, with each item one level deeper than its
            /// parent, so a parent always appears before its children.
            /// </summary>
            public DpsTree(List<TreeAndDataPointDescriptor> sourceTree, bool onlyDpsWithAlarms)
            {
                Root = new DpsTreePath(0, "ROOT");
                var allPaths = new List<DpsTreePath>();
                allPaths.Add(Root);
                var lastPath = Root;

                for (int index = 0; index < sourceTree.Count; index++)
                {
                    var item = sourceTree[index];
                    // The parent must sit exactly one level up. The most recently added path is
                    // the common case, for example path A at depth 1 followed by a DP at depth 2.
                    int parentDepth = item.Depth - 1;
                    DpsTreePath parent = null;

                    if (parentDepth == lastPath.Depth)
                    {
                        parent = lastPath;
                    }
                    else
                    {
                        // Otherwise the newest path at the parent depth is found by scanning
                        // backwards. For example, after Root, A (1) and B (2) have been added, a
                        // depth-2 item gets A and a depth-1 item gets Root.
                        for (int i = allPaths.Count - 1; i >= 0; i--)
                        {
                            if (parentDepth == allPaths[i].Depth)
                            {
                                parent = allPaths[i];
                                break;
                            }
                        }
                    }

                    // No path exists at the required depth, for example a depth-3 item when only
                    // depths 0 and 1 have been seen.
                    if (parent == null)
                        throw new Exception(string.Format("NotificationModule - Internal CRITICAL error when parsing tree structure in DpsTree class. Parent path not found for DP={0}", item.DpId));

                    if (item.Dp != null)
                    {
                        bool addDp = true;
                        // With the alarm-only option, a DP is kept only if it has an alarm whose
                        // definition is enabled. Skipped DPs are simply absent from the tree.
                        if (onlyDpsWithAlarms)
                            addDp = item.Dp.Alarm != null && item.Dp.Alarm.AlarmDefinition.Enabled;

                        if (addDp)
                            parent.ChildDps.Add(item.Dp);
                    }
                    else if (item.PathSegment != null)
                    {
                        // Only path items become lastPath, so DP items never act as parents.
                        var path = new DpsTreePath(item.Depth, item.PathSegment);
                        allPaths.Add(path);
                        parent.ChildPaths.Add(path);
                        lastPath = path;
                    }
                    else
                    {
                        throw new Exception(string.Format("NotificationModule - Internal CRITICAL error when parsing tree structure in DpsTree class. Object not recognized DP={0}, path={1}", item.DpId, item.PathSegment));
                    }
                }
            }

            /// <summary>
            /// Include filters are applied first and exclude filters afterwards, so an exclusion
            /// always wins. The dictionary keyed by Id stores a DP once even when several filters
            /// reach it.
            /// </summary>
            public Dictionary<Guid, DataPoint> GetDpsThatMeetCriteria(DpsTreeFilterCriteria dpsTreeFilterCriteria)
            {
                var resultDictinct = new Dictionary<Guid, DataPoint>();

                Action<IEnumerable<DataPoint>> addDps = dps =>
                {
                    foreach (var dp in dps)
                        resultDictinct[dp.Id] = dp;
                };

                Action<IEnumerable<DataPoint>> removeDps = dps =>
                {
                    foreach (var dp in dps)
                        resultDictinct.Remove(dp.Id);
                };

                if (dpsTreeFilterCriteria.AddRootDp)
                    addDps(Root.FilterDpsByName(dpsTreeFilterCriteria.DpName_Positive, dpsTreeFilterCriteria.DpName_Negative));

                // With no group include filter at all, every DP under every top-level group is
                // taken, restricted only by the name filters.
                if (dpsTreeFilterCriteria.GroupPathParsed_Positive.Count == 0 && dpsTreeFilterCriteria.GroupName_Positive.Count == 0)
                {
                    addDps(Root.ChildPaths.SelectMany(p => p.GetDpsThatMeetCriteria(string.Empty, dpsTreeFilterCriteria.DpName_Positive, dpsTreeFilterCriteria.DpName_Negative)));
                }
                else
                {
                    // Each parsed path is matched level by level, starting at the root's children.
                    if (dpsTreeFilterCriteria.GroupPathParsed_Positive.Count != 0)
                        addDps(dpsTreeFilterCriteria.GroupPathParsed_Positive.SelectMany(f => Root.ChildPaths.SelectMany(p => p.GetDpsThatMeetCriteria(f, dpsTreeFilterCriteria.DpName_Positive, dpsTreeFilterCriteria.DpName_Negative))));

                    if (dpsTreeFilterCriteria.GroupName_Positive.Count != 0)
                        addDps(dpsTreeFilterCriteria.GroupName_Positive.SelectMany(f => Root.ChildPaths.SelectMany(p => p.GetDpsThatMeetCriteria(f, dpsTreeFilterCriteria.DpName_Positive, dpsTreeFilterCriteria.DpName_Negative))));
                }

                // Exclusion sets are computed with the same name filters, so a DP that fails the
                // name filters was never added and is not matched here either.
                if (dpsTreeFilterCriteria.GroupPathParsed_Negative.Count != 0)
                    removeDps(dpsTreeFilterCriteria.GroupPathParsed_Negative.SelectMany(f => Root.ChildPaths.SelectMany(p => p.GetDpsThatMeetCriteria(f, dpsTreeFilterCriteria.DpName_Positive, dpsTreeFilterCriteria.DpName_Negative))));

                if (dpsTreeFilterCriteria.GroupName_Negative.Count != 0)
                    removeDps(dpsTreeFilterCriteria.GroupName_Negative.SelectMany(f => Root.ChildPaths.SelectMany(p => p.GetDpsThatMeetCriteria(f, dpsTreeFilterCriteria.DpName_Positive, dpsTreeFilterCriteria.DpName_Negative))));

                return resultDictinct;
            }

            /// <summary>
            /// Returns the slash-joined names from the root down to the group holding dp, including
            /// the root's own name. For example, a DP under ROOT, A, B gives "/ROOT/A/B". Returns
            /// an empty string for a null or unknown DP.
            /// </summary>
            public string GetPathOfDp(DataPoint dp)
            {
                string path = string.Empty;
                if (dp != null)
                {
                    var segments = new List<string>();
                    if (GetPathOfDpHelper(dp, segments, Root))
                    {
                        segments.Reverse();
                        path = "/" + string.Join("/", segments);
                    }
                }
                return path;
            }

            /// <summary>
            /// Depth-first search by Id. Names are appended while the recursion unwinds, so the
            /// list fills from the holding group up to the root, which is why the caller reverses
            /// it. The first branch containing the DP wins.
            /// </summary>
            private bool GetPathOfDpHelper(DataPoint dp, List<string> strings, DpsTreePath dtp)
            {
                bool found = false;
                if (dtp != null)
                {
                    if (dtp.ChildDps.Exists(x => x.Id == dp.Id))
                    {
                        found = true;
                    }
                    else if (dtp.ChildPaths.Count > 0)
                    {
                        foreach (var childPath in dtp.ChildPaths)
                        {
                            found = GetPathOfDpHelper(dp, strings, childPath);
                            if (found)
                                break;
                        }
                    }

                    if (found)
                        strings.Add(dtp.Name);
                }
                return found;
            }
        }

        private partial class DpsTreePath
        {
            public List<DataPoint> ChildDps;
            public List<DpsTreePath> ChildPaths;
            public string Name;
            public int Depth;

            public DpsTreePath(int depth, string name)
            {
                Name = name;
                Depth = depth;
                ChildDps = new List<DataPoint>();
                ChildPaths = new List<DpsTreePath>();
            }

            /// <summary>
            /// Keeps a DP if its name matches at least one include pattern and no exclude pattern,
            /// each checked through CheckRegexp. An empty list skips that step, so with both lists
            /// empty the ChildDps list itself is returned, not a copy.
            /// </summary>
            public IEnumerable<DataPoint> FilterDpsByName(List<string> DpName_Positive, List<string> DpName_Negative)
            {
                IEnumerable<DataPoint> result = ChildDps;

                if (DpName_Positive.Count != 0)
                    result = result.Where(dp => DpName_Positive.Any(f => CheckRegexp(dp.Name, f))).ToList();

                if (DpName_Negative.Count != 0)
                    result = result.Where(dp => !DpName_Negative.Any(f => CheckRegexp(dp.Name, f))).ToList();

                return result;
            }

            /// <summary>
            /// Matches one pattern per level: a node at depth d compares its name with segment d-1.
            /// For ["A","B"], depth-1 node A matches segment 0 and, because the path is longer,
            /// passes the pattern on to its children. Depth-2 node B then matches segment 1, the
            /// last one, so B's own DPs and everything beneath it are returned. A name that does
            /// not match returns nothing from that branch.
            /// </summary>
            public List<DataPoint> GetDpsThatMeetCriteria(string[] groupPathParsed, List<string> DpName_Positive, List<string> DpName_Negative)
            {
                var result = new List<DataPoint>();
                bool addOwnDps = false;
                bool searchChildrenByPath = false;
                bool addAllChildren = false;

                // No pattern selects this node's own DPs and all of its descendants.
                if (groupPathParsed == null || groupPathParsed.Length == 0)
                {
                    addOwnDps = true;
                    addAllChildren = true;
                }
                else
                {
                    int segmentIndex = Depth - 1;
                    if (groupPathParsed.Length >= Depth)
                    {
                        if (CheckRegexp(Name, groupPathParsed[segmentIndex]))
                        {
                            if (groupPathParsed.Length == Depth)
                            {
                                addOwnDps = true;
                                addAllChildren = true;
                            }
                            else
                            {
                                searchChildrenByPath = true;
                            }
                        }
                    }
                    else
                    {
                        // A node deeper than the pattern takes its own DPs and keeps passing the
                        // pattern down.
                        searchChildrenByPath = true;
                        addOwnDps = true;
                    }
                }

                if (addOwnDps)
                    result.AddRange(FilterDpsByName(DpName_Positive, DpName_Negative));

                if (searchChildrenByPath)
                    result.AddRange(ChildPaths.SelectMany(c => c.GetDpsThatMeetCriteria(groupPathParsed, DpName_Positive, DpName_Negative)));
                else if (addAllChildren)
                    result.AddRange(ChildPaths.SelectMany(c => c.GetDpsThatMeetCriteria(string.Empty, DpName_Positive, DpName_Negative)));

                return result;
            }
        }
    }
}
