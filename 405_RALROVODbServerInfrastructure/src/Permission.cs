/*
 * Holds one access rule that grants a user a RuleType, optionally narrowed to a data owner or to
 * key sets, with an optional quota, minimum save interval and UTC expiry. The parameterized
 * constructors validate their arguments, while the parameterless constructor and the property
 * setters accept any value.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.Infrastructure
{
    public class Permission
    {
        private Guid m_Id;

        public Guid Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        private string m_User;

        public string User
        {
            get { return m_User; }
            set { m_User = value; }
        }

        private RuleType m_Rule;

        public RuleType Rule
        {
            get { return m_Rule; }
            set { m_Rule = value; }
        }

        /// <summary>
        /// True only for a non-empty DataOwner; null and empty both mean there is no data owner.
        /// </summary>
        public bool IsDataOwner { get { return !string.IsNullOrEmpty(m_DataOwner); } }

        private string m_DataOwner;

        public string DataOwner
        {
            get { return m_DataOwner; }
            set { m_DataOwner = value; }
        }

        /// <summary>
        /// A null list and an empty list both report that there are no keys.
        /// </summary>
        public bool IsKeys { get { return m_Keys != null && m_Keys.Count > 0; } }

        private List<RALROVO.Db.Server.Shared.KeyValuePair[]> m_Keys;

        public List<RALROVO.Db.Server.Shared.KeyValuePair[]> Keys
        {
            get { return m_Keys;  }
            set { m_Keys = value; }
        }

        /// <summary>
        /// Null leaves the quota unset; MinSaveInterval and UtcExpiration below follow the same
        /// pattern.
        /// </summary>
        private int? m_Quota;

        public int? Quota
        {
            get { return m_Quota;  }
            set { m_Quota = value; }
        }

        private TimeSpan? m_MinSaveInterval;

        public TimeSpan? MinSaveInterval
        {
            get { return m_MinSaveInterval;  }
            set { m_MinSaveInterval = value; }
        }

        private DateTime? m_UtcExpiration;

        public DateTime? UtcExpiration
        {
            get { return m_UtcExpiration;  }
            set { m_UtcExpiration = value; }
        }

        public Permission()
        {
        }

        /// <summary>
        /// Rejects a null or empty user and RuleType.None before any field is assigned.
        /// </summary>
        public Permission(Guid id, string user, RuleType rule)
        {
            CheckUserParam(user);
            CheckRuleParam(rule);

            m_Id   = id;
            m_User = user;
            m_Rule = rule;
        }

        /// <summary>
        /// Runs the three-argument checks first, then also requires a non-empty dataOwner.
        /// </summary>
        public Permission(Guid id, string user, RuleType rule, string dataOwner)
            : this(id, user, rule)
        {
            CheckDataOwnerParam(dataOwner);

            m_DataOwner = dataOwner;
        }

        #region Permission Checks

        private static void CheckUserParam(string user)
        {
            if (string.IsNullOrEmpty(user))
            {
                // An empty user string also raises ArgumentNullException here, not
                // ArgumentException.
                throw new ArgumentNullException("user");
            }
        }

        private static void CheckDataOwnerParam(string dataOwner)
        {
            if (string.IsNullOrEmpty(dataOwner))
            {
                throw new ArgumentNullException("dataOwner");
            }
        }

        private static void CheckRuleParam(RuleType rule)
        {
            if (rule == RuleType.None)
            {
                throw new ArgumentException("Rule cannot be None");
            }
        }

        /// <summary>
        /// Zero passes; only negative values are rejected.
        /// </summary>
        private static void CheckVariablesLimitParam(int variablesLimit)
        {
            if (variablesLimit < 0)
            {
                throw new ArgumentException("Variables Limit cannot be negative.");
            }
        }

        /// <summary>
        /// A DateTime of kind Local or Unspecified fails, even when it holds the intended instant.
        /// </summary>
        private static void CheckExpirationUtcParam(DateTime expirationUtc)
        {
            if (expirationUtc.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("Expiration must be Utc time");
            }
        }

        #endregion
    }
}
