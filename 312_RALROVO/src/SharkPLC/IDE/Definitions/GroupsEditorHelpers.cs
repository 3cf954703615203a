/*
 * Reads the group list stored on the solution's "deploy" item and answers queries over it. Groups
 * split by the sign of their ID: positive IDs are ordinary groups, negative IDs are internal ones,
 * and ID 0 falls in neither set. Every query calls GetDeploy again, so results follow the current
 * solution, and they are empty when there is no deploy item or no group collection. User rights
 * hold group IDs as semicolon-separated text, which GetGroupIdList turns into integers before
 * GetUserGroups matches them against the groups.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class GroupsEditorHelpers
    {
        /// <summary>
        /// Takes the first Document.Item among the global "solution_items" lookup's matches for
        /// "deploy", or null when there is none.
        /// </summary>
        private static RALROVO.ApplicationModel.Infrastructure.Document.Item GetDeploy()
        {
            return GlobalContext
                .LookupManager.GlobalLookup["solution_items"]
                .WhereIsItem("deploy")
                .OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>()
                .FirstOrDefault();
        }

        public static IEnumerable<GroupsParameters> GetGroups(bool includeInternal = false)
        {
            var deployItem = GetDeploy();
            if (deployItem == null)
                yield break;

                var allGroups = deployItem.Get(GroupsProperties.Groups);

                if (allGroups == null)
                    yield break;

                foreach (var group in allGroups)
                {
                    // ID 0 is skipped here unless includeInternal is true, and GetInternalGroups
                    // leaves it out as well.
                    if (includeInternal || group.ID > 0)
                        yield return group;
                }
        }
        
        public static IEnumerable<GroupsParameters> GetInternalGroups()
        {
            var deployItem = GetDeploy();
            if (deployItem == null)
                yield break;

                var allGroups = deployItem.Get(GroupsProperties.Groups);

                if (allGroups == null)
                    yield break;

                foreach (var group in allGroups)
                {
                    // Only strictly negative IDs count as internal.
                    if (group.ID < 0)
                        yield return group;
                }
        }
        
        /// <summary>
        /// Never returns null: null or empty input gives an empty list, and unparsable parts are
        /// dropped, so "1;All;x;3" gives [1, -1, 3].
        /// </summary>
        public static List<int> GetGroupIdList(string ids)
        {
            List<int> result = null;
            if (!string.IsNullOrEmpty(ids))
            {
                string[] idsStr = ids.Split(';');
                result = new List<int>(idsStr.Length);
                foreach (var id in idsStr)
                {
                    // "All" becomes -1, which GetUserGroups reads as every group only when it is
                    // the sole entry.
                    if (id == "All")
                        result.Add(-1);
                    else
                    {
                        if (int.TryParse(id, out var idInt))
                            result.Add(idInt);
                    }
                }
            }

            if (result == null)
                result = new List<int>(0);
            return result;
        }

        public static GroupsParameters GetGroupById(int groupId)
        {
            // Internal groups are included so that negative IDs can also be found.
            return GetGroups(includeInternal: true).FirstOrDefault(group => group.ID == groupId);
        }

        public static GroupsParameters GetDefaultGroup()
        {
            // Only positive-ID groups are considered, so an internal group never becomes the
            // default.
            return GetGroups().FirstOrDefault(group => group.IsDefault);
        }

        public static string GetGroupNameById(int groupId)
        {
            GroupsParameters group = GetGroupById(groupId);

            return group?.Name;
        }
        
        public static IEnumerable<GroupsParameters> GetUserGroups(UserRightsParameters user, bool? write)
        {
            List<int> groupIds;
            // A null write merges read-write and read IDs without duplicates, true takes only
            // read-write IDs, and false takes only read IDs.
            if (write == null)
                groupIds = GetGroupIdList(user.ReadWriteGroups).Concat(GetGroupIdList(user.ReadGroups)).Distinct().ToList();
            else if (write == true)
                groupIds = GetGroupIdList(user.ReadWriteGroups);
            else
                groupIds = GetGroupIdList(user.ReadGroups);

            if (groupIds != null)
            {
                if (groupIds.Count == 0)
                    yield break;
                // The groups are collected into a list once, before filtering by ID.
                List<GroupsParameters> userGroups = GetGroups(includeInternal: true)
                    .Distinct()
                    .ToList();  //optimization
                // For "All;2" the list is [-1, 2], so this branch is skipped and the IDs are
                // matched literally, selecting groups with ID -1 or 2.
                if (groupIds.Count == 1 && groupIds[0] == -1)   //if all
                    foreach (var group in userGroups)
                        yield return group;
                else
                    foreach (var group in userGroups.Where(g => groupIds.Contains(g.ID)))
                        yield return group;
            }
        }
    }
}
