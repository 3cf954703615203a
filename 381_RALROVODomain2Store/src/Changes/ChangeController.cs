/*
 * Tracks in memory when each domain, and each user and group inside a domain, was last reported as
 * changed, so callers can ask whether anything changed after a given UTC time. ChangeController is
 * a process-wide singleton holding one ChangeDomain per domain id. ChangeDomain keeps its own
 * timestamp and two per-id ChangeData maps. Every report or query goes through the controller
 * under one lock, and the domain entry is created on first use. The async overloads first load
 * users or groups from the Store, then report them through the synchronous methods.
 */
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.Domain2.Store.Changes
{
    public class ChangeController
    {
        private static ChangeController m_Instance;
        private static object m_InstanceLock = new object();
        /// <summary>
        /// Keyed by domain id and filled lazily by GetSetDomainChange_NeedToLock. The dictionary
        /// and the ChangeDomain objects inside it have no locking of their own, so every read or
        /// write goes through m_ChangesDomainsLock.
        /// </summary>
        private Dictionary<Guid, ChangeDomain> m_ChangesDomains;
        private object m_ChangesDomainsLock;

        #region Constructor

        private ChangeController()
        {
            m_ChangesDomains = new Dictionary<Guid, ChangeDomain>();
            m_ChangesDomainsLock = new object();
        }

        #endregion Constructor

        #region Public static

        /// <summary>
        /// Lazily creates the single instance. Taking the lock on every get means two threads
        /// racing on first access still share one object.
        /// </summary>
        public static ChangeController Instance
        {
            get
            {
                lock (m_InstanceLock)
                {
                    if (m_Instance == null)
                        m_Instance = new ChangeController();
                    return m_Instance;
                }
            }
        }

        #endregion Public static

        #region Public

        public void DomainChanged(Guid domainId)
        {
            DomainChanged(domainId, null);
        }
        public void DomainChanged(Guid domainId, string changeDescription)
        {
            lock (m_ChangesDomainsLock)
            {
                // The first report for an unknown domain creates its entry here; later reports
                // reuse it.
                ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                domainChange.DomainChanged(changeDescription);
            }
        }

        public void UserChanged(UserInfoBase user)
        {
            UserChanged(user.OwnerContext_Domain, user.OwnerContext_User);
        }
        public void UserChanged(Guid domainId, Guid userId)
        {
            UserChanged(domainId, userId, null);
        }
        public void UserChanged(Guid domainId, Guid userId, string changeDescription)
        {
            lock (m_ChangesDomainsLock)
            {
                ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                // The controller always passes onlyIfExists false, so a user with no entry yet
                // gets one.
                domainChange.UserChanged(userId, changeDescription, false);
            }
        }

        public void GroupChanged(GroupInfo group)
        {
            GroupChanged(group.OwnerContext_Domain, group.OwnerContext_User);
        }
        public void GroupChanged(Guid domainId, Guid groupId)
        {
            GroupChanged(domainId, groupId, null);
        }
        public void GroupChanged(Guid domainId, Guid groupId, string changeDescription)
        {
            lock (m_ChangesDomainsLock)
            {
                ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                domainChange.GroupChanged(groupId, changeDescription, false);
            }
        }

        public void UserAndGroupChanged(Guid domainId, Guid userId, Guid groupId)
        {
            UserAndGroupChanged(domainId, userId, groupId, null);
        }
        public void UserAndGroupChanged(Guid domainId, Guid userId, Guid groupId, string changeDescription)
        {
            lock (m_ChangesDomainsLock)
            {
                ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                domainChange.UserAndGroupChanged(userId, groupId, changeDescription, false);
            }
        }

        /// <summary>
        /// Reads only existing entries and creates none. It returns false when no domain has been
        /// reported yet.
        /// </summary>
        public bool IsAnyDomainChange(DateTime from)
        {
            lock (m_ChangesDomainsLock)
            {
                return m_ChangesDomains.Any(x => x.Value.IsDomainChange(from));
            }
        }
        public async Task<bool> IsDomainChange(DateTime from, Guid domainId)
        {
            // The existence check is awaited before taking the lock, because C# does not allow
            // await inside a lock block.
            if (await CheckDomainExists(domainId))
            {
                lock (m_ChangesDomainsLock)
                {
                    // If the domain was never reported, this creates an entry stamped with the
                    // current time. For example, a query with from set one minute ago then returns
                    // true for a domain nobody reported.
                    ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                    return domainChange.IsDomainChange(from);
                }
            }
            else
            {
                return false;
            }
        }
        public async Task<bool> IsUserChange(DateTime from, Guid domainId, Guid userId)
        {
            if (await CheckDomainExists(domainId))
            {
                lock (m_ChangesDomainsLock)
                {
                    ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                    return domainChange.IsUserChange(from, userId);
                }
            }
            else
            {
                return false;
            }
        }
        public async Task<bool> IsGroupChange(DateTime from, Guid domainId, Guid groupId)
        {
            if (await CheckDomainExists(domainId))
            {
                lock (m_ChangesDomainsLock)
                {
                    ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                    return domainChange.IsGroupChange(from, groupId);
                }
            }
            else
            {
                return false;
            }
        }

        public void DomainRemoved(Guid domainId)
        {
            lock (m_ChangesDomainsLock)
            {
                // Drops all user and group stamps for the domain. A later call through
                // GetSetDomainChange_NeedToLock recreates a fresh entry stamped with the current
                // time.
                m_ChangesDomains.Remove(domainId);
            }
        }
        public void UserRemoved(Guid domainId, Guid userId)
        {
            lock (m_ChangesDomainsLock)
            {
                // Removing from a domain that has no entry still creates one, and the removal also
                // stamps the domain as changed.
                ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                domainChange.UserRemoved(userId);
            }
        }
        public void GroupRemoved(Guid domainId, Guid groupId)
        {
            lock (m_ChangesDomainsLock)
            {
                ChangeDomain domainChange = GetSetDomainChange_NeedToLock(domainId);
                domainChange.GroupRemoved(groupId);
            }
        }

        public async Task UserChanged(Guid userId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            // Looks the user up by id alone, without an owner domain filter, so the domain to
            // stamp comes from the loaded user. If nothing matches, result[0] throws
            // ArgumentOutOfRangeException.
            List<UserInfoBase> result = await Store.GetInstance().GetUserInfoBaseAsync(
                ownerDomainId: null, guidFilter: userId, emailFilter: null,
                externalKeysFilter: null, maxResults: null, pageStartRecord: null,
                isIncludeInherited: false, isFilterDisabled: false, isFilterExpired: false, isFillGroups: false,
                transactionName: transactionName, auditMessageCtx: auditMessageCtx, returnRows_UnorderedWhenPaging: false);
            UserChanged(result[0]);
        }
        public async Task GroupChanged(Guid groupId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<GroupInfo> result = await Store.GetInstance().GetGroupInfoAsync(
                ownerDomainId: null, guidFilter: groupId, emailFilter: null,
                externalKeysFilter: null, maxResults: null, pageStartRecord: null,
                isIncludeInherited: false, isFilterDisabled: false, isFilterExpired: false, isFillGroups: false,
                transactionName: transactionName, auditMessageCtx: auditMessageCtx);
            GroupChanged(result[0]);
        }
        /// <summary>
        /// The positional arguments follow the same order as the named call above. Here
        /// isFilterExpired and isFillGroups are true, so the loaded group carries its ParentGroups
        /// and ChildGroups for the walk.
        /// </summary>
        public async Task GroupChanged_ProcessWholeTree(Guid groupId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<GroupInfo> result = await Store.GetInstance().GetGroupInfoAsync(
                null, groupId, null,
                null, null, null,
                false, false, true, true,
                transactionName, auditMessageCtx);
            GroupInfo group = result.FirstOrDefault();
            // A single visited list is shared across the whole recursion, so each group is
            // processed at most once.
            List<Guid> groupProcessed = new List<Guid>();
            await GroupChanged_Internal_ProcessWholeTree(group, transactionName, auditMessageCtx, groupProcessed);
        }

        #endregion Public

        #region Private
        /// <summary>
        /// The caller must already hold m_ChangesDomainsLock, because the check and the Add on a
        /// plain Dictionary are not atomic.
        /// </summary>
        private ChangeDomain GetSetDomainChange_NeedToLock(Guid domainId)
        {
            if (!m_ChangesDomains.ContainsKey(domainId))
            {
                m_ChangesDomains.Add(domainId, new ChangeDomain(domainId));
            }
            return m_ChangesDomains[domainId];
        }

        private async Task<bool> CheckDomainExists(Guid domainId)
        {
            // Any exception from the lookup maps to false. That includes an empty result, where
            // [0] throws, and store errors.
            try
            {
                DomainInfo domain = (await Store.GetInstance().GetDomainInfoDetailAsync(domainId, null, null, null, null, string.Empty, null))[0];
                return true;
            }
            catch
            {
                return false;
            }
        }

        private async Task GroupChanged_Internal_ProcessWholeTree(GroupInfo group, string transactionName, AuditMessageCtx auditMessageCtx, List<Guid> groupProcessed)
        {
            // The walk goes both up to parents and down to children, so without this check two
            // linked groups would recurse forever. For example, with A a parent of B, starting at
            // B visits A, then A's children lead back to B, which is skipped here.
            if (!groupProcessed.Contains(group.Guid.Value))
            {
                groupProcessed.Add(group.Guid.Value);

                // process current group
                GroupChanged(group);
                // Stamps each direct member user of this group, loading each one separately from
                // the Store.
                await GroupChanged_Internal_ProcessAllUsers(group.Guid.Value, transactionName, auditMessageCtx);

                // process parents
                if (group.ParentGroups != null)
                {
                    foreach (GroupInfo parentGroup in group.ParentGroups)
                        await GroupChanged_Internal_ProcessWholeTree(parentGroup, transactionName, auditMessageCtx, groupProcessed);
                }

                // process childs
                if (group.ChildGroups != null)
                {
                    foreach (GroupInfo childGroup in group.ChildGroups)
                        await GroupChanged_Internal_ProcessWholeTree(childGroup, transactionName, auditMessageCtx, groupProcessed);
                }
            }
        }

        private async Task GroupChanged_Internal_ProcessAllUsers(Guid groupId, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            List<Tuple<Guid, DateTime?>> subUserList = await Store.GetInstance().GetGroupUsersAsync(groupId, transactionName, auditMessageCtx);
            // Only the user id is kept; the DateTime? in Item2 is ignored.
            List<Guid> subUserIds = subUserList.Select(x => x.Item1).ToList();
            foreach (Guid userId in subUserIds)
            {
                List<UserInfoBase> result = await Store.GetInstance().GetUserInfoBaseAsync(
                    ownerDomainId: null, guidFilter: userId, emailFilter: null,
                    externalKeysFilter: null, maxResults: null, pageStartRecord: null,
                    isIncludeInherited: false, isFilterDisabled: false, isFilterExpired: false, isFillGroups: false,
                    transactionName: transactionName, auditMessageCtx: auditMessageCtx, returnRows_UnorderedWhenPaging: false);
                UserChanged(result[0]);
            }
        }
        #endregion Private
    }

    /// <summary>
    /// Holds the domain's own timestamp through the inherited Changed and ChangeDescription, plus
    /// separate stamps per user id and per group id.
    /// </summary>
    internal class ChangeDomain : ChangeData
    {
        private Dictionary<Guid, ChangeData> m_ChangeUsers;
        private Dictionary<Guid, ChangeData> m_ChangeGroups;

        #region Constructor
        public ChangeDomain(Guid domainId) :
            base(domainId)
        {
            m_ChangeUsers = new Dictionary<Guid, ChangeData>();
            m_ChangeGroups = new Dictionary<Guid, ChangeData>();
        }
        #endregion Constructor

        #region Internal
        public void DomainChanged()
        {
            DomainChanged(null);
        }
        public void DomainChanged(string changeDescription)
        {
            Changed = DateTime.UtcNow;
            ChangeDescription = changeDescription;
        }
        public void UserChanged(Guid userId, bool onlyIfExists)
        {
            UserChanged(userId, null, onlyIfExists);
        }
        /// <summary>
        /// If onlyIfExists is true and the user has no entry, nothing is stamped, not even the
        /// domain. Otherwise the entry is created or refreshed.
        /// </summary>
        public void UserChanged(Guid userId, string changeDescription, bool onlyIfExists)
        {
            bool alreadyExists = m_ChangeUsers.ContainsKey(userId);

            if (!alreadyExists && onlyIfExists)
                return;

            if (!alreadyExists)
                m_ChangeUsers.Add(userId, new ChangeData(userId));

            ChangeData userChange = m_ChangeUsers[userId];
            userChange.Changed = DateTime.UtcNow;
            userChange.ChangeDescription = changeDescription;

            // Every user change also stamps the domain. This replaces the domain's description
            // with this fixed text, not the caller's changeDescription.
            DomainChanged("UserChanged: " + userId.ToString());
        }
        public void GroupChanged(Guid groupId, bool onlyIfExists)
        {
            GroupChanged(groupId, null, onlyIfExists);
        }
        public void GroupChanged(Guid groupId, string changeDescription, bool onlyIfExists)
        {
            bool alreadyExists = m_ChangeGroups.ContainsKey(groupId);

            if (!alreadyExists && onlyIfExists)
                return;

            if (!alreadyExists)
                m_ChangeGroups.Add(groupId, new ChangeData(groupId));

            ChangeData groupChange = m_ChangeGroups[groupId];
            groupChange.Changed = DateTime.UtcNow;
            groupChange.ChangeDescription = changeDescription;

            DomainChanged("GroupChanged: " + groupId.ToString());
        }
        public void UserAndGroupChanged(Guid userId, Guid groupId, bool onlyIfExists)
        {
            UserAndGroupChanged(userId, groupId, null, onlyIfExists);
        }
        /// <summary>
        /// Stamps the domain twice. For example, a call with user U and group G leaves the domain
        /// description as "GroupChanged: G", because the group step runs last.
        /// </summary>
        public void UserAndGroupChanged(Guid userId, Guid groupId, string changeDescription, bool onlyIfExists)
        {
            UserChanged(userId, changeDescription, onlyIfExists);
            GroupChanged(groupId, changeDescription, onlyIfExists);
        }

        public void UserReset()
        {
            // After a reset, IsUserChange returns false for every user until a user is reported
            // again.
            m_ChangeUsers.Clear();
            DomainChanged("UserReset");
        }
        public void GroupReset()
        {
            m_ChangeGroups.Clear();
            DomainChanged("GroupReset");
        }

        public bool IsDomainChange(DateTime from)
        {
            // The comparison is strict, so a stamp exactly equal to from does not count as a
            // change.
            return Changed > from;
        }
        public bool IsUserChange(DateTime from, Guid userId)
        {
            // An id with no entry, never reported or removed, counts as unchanged.
            return m_ChangeUsers.ContainsKey(userId) && m_ChangeUsers[userId].Changed > from;
        }
        public bool IsGroupChange(DateTime from, Guid groupId)
        {
            return m_ChangeGroups.ContainsKey(groupId) && m_ChangeGroups[groupId].Changed > from;
        }

        public void UserRemoved(Guid userId)
        {
            m_ChangeUsers.Remove(userId);
            DomainChanged("UserRemoved");
        }
        public void GroupRemoved(Guid groupId)
        {
            m_ChangeGroups.Remove(groupId);
            DomainChanged("GroupRemoved");
        }

        #endregion Internal
    }

    /// <summary>
    /// One timestamped record per domain, user or group id.
    /// </summary>
    internal class ChangeData
    {
        public Guid EntityId { get; }
        public DateTime Changed { get; set; }
        public string ChangeDescription { get; set; }

        public ChangeData(Guid entityId)
        {
            EntityId = entityId;
            // A new record counts as changed from the moment it is created.
            Changed = DateTime.UtcNow;
        }
    }
}
