/*
 * Holds one user's permissions and answers read, write and delete questions about variables.
 * Permissions come in through AddPermission and RemovePermission, which first check by name that
 * each one belongs to this user. The quota, save-interval and expiration rules keep at most one
 * Permission each, while the four data rules are grouped per data owner in DataOwnerRules entries
 * keyed by the owner's Id. The public CanAccess methods dispatch on AccessType to private checks:
 * the user's own data is accessible unless a denial is active, and other owners' data is reachable
 * only for reading through granted rules. No locking is done here.
 */
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.Variables;
using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.Engine
{
    /// <summary>
    /// Contains a user's permissions.
    /// </summary>
    public class UserPermissions
    {
        /// <summary>
        /// Compared with owner and variable Ids by IsMyself to tell the user's own data from other
        /// owners' data.
        /// </summary>
        private readonly Guid m_UserId;
        /// <summary>
        /// Every added or removed Permission must name exactly this user, and string.Equals
        /// compares ordinally and case-sensitively.
        /// </summary>
        private readonly string m_UserName;
        /// <summary>
        /// The three single-rule fields stay null until a matching Permission is added, and the
        /// public getters then return null.
        /// </summary>
        private Permission m_VariableQuotaPermission;
        private Permission m_MinSaveIntervalPermission;
        private Permission m_AccountExpirationPermission;

        /// <summary>
        /// Keyed by the data owner's user Id. An entry is created on the first data rule for that
        /// owner and dropped by RemoveDataPermission once its RuleCount reaches zero.
        /// </summary>
        private readonly Dictionary<Guid, DataOwnerRules> m_DataOwnerRules;

        /// <summary>
        /// Sets up a new UserPermissions instance.
        /// </summary>
        public UserPermissions(User user)
        {
            // Only the Id and name are kept, not the User object; the name must be non-empty
            // because AddPermission matches permissions against it.
            if (user == null)
                throw new ArgumentNullException("user");

            if (string.IsNullOrEmpty(user.Name))
                throw new ArgumentException("User name is missing.");

            m_UserId = user.Id;
            m_UserName = user.Name;

            m_DataOwnerRules = new Dictionary<Guid, DataOwnerRules>();
        }

        /// <summary>
        /// Sets up a new UserPermissions instance.
        /// </summary>
        public UserPermissions(User user, IEnumerable<Permission> permissions, UserCollection allUsers)
            : this(user)
        {
            if (permissions == null)
                throw new ArgumentNullException("permissions");

            if (allUsers == null)
                throw new ArgumentNullException("allUsers");

            // Every permission goes through AddPermission, so a second quota, save-interval or
            // expiration rule for the same user makes construction throw.
            foreach (Permission perm in permissions)
            {
                AddPermission(perm, allUsers);
            }
        }

        private Permission VariableQuotaPermission
        {
            set
            {
                // A second VariableQuota permission throws instead of replacing the first.
                // RemovePermission clears the field directly, after which a new one can be set;
                // the two setters below follow the same rule.
                if (m_VariableQuotaPermission != null)
                    throw new InvalidOperationException("VariableQuota permission already exists.");

                m_VariableQuotaPermission = value;
            }
        }

        private Permission MinSaveIntervalPermission
        {
            set
            {
                if (m_MinSaveIntervalPermission != null)
                    throw new InvalidOperationException("MinSaveInterval permission already exists.");

                m_MinSaveIntervalPermission = value;
            }
        }

        private Permission AccountExpirationPermission
        {
            set
            {
                if (m_AccountExpirationPermission != null)
                    throw new InvalidOperationException("AccountExpiration permission already exists.");

                m_AccountExpirationPermission = value;
            }
        }

        /// <summary>
        /// Adds a Permission to this instance.
        /// </summary>
        /// <param name="perm">The Permission to add to the instance.</param>
        public void AddPermission(Permission perm, UserCollection allUsers)
        {
            if (perm == null)
                throw new ArgumentNullException("perm");

            if (string.IsNullOrEmpty(perm.User))
                throw new ArgumentException("Permission user is missing.");

            // A permission for another user is rejected rather than ignored, so a caller must
            // route each Permission to the matching user's instance.
            if (!string.Equals(perm.User, m_UserName))
                throw new InvalidOperationException("Permission concerning different user: '" + perm.User + "'.");

            switch (perm.Rule)
            {
                case RuleType.VariableQuota:
                    VariableQuotaPermission = perm;
                    break;

                case RuleType.MinSaveInterval:
                    MinSaveIntervalPermission = perm;
                    break;

                case RuleType.AccountExpiration:
                    AccountExpirationPermission = perm;
                    break;

                // The four data rules need a data owner and are stored with that owner's
                // DataOwnerRules; allUsers is used only on this path.
                case RuleType.ReadingAllowed:
                case RuleType.WritingAllowed:
                case RuleType.ReadingDenied:
                case RuleType.WritingDenied:
                    AddDataPermission(perm, allUsers);
                    break;

                // RuleType.None is accepted and stored nowhere; any other unlisted value throws
                // NotImplementedException.
                case RuleType.None:
                    break;


                default:
                    throw new NotImplementedException("Rule not implemented: '" + perm.Rule + "'.");
            }
        }

        /// <summary>
        /// Removes a Permission from this instance.
        /// </summary>
        /// <param name="perm">The Permission to remove from the instance.</param>
        public void RemovePermission(Permission perm, UserCollection allUsers)
        {
            if (perm == null)
                throw new ArgumentNullException("perm");

            if (string.IsNullOrEmpty(perm.User))
                throw new ArgumentException("Permission user is missing.");

            if (!string.Equals(perm.User, m_UserName))
                throw new InvalidOperationException("Permission concerning different user: '" + perm.User + "'.");

            switch (perm.Rule)
            {
                case RuleType.VariableQuota:
                    // A single rule is cleared only when its Id matches the stored one, so
                    // removing a different Permission leaves the current rule in place and does
                    // not throw.
                    if (m_VariableQuotaPermission != null && m_VariableQuotaPermission.Id == perm.Id)
                        m_VariableQuotaPermission = null;
                    break;

                case RuleType.MinSaveInterval:
                    if (m_MinSaveIntervalPermission != null && m_MinSaveIntervalPermission.Id == perm.Id)
                        m_MinSaveIntervalPermission = null;
                    break;

                case RuleType.AccountExpiration:
                    if (m_AccountExpirationPermission != null && m_AccountExpirationPermission.Id == perm.Id)
                        m_AccountExpirationPermission = null;
                    break;

                case RuleType.ReadingAllowed:
                case RuleType.WritingAllowed:
                case RuleType.ReadingDenied:
                case RuleType.WritingDenied:
                    RemoveDataPermission(perm, allUsers);
                    break;

                case RuleType.None:
                    break;


                default:
                    throw new NotImplementedException("Rule not implemented: '" + perm.Rule + "'.");
            }
        }

        /// <summary>
        /// Gets the permitted Permission.Quota.
        /// </summary>
        public int? VariableQuota
        {
            get
            {
                // Null means no VariableQuota permission is held; otherwise the quota comes
                // straight from the stored Permission.
                if (m_VariableQuotaPermission == null)
                    return null;

                return m_VariableQuotaPermission.Quota;
            }
        }

        /// <summary>
        /// Gets the effective Permission.MinSaveInterval.
        /// </summary>
        public TimeSpan? MinSaveInterval
        {
            get
            {
                if (m_MinSaveIntervalPermission == null)
                    return null;

                return m_MinSaveIntervalPermission.MinSaveInterval;
            }
        }

        /// <summary>
        /// Gets the effective Permission.UtcExpiration.
        /// </summary>
        public DateTime? UtcExpiration
        {
            get
            {
                if (m_AccountExpirationPermission == null)
                    return null;

                return m_AccountExpirationPermission.UtcExpiration;
            }
        }

        /// <summary>
        /// Indicates whether or not the user is valid according to permissions.
        /// </summary>
        public bool IsUserValid(DateTime stampUtc)
        {
            // The expiry instant itself already counts as invalid: with UtcExpiration at T, a
            // stamp one tick before T passes and T itself fails. Without an expiration permission,
            // every stamp is valid.
            if (UtcExpiration.HasValue)
                return stampUtc < UtcExpiration.Value;

            return true;
        }

        private void AddDataPermission(Permission perm, UserCollection allUsers)
        {
            if (allUsers == null)
                throw new ArgumentNullException("allusers");

            if (string.IsNullOrEmpty(perm.DataOwner))
                throw new ArgumentException("Permission data owner is missing.");

            // The owner name is resolved to a User so that rules are grouped by the owner's Id
            // rather than by name.
            User u = allUsers.Get(perm.DataOwner, true);

            // The owner's rules entry is created on demand before the rule is added to it.
            if (!m_DataOwnerRules.ContainsKey(u.Id))
            {
                m_DataOwnerRules.Add(u.Id, new DataOwnerRules(u));
            }

            m_DataOwnerRules[u.Id].AddDataRule(perm);
        }

        private void RemoveDataPermission(Permission perm, UserCollection allUsers)
        {
            if (allUsers == null)
                throw new ArgumentNullException("allusers");

            if (string.IsNullOrEmpty(perm.DataOwner))
                throw new ArgumentException("Permission data owner is missing.");

            User u = allUsers.Get(perm.DataOwner, true);

            // Removing a rule for an owner without an entry does nothing. When an owner's last
            // rule goes, the entry is dropped, so later lookups return null just as they do for an
            // unknown owner.
            if (m_DataOwnerRules.ContainsKey(u.Id))
            {
                DataOwnerRules owner = m_DataOwnerRules[u.Id];
                owner.RemoveDataRule(perm);

                if (owner.RuleCount == 0)
                {
                    m_DataOwnerRules.Remove(u.Id);
                }
            }
        }

        /// <summary>
        /// Lists the names of owners whose reading grants are active now, using one UtcNow taken up
        /// front so every owner is judged at the same instant. Returns null rather than an empty
        /// array when none qualify.
        /// </summary>
        internal string[] GetReadableUsers()
        {
            DateTime utcNow = DateTime.UtcNow;

            List<string> owners = new List<string>();
            foreach (Guid ownerId in m_DataOwnerRules.Keys)
            {
                DataOwnerRules owner = m_DataOwnerRules[ownerId];
                if (owner.IsReadingAllowedActive(utcNow))
                {
                    owners.Add(owner.OwnerName);
                }
            }

            if (owners.Count > 0)
                return owners.ToArray();
            else
                return null;
        }

        private bool IsMyself(Guid userId)
        {
            return m_UserId == userId;
        }

        /// <summary>
        /// Returns null when no rules exist for the owner, and every caller treats null as no
        /// grants and no denials.
        /// </summary>
        private DataOwnerRules GetOwnerRules(Guid ownerId)
        {
            DataOwnerRules boss = null;
            m_DataOwnerRules.TryGetValue(ownerId, out boss);

            return boss;
        }

        /// <summary>
        /// Indicates whether the current user has the
        /// permission to access variables
        /// of all other users identified by the ownerId parameter.
        /// </summary>
        public bool CanAccessAllVariables(AccessType accessType, Guid ownerId, DateTime stampUtc)
        {
            // Each AccessType maps to one private check; any value other than Read, Write or
            // Delete throws NotImplementedException. The two dispatchers below work the same way.
            switch (accessType)
            {
                case AccessType.Read:
                    return CanReadAllVariables(ownerId, stampUtc);

                case AccessType.Write:
                    return CanWriteAllVariables(ownerId, stampUtc);

                case AccessType.Delete:
                    return CanDeleteAllVariables(ownerId, stampUtc);

                default:
                    throw new NotImplementedException("Unknown AccessType: " + accessType);
            }
        }

        private bool CanReadAllVariables(Guid ownerId, DateTime stampUtc)
        {
            // For own data, reading is allowed unless an active ReadingDenied exists on the user's
            // own entry.
            if (IsMyself(ownerId))
            {
                DataOwnerRules self = GetOwnerRules(ownerId);
                if (self != null && self.IsReadingDeniedActive(stampUtc))
                {
                    return false;
                }

                return true;
            }
            else
            {
                // The result equals allReadingAllowed and not readingDenied: an owner without an
                // entry gives false, a grant together with an active denial gives false, and only
                // a grant without a denial gives true.
                bool allReadingAllowed = false;
                bool readingDenied = false;

                DataOwnerRules self = GetOwnerRules(ownerId);
                if (self != null)
                {
                    allReadingAllowed = self.IsAllReadingAllowed(stampUtc);
                    readingDenied = self.IsReadingDeniedActive(stampUtc);
                }

                if (allReadingAllowed && readingDenied)
                {
                    return false;       // Danger. If any ReadingDenied forbids read, then all other ReadingAllowed are void.
                }

                return allReadingAllowed;
            }
        }

        private bool CanWriteAllVariables(Guid ownerId, DateTime stampUtc)
        {
            // Writing all of another owner's variables is never granted here, whatever rules
            // exist; for own data, only an active writing denial on the own entry blocks it.
            if (IsMyself(ownerId))
            {
                DataOwnerRules self = GetOwnerRules(ownerId);
                if (self != null && self.IsWritingDeniedActive(stampUtc))
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CanDeleteAllVariables(Guid ownerId, DateTime stampUtc)
        {
            // Same shape as the write check, but the own-data test asks DataOwnerRules about an
            // active deletion denial.
            if (IsMyself(ownerId))
            {
                DataOwnerRules self = GetOwnerRules(ownerId);
                if (self != null && self.IsDeletingDeniedActive(stampUtc))
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether the current user has the
        /// permission to access variables of at least one
        /// other user identified by the ownerId parameter.
        /// </summary>
        public bool CanAccessSomeVariable(AccessType accessType, Guid ownerId, DateTime stampUtc)
        {
            switch (accessType)
            {
                case AccessType.Read:
                    return CanReadSomeVariable(ownerId, stampUtc);

                case AccessType.Write:
                    return CanWriteSomeVariable(ownerId, stampUtc);

                case AccessType.Delete:
                    return CanDeleteSomeVariable(ownerId, stampUtc);

                default:
                    throw new NotImplementedException("Unknown AccessType: " + accessType);
            }
        }

        internal bool CanReadSomeVariable(Guid ownerId, DateTime stampUtc)
        {
            // Own data always counts as partly readable, without checking denials.
            if (IsMyself(ownerId))
                return true;

            // For another owner, one active reading grant is enough; denials are not consulted, so
            // this can return true where CanReadAllVariables returns false.
            DataOwnerRules dor = GetOwnerRules(ownerId);

            return (dor != null && dor.IsSomeReadingAllowed(stampUtc));
        }

        private bool CanWriteSomeVariable(Guid ownerId, DateTime stampUtc)
        {
            // Writing or deleting some variable reduces to an ownership test, and stampUtc is not
            // used; CanDeleteSomeVariable below does the same.
            if (IsMyself(ownerId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CanDeleteSomeVariable(Guid ownerId, DateTime stampUtc)
        {
            if (IsMyself(ownerId))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates whether the current user has permission
        /// to access a particular variable given to the method.
        /// </summary>
        public bool CanAccessVariable(AccessType accessType, Variable variable, DateTime stampUtc)
        {
            switch (accessType)
            {
                case AccessType.Read:
                    return CanReadVariable(variable, stampUtc);

                case AccessType.Write:
                    return CanWriteVariable(variable, stampUtc);

                case AccessType.Delete:
                    return CanDeleteVariable(variable, stampUtc);

                default:
                    throw new NotImplementedException("Unknown AccessType: " + accessType);
            }
        }

        private bool CanReadVariable(Variable variable, DateTime stampUtc)
        {
            if (variable == null)
                throw new ArgumentNullException("variable");

            // Same decision as CanReadAllVariables, but per variable: the owner comes from
            // variable.UserId, and the rules are asked about this variable, so a rule can grant or
            // deny it specifically.
            if (IsMyself(variable.UserId))
            {
                DataOwnerRules self = GetOwnerRules(variable.UserId);
                if (self != null && self.IsReadingDenied(variable, stampUtc))
                {
                    return false;
                }

                return true;
            }
            else
            {
                // Both flags stay false when the owner has no rules entry, which makes the result
                // false.
                bool readingAllowed = false;
                bool readingDenied = false;

                DataOwnerRules self = GetOwnerRules(variable.UserId);
                if (self != null)
                {
                    readingAllowed = self.IsReadingAllowed(variable, stampUtc);
                    readingDenied = self.IsReadingDenied(variable, stampUtc);
                }

                if (readingAllowed && readingDenied)
                {
                    return false;       // Danger. If any ReadingDenied forbids read, then all other ReadingAllowed are void.
                }

                return readingAllowed;
            }
        }

        private bool CanWriteVariable(Variable variable, DateTime stampUtc)
        {
            if (variable == null)
                throw new ArgumentNullException("variable");

            // Other owners' variables are never writable; own variables are writable unless the
            // own entry denies writing this variable at stampUtc.
            if (IsMyself(variable.UserId))
            {
                DataOwnerRules self = GetOwnerRules(variable.UserId);
                if (self != null && self.IsWritingDenied(variable, stampUtc))
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CanDeleteVariable(Variable variable, DateTime stampUtc)
        {
            if (variable == null)
                throw new ArgumentNullException("variable");

            // Own variables are deletable unless the own entry reports a deletion denial for this
            // variable; other owners' variables never are.
            if (IsMyself(variable.UserId))
            {
                DataOwnerRules self = GetOwnerRules(variable.UserId);
                if (self != null && self.IsDeletingDenied(variable, stampUtc))
                {
                    return false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
