/*
 * Loads domain-group role assignments, user-to-group links and group-to-group links from the
 * database in one pass, then expands them in memory to answer per-domain questions. Create runs up
 * to three queries on the caller's connection and transaction and fills three lists. The two
 * public query methods then walk those lists without going back to the database. Each role
 * assignment of a group to a domain starts a recursive walk down nested groups, carrying that role
 * to every user or group it reaches. User and nested-group links are loaded only when the
 * fillUsers and fillGroups flags ask for them, so an instance created without them sees no such
 * links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel.DomainInfoRole;
using MySql.Data.MySqlClient;

namespace RALROVO.Domain2.Store.MariaDB.Helpers
{
    /// <summary>
    /// An instance is a snapshot of the three tables as they stood when Create ran; later database
    /// changes are not seen.
    /// </summary>
    internal class GroupMembersHelper
    {
        /// <summary>
        /// One row of t_domain_group_role joined with t_group: Group holds Role directly in Domain,
        /// and NativeDomain is the domain the group itself belongs to.
        /// </summary>
        private class DomainGroupsInDirectRole
        {
            public Guid Domain;
            public Guid Group;
            public DomainInfoRoleKeys_Role Role;
            public Guid NativeDomain;
        }
        /// <summary>
        /// One direct membership of a user in a group, with the user's own domain.
        /// </summary>
        private class GroupUsers
        {
            public Guid UserChild;
            public Guid GroupParent;
            public Guid UserChildNativeDomain;
        }
        /// <summary>
        /// One nesting link: GroupChild is a member of GroupParent.
        /// </summary>
        private class GroupGroups
        {
            public Guid GroupChild;
            public Guid GroupParent;
            public Guid GroupChildNativeDomain;
        }


        private MySqlConnection m_Conn;
        private MySqlTransaction m_Tran;
        private List<DomainGroupsInDirectRole> m_DomainGroupsInDirectRoles;
        private List<GroupUsers> m_GroupUsers;
        private List<GroupGroups> m_GroupGroups;


        /// <summary>
        /// Private so that instances come only from Create; the lists start empty, so a skipped
        /// query leaves an empty list rather than null.
        /// </summary>
        private GroupMembersHelper()
        {
            m_DomainGroupsInDirectRoles = new List<DomainGroupsInDirectRole>();
            m_GroupUsers = new List<GroupUsers>();
            m_GroupGroups = new List<GroupGroups>();
        }

        /// <summary>
        /// The connection must already be open and the transaction active. Each reader is disposed
        /// before the next command starts, because a MySqlConnection allows only one open reader at
        /// a time.
        /// </summary>
        public static async Task<GroupMembersHelper> Create(Tuple<MySqlConnection, MySqlTransaction> connTran, bool fillUsers, bool fillGroups)
        {
            GroupMembersHelper result = new GroupMembersHelper();
            result.m_Conn = connTran.Item1;
            result.m_Tran = connTran.Item2;

            #region Domain group in direct role
            // The inner join drops role rows whose group has no matching t_group row.
            String strCommand = "select dgr.Domain, dgr.Group, dgr.role, g.Domain from t_domain_group_role dgr inner join t_group g on g.Id = dgr.GroupId ";

            using (MySqlCommand cmd = new MySqlCommand(strCommand.ToString(), connTran.Item1, connTran.Item2))
            using (MySqlDataReader reader = (MySqlDataReader)(await cmd.ExecuteReaderAsync().ConfigureAwait(false)))
            {
                while (await reader.ReadAsync())
                {
                    // Role is read as an unsigned integer and cast straight to the enum, so
                    // numbers with no named member pass through unchanged.
                    result.m_DomainGroupsInDirectRoles.Add(new DomainGroupsInDirectRole
                    {
                        Domain = reader.GetGuid(0),
                        Group = reader.GetGuid(1),
                        Role = (DomainInfoRoleKeys_Role)reader.GetUInt32(2),
                        NativeDomain = reader.GetGuid(3)
                    });
                }
            }
            #endregion

            #region Group users in direct group
            // When false, m_GroupUsers stays empty and GetDomainAllUsersBasedOnGroupsAsRawList
            // returns an empty list.
            if (fillUsers)
            {
                strCommand = "select ug.User, ug.Group, u.Domain as UserNativeDomain from t_user_group ug inner join t_user u on u.Id = ug.UserId ";

                using (MySqlCommand cmd = new MySqlCommand(strCommand.ToString(), connTran.Item1, connTran.Item2))
                using (MySqlDataReader reader = (MySqlDataReader)(await cmd.ExecuteReaderAsync().ConfigureAwait(false)))
                {
                    while (await reader.ReadAsync())
                    {
                        result.m_GroupUsers.Add(new GroupUsers
                        {
                            UserChild = reader.GetGuid(0),
                            GroupParent = reader.GetGuid(1),
                            UserChildNativeDomain = reader.GetGuid(2)
                        });
                    }
                }
            }
            #endregion

            #region Child Group of other group
            // When false, no nesting is known, so both walks stop at the directly assigned groups.
            if (fillGroups)
            {
                strCommand = "select gg.GroupChild, gg.GroupParent, g.Domain as GroupChildNativeDomain from t_group_group gg inner join t_group g on g.Id = gg.GroupChildId";

                using (MySqlCommand cmd = new MySqlCommand(strCommand.ToString(), connTran.Item1, connTran.Item2))
                using (MySqlDataReader reader = (MySqlDataReader)(await cmd.ExecuteReaderAsync().ConfigureAwait(false)))
                {
                    while (await reader.ReadAsync())
                    {
                        result.m_GroupGroups.Add(new GroupGroups
                        {
                            GroupChild = reader.GetGuid(0),
                            GroupParent = reader.GetGuid(1),
                            GroupChildNativeDomain = reader.GetGuid(2)
                        });
                    }
                }
            }
            #endregion

            return result;
        }

        /// <summary>
        /// Returns (user, user's native domain, role) for every user reachable through any depth of
        /// nesting from each group holding a direct role in domain. Each assignment starts with a
        /// fresh passedGroups, so duplicates across assignments stay. For example, if group A has
        /// role R1 and contains user U, and group B has role R2 and contains A, the result holds U
        /// twice: once with R1 and once with R2.
        /// </summary>
        public List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> GetDomainAllUsersBasedOnGroupsAsRawList(Guid domain)
        {
            List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> resultTemp = new List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>>();

            foreach (DomainGroupsInDirectRole dgr in m_DomainGroupsInDirectRoles.Where(x => x.Domain == domain))
            {
                List<Guid> passedGroups = new List<Guid>();
                FillDomainGroupAllUsersRaw(resultTemp, passedGroups, dgr.Role, dgr.Group);
            }

            return resultTemp;
        }

        /// <summary>
        /// Returns (group, group's native domain, role) for each directly assigned group and every
        /// group nested beneath it. Nested groups take the role of the assignment they were reached
        /// from.
        /// </summary>
        public List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> GetDomainAllGroupAsRawList(Guid domain)
        {
            List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> resultTemp = new List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>>();

            foreach (DomainGroupsInDirectRole dgr in m_DomainGroupsInDirectRoles.Where(x => x.Domain == domain))
            {
                List<Guid> passedGroups = new List<Guid>();
                FillDomainGroupGroupsAndSelfRaw(resultTemp, passedGroups, dgr.Role, dgr.Group, dgr.NativeDomain);
            }

            return resultTemp;
        }

        /// <summary>
        /// Walks depth-first. passedGroups stops cycles such as A containing B containing A and
        /// visits each group at most once per walk. A user who is a direct member of two groups in
        /// the same walk is still added twice.
        /// </summary>
        private void FillDomainGroupAllUsersRaw(List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> list, List<Guid> passedGroups, DomainInfoRoleKeys_Role parentGroupRole, Guid groupToProcess)
        {
            if (!passedGroups.Contains(groupToProcess))
            {
                passedGroups.Add(groupToProcess);

                list.AddRange(m_GroupUsers.Where(x => x.GroupParent == groupToProcess).Select(x => new Tuple<Guid, Guid, DomainInfoRoleKeys_Role>(x.UserChild, x.UserChildNativeDomain, parentGroupRole)));

                foreach (Guid groupChild in m_GroupGroups.Where(x => x.GroupParent == groupToProcess).Select(x => x.GroupChild))
                {
                    FillDomainGroupAllUsersRaw(list, passedGroups, parentGroupRole, groupChild);
                }
            }
        }
        /// <summary>
        /// Adds the group itself before recursing, so each assigned group is followed by its
        /// descendants in depth-first order.
        /// </summary>
        private void FillDomainGroupGroupsAndSelfRaw(List<Tuple<Guid, Guid, DomainInfoRoleKeys_Role>> list, List<Guid> passedGroups, DomainInfoRoleKeys_Role parentGroupRole, Guid groupToProcess, Guid groupToProcessNativeDomain)
        {
            // passedGroups is a List, so each Contains check is linear; the cost grows with the
            // square of the number of groups visited.
            if (!passedGroups.Contains(groupToProcess))
            {
                passedGroups.Add(groupToProcess);

                list.Add(new Tuple<Guid, Guid, DomainInfoRoleKeys_Role>(groupToProcess, groupToProcessNativeDomain, parentGroupRole));

                foreach (GroupGroups gg in m_GroupGroups.Where(x => x.GroupParent == groupToProcess))
                {
                    FillDomainGroupGroupsAndSelfRaw(list, passedGroups, parentGroupRole, gg.GroupChild, gg.GroupChildNativeDomain);
                }
            }
        }
    }
}
