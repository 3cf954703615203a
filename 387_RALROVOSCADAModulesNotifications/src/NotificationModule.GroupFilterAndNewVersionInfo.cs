/*
 * Selects data points from a tree of groups by matching group names against a regex, and reports
 * per project whether the caller's subscription has changed. DpsTreePath.GetDpsThatMeetCriteria
 * recurses down the tree: once a node's Name matches, that node and every descendant contribute
 * their name-filtered points. GetSubscriptionsNewVersionInfo opens one central structured-storage
 * operation over Subscription and SubscriptionDp, groups request items by project and looks up the
 * caller's subscription for each project. It ends that operation in a finally block.
 */
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.RemoteAccess;
using RALROVO.SCADA.Modules.Notifications.Shared.Data;
using RALROVO.StructuredStorage.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Modules.Notifications
{
    public partial class NotificationModule : RALROVO.SCADA.Shared.Plugins.Modules.SystemModule, RALROVO.SCADA.Shared.Alarms.IAlarmHistoryProvider, IDisposable
    {
        private partial class DpsTreePath
        {
            /// <summary>
            /// With groupName "Pump" and a root "Plant" that does not match, only the children are
            /// searched with the same filter. A child "Pump1" that matches adds its own filtered
            /// points, and all its descendants are then visited with an empty filter, so they are
            /// not tested again. A null or empty groupName selects the whole subtree.
            /// </summary>
            public List<DataPoint> GetDpsThatMeetCriteria(string groupName, List<string> DpName_Positive, List<string> DpName_Negative)
            {
                List<DataPoint> list = new List<DataPoint>();
                bool addOwnDps = false;
                bool searchChildrenByName = false;
                bool addAllChildren = false;
                if (string.IsNullOrEmpty(groupName))
                {
                    addOwnDps = true;
                    addAllChildren = true;
                }
                else if (CheckRegexp(Name, groupName))
                {
                    addOwnDps = true;
                    addAllChildren = true;
                }
                else
                {
                    searchChildrenByName = true;
                }
                if (addOwnDps)
                {
                    list.AddRange(FilterDpsByName(DpName_Positive, DpName_Negative));
                }
                if (searchChildrenByName)
                {
                    // A node whose Name does not match contributes no points of its own, only
                    // those found under its children.
                    list.AddRange(ChildPaths.SelectMany((DpsTreePath c) => c.GetDpsThatMeetCriteria(groupName, DpName_Positive, DpName_Negative)));
                }
                else if (addAllChildren)
                {
                    // Passing string.Empty makes every descendant take the first branch and
                    // include all of its filtered points.
                    list.AddRange(ChildPaths.SelectMany((DpsTreePath c) => c.GetDpsThatMeetCriteria(string.Empty, DpName_Positive, DpName_Negative)));
                }
                return list;
            }

            /// <summary>
            /// Regex.IsMatch finds a match anywhere in source unless the pattern is anchored, and
            /// throws on an invalid pattern.
            /// </summary>
            private bool CheckRegexp(string source, string filter)
            {
                return System.Text.RegularExpressions.Regex.IsMatch(source, filter);
            }

            public override string ToString()
            {
                return $"{Depth}({Name})";
            }
        }

        private async Task<IEnumerable<GetNewVersionInfoResponseV3Item>> GetSubscriptionsNewVersionInfo(IEnumerable<GetNewVersionInfoRequestV3Item> newVersionRequestItems, int count, ScadaConnectedPrincipalState principalState)
        {
            List<GetNewVersionInfoResponseV3Item> result = new List<GetNewVersionInfoResponseV3Item>();
            // The limit is checked before adding, so with count 2 items are accepted while the
            // list holds 0, 1 or 2 entries, giving at most 3.
            Func<GetNewVersionInfoResponseV3Item, bool> tryAddChange = change =>
            {
                if (result.Count > count)
                {
                    return false;
                }
                result.Add(change);
                return true;
            };
            // The cast throws InvalidCastException if the facade does not implement the
            // central-only interface.
            ISSOperation operation = (await ((IStructuredStorageClientFacadeCentralOnly)m_StructuredStorageClientFacade)
                .BeginOperationForCentralStorageAsync(new string[] { "Subscription", "SubscriptionDp" }, null, m_CancellationToken)).Data;
            try
            {
                ISSContext context = operation;
                try
                {
                    // Request items without a ProjectId are ignored.
                    IEnumerable<IGrouping<Guid, GetNewVersionInfoRequestV3Item>> projectGroups = newVersionRequestItems
                        .Where(x => x.ProjectId.HasValue)
                        .GroupBy(x => x.ProjectId.Value);
                    foreach (IGrouping<Guid, GetNewVersionInfoRequestV3Item> projectGroup in projectGroups)
                    {
                        IEnumerable<GetNewVersionInfoRequestV3Item> subscriptionItems = projectGroup.Where(x => x.ItemType == "subscriptions");
                        // A project with no "subscriptions" items gets no response item at all.
                        if (subscriptionItems.Count() <= 0)
                        {
                            continue;
                        }
                        Subscription subscription = await GetSubscription(context, projectGroup.Key, principalState.Principal.Id, true);
                        bool changed = false;
                        // If the caller has no subscription in this project, Changed stays false.
                        if (subscription != null)
                        {
                            // Changed is true if CheckDateToVersionAsTicks returns true for
                            // LastUpdate on any of this project's items.
                            changed = subscriptionItems.Any(x => x.CheckDateToVersionAsTicks(subscription.LastUpdate, true));
                        }
                        if (!tryAddChange(new GetNewVersionInfoResponseV3Item
                        {
                            Changed = changed,
                            ItemType = "subscriptions",
                            ProjectId = projectGroup.Key
                        }))
                        {
                            // Once the limit refuses an item, the remaining projects are not
                            // looked up.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is traced before it propagates, and the finally block still ends
                    // the operation.
                    ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                    throw ex;
                }
            }
            finally
            {
                await operation.EndOperation();
            }
            return result;
        }
    }
}
