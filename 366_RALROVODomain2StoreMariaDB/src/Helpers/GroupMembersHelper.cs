/*
 * Builds in-memory copies of group role assignments, user-in-group links and group-in-group links
 * from cached database tables, then expands a domain's directly assigned groups into every user or
 * group they reach through nesting. Create is the only way to get an instance. It reads the tables
 * inside the named transaction, adds to each link the native domain of the member, taken from the
 * group or user table, and fails on any dangling reference. The two Get methods then walk the
 * three lists recursively, passing the role of each directly assigned group down to everything
 * nested under it. Users and group nesting are loaded only when the matching fill flag is set, so
 * otherwise the walks find nothing below the top group.
 */
using RALROVO.Domain2.Shared.Audit;
using static RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using RALROVO.Domain2.Store.MariaDB.DbTableCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.MariaDB.Helpers
{
    //Class to fill the DomainGroupsInDirectRoles,GroupUsers,GroupGroups database caches storing tables 
    // and to provide its internal usage
    class GroupMembersHelper
    {
        /// <summary>
        /// One row per group that directly holds a role in a domain; every walk starts from these
        /// rows.
        /// </summary>
        List<DomainGroupsInDirectRole> m_DomainGroupsInDirectRoles;
        /// <summary>
        /// User-to-group links; empty unless Create ran with fillUsers.
        /// </summary>
        List<GroupUsers> m_GroupUsers;
        /// <summary>
        /// Group-to-group links; empty unless Create ran with fillGroups.
        /// </summary>
        List<GroupGroups> m_GroupGroups;
        /// <summary>
        /// Domain is where the role applies, while NativeDomain is the domain the group itself
        /// belongs to, copied from the group table row.
        /// </summary>
        class DomainGroupsInDirectRole
        {
            public Guid Domain;
            public Guid Group;
            public DomainInfoRoleKeys_Role Role;
            public Guid NativeDomain;
        }
        class GroupUsers
        {
            public Guid UserChild;
            public Guid GroupParent;
            public Guid UserChildNativeDomain;
        }
        class GroupGroups
        {
            public Guid GroupChild;
            public Guid GroupParent;
            public Guid GroupChildNativeDomain;
        }
        /// <summary>
        /// Private, so instances only come from Create, which fills the lists.
        /// </summary>
        GroupMembersHelper()
        {
            m_DomainGroupsInDirectRoles = new List<DomainGroupsInDirectRole>();
            m_GroupUsers = new List<GroupUsers>();
            m_GroupGroups = new List<GroupGroups>();
        }
        public static async Task<GroupMembersHelper> Create(
            Table_TDomainGroupRole table_TDomainGroupRole,
            Table_TGroup table_TGroup,
            Table_TGroupGroup table_TGroupGroup,
            Table_TUser table_TUser,
            Table_TUserGroup table_TUserGroup,
            string transactionName, AuditMessageCtx auditMessageCtx,
            bool fillUsers, bool fillGroups
            )
        {
            GroupMembersHelper ret = new GroupMembersHelper();
            //prepare data
            var resultDbDomainGroupRole = await table_TDomainGroupRole.GetData_TryGetTransaction(transactionName, auditMessageCtx);
            // Kept for the fillGroups pass as well, where it supplies each child group's native
            // domain.
            var resultDbGroup = await table_TGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx);

            //fill data
            foreach (var domainGroupRole in resultDbDomainGroupRole)
            {
                // Linear search per role row. A role row whose GroupId has no group row aborts the
                // whole build with an exception; the row is not skipped.
                var group = resultDbGroup.FirstOrDefault(x => x.Id == domainGroupRole.GroupId);
                if (group != null)
                {
                    ret.m_DomainGroupsInDirectRoles.Add(new DomainGroupsInDirectRole()
                    {
                        Domain = domainGroupRole.Domain,
                        Group = domainGroupRole.Group,
                        Role = domainGroupRole.Role,
                        NativeDomain = group.Domain
                    });
                }
                else
                {
                    throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UNKNOWN_ERROR, "GroupMembersHelper.Create: Inconsistency ERROR, group not found for Id = " + domainGroupRole.GroupId.ToString());
                }
            }

            if (fillUsers)
            {
                var resultDbUserGroup = await table_TUserGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx);
                // The user table is needed only to read each member's native domain.
                var resultUser = await table_TUser.GetData_TryGetTransaction(transactionName, auditMessageCtx);
                foreach (var userGroup in resultDbUserGroup)
                {
                    // As with groups, one unmatched UserId throws and no helper is returned.
                    var user = resultUser.FirstOrDefault(x => x.Id == userGroup.UserId);
                    if (user != null)
                    {
                        ret.m_GroupUsers.Add(new GroupUsers()
                        {
                            UserChild = userGroup.User,
                            GroupParent = userGroup.Group,
                            UserChildNativeDomain = user.Domain
                        });
                    }
                    else
                    {
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UNKNOWN_ERROR, "GroupMembersHelper.Create (fillUsers): Inconsistency ERROR, user not found for Id = " + userGroup.UserId.ToString());
                    }
                }
            }

            if (fillGroups)
            {
                var resultDbGroupGroup = await table_TGroupGroup.GetData_TryGetTransaction(transactionName, auditMessageCtx);
                foreach (var groupGroup in resultDbGroupGroup)
                {
                    // Only the child is looked up, because the recorded native domain is the
                    // child's. The parent id is not checked against the group table.
                    var group = resultDbGroup.FirstOrDefault(x => x.Id == groupGroup.GroupChildId);
                    if (group != null)
                    {
                        ret.m_GroupGroups.Add(new GroupGroups()
                        {
                            GroupChild = groupGroup.GroupChild,
                            GroupParent = groupGroup.GroupParent,
                            GroupChildNativeDomain = group.Domain
                        });
                    }
                    else
                    {
                        throw new Shared.Exception.DomainException(Shared.Exception.DomainExceptionType.UNKNOWN_ERROR, "GroupMembersHelper.Create (fillGroups): Inconsistency ERROR, group not found for Id = " + groupGroup.GroupChildId.ToString());
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns (user, user's native domain, role) for every user reached from each group that
        /// directly holds a role in domain. passedGroups is fresh for each role row, so a user
        /// reached from two role rows, or through two groups under one row, appears more than once.
        /// </summary>
        public List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> GetDomainAllUsersBasedOnGroupsAsRawList(Guid domain)
        {
            var ret = new List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>>();
            foreach (var row in this.m_DomainGroupsInDirectRoles.Where(x => x.Domain == domain))
            {
                var passedGroups = new List<Guid>();
                FillDomainGroupAllUsersRaw(ret, passedGroups, row.Role, row.Group);
            }
            return ret;
        }
        /// <summary>
        /// Returns (group, group's native domain, role) for each directly assigned group and every
        /// group nested below it, with duplicates possible across role rows as in the user variant.
        /// </summary>
        public List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> GetDomainAllGroupAsRawList(Guid domain)
        {
            var ret = new List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>>();
            foreach (var row in this.m_DomainGroupsInDirectRoles.Where(x => x.Domain == domain))
            {
                var passedGroups = new List<Guid>();
                FillDomainGroupGroupsAndSelfRaw(ret, passedGroups, row.Role, row.Group, row.NativeDomain);
            }
            return ret;
        }

        /// <summary>
        /// Example: role row G1 with role R, where G1 holds user U1 and group G2, and G2 holds U2
        /// and G1 again. The result is (U1, R) and then (U2, R). The second visit to G1 is skipped
        /// by passedGroups, which also stops endless recursion on cycles.
        /// </summary>
        void FillDomainGroupAllUsersRaw(List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> list, List<Guid> passedGroups, DomainInfoRoleKeys_Role parentGroupRole, Guid groupToProcess)
        {
            if (!passedGroups.Contains(groupToProcess))
            {
                passedGroups.Add(groupToProcess);

                //add user from group
                list.AddRange(m_GroupUsers.Where(x => x.GroupParent == groupToProcess).Select(x => new Tuple<Guid, Guid, DomainInfoRoleKeys_Role>(x.UserChild, x.UserChildNativeDomain, parentGroupRole)));

                //add group from group and process
                foreach (var groupChild in m_GroupGroups.Where(x => x.GroupParent == groupToProcess).Select(x => x.GroupChild))
                {
                    FillDomainGroupAllUsersRaw(list, passedGroups, parentGroupRole, groupChild);
                }
            }
        }
        /// <summary>
        /// Same walk as the user variant, but each group adds itself before its children. The root
        /// group is added with the native domain from its role row, and each child with the native
        /// domain stored on its link.
        /// </summary>
        void FillDomainGroupGroupsAndSelfRaw(List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> list, List<Guid> passedGroups, DomainInfoRoleKeys_Role parentGroupRole, Guid groupToProcess, Guid groupToProcessNativeDomain)
        {
            if (!passedGroups.Contains(groupToProcess))
            {
                passedGroups.Add(groupToProcess);

                //add group self
                list.Add(new Tuple<Guid, Guid, DomainInfoRoleKeys_Role>(groupToProcess, groupToProcessNativeDomain, parentGroupRole));

                //add group from group and process
                foreach (var groupChildRawData in m_GroupGroups.Where(x => x.GroupParent == groupToProcess))
                {
                    FillDomainGroupGroupsAndSelfRaw(list, passedGroups, parentGroupRole, groupChildRawData.GroupChild, groupChildRawData.GroupChildNativeDomain);
                }
            }
        }
    }
}
