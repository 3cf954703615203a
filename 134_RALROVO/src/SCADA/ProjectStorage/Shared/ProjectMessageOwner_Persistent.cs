/*
 * Persisted form of a project message owner that wraps a DomainEntityKey. It exposes the key's
 * type, name and domain as string properties for JSON while keeping the key itself out of
 * serialization. Type maps entity types to the strings User, Group or Unknown on read and back to
 * entity types on write, and an overridable hook picks the user type. Equality, hashing and
 * ToString all defer to the wrapped key, and the key's fields also feed the log scope items.
 */
using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Logging;
using Newtonsoft.Json;

namespace RALROVO.SCADA.ProjectStorage.Shared
{
    public class ProjectMessageOwner_Persistent
        : ILogScopeItems
        , IEquatable<ProjectMessageOwner_Persistent>
    {
        public const string OwnerType_User = "User";
        public const string OwnerType_Group = "Group";
        public const string OwnerType_Unknown = "Unknown";

        [JsonIgnore] private DomainEntityKey m_DomainEntityKey;

        [JsonIgnore]
        public DomainEntityKey DomainEntityKey => m_DomainEntityKey;

        /// <summary>
        /// Subclasses override this to choose which entity type an incoming "User" becomes; the
        /// base returns AdfsUser.
        /// </summary>
        protected virtual DomainEntityType GetUserEntityType() => DomainEntityType.AdfsUser;

        public ProjectMessageOwner_Persistent()
        {
        }

        public ProjectMessageOwner_Persistent(DomainEntityKey domainEntityKey)
        {
            m_DomainEntityKey = domainEntityKey;
        }

        /// <summary>
        /// Both user entity types read as "User", so the trip back through the setter can turn a
        /// RalrovoUser into the type from GetUserEntityType.
        /// </summary>
        public string Type
        {
            get
            {
                switch (m_DomainEntityKey.Type)
                {
                    case DomainEntityType.AdfsUser:
                    case DomainEntityType.RalrovoUser:
                        return OwnerType_User;
                    case DomainEntityType.AdfsGroup:
                        return OwnerType_Group;
                    default:
                        return OwnerType_Unknown;
                }
            }
            set
            {
                // The match ignores case, so "user" or "USER" map to the hook's type. Null or any
                // other string becomes Unknown.
                if (string.Equals(value, OwnerType_User, StringComparison.InvariantCultureIgnoreCase))
                    m_DomainEntityKey.Type = GetUserEntityType();
                else if (string.Equals(value, OwnerType_Group, StringComparison.InvariantCultureIgnoreCase))
                    m_DomainEntityKey.Type = DomainEntityType.AdfsGroup;
                else
                    m_DomainEntityKey.Type = DomainEntityType.Unknown;
            }
        }

        public string Name
        {
            get => m_DomainEntityKey.Name;
            set => m_DomainEntityKey.Name = value;
        }

        public string Domain
        {
            get => m_DomainEntityKey.Domain;
            set => m_DomainEntityKey.Domain = value;
        }

        public override string ToString()
        {
            return m_DomainEntityKey.ToString();
        }

        public string GetFullName()
        {
            return m_DomainEntityKey.FullName;
        }

        public void AddLogScopeItems(LogScopeLevel level, LogScopeItems logItems)
        {
            // Logs the raw entity type and the key's Id, which none of the JSON properties carry.
            logItems.Add("Type", m_DomainEntityKey.Type, false, false);
            logItems.Add("Name", m_DomainEntityKey.Name, false, false);
            logItems.Add("Domain", m_DomainEntityKey.Domain, false, false);
            logItems.Add("Guid", m_DomainEntityKey.Id, false, false);
        }

        [JsonIgnore]
        public bool IsTypeOk => IsUser || IsGroup;

        [JsonIgnore]
        public bool IsUser => m_DomainEntityKey.IsUser;
        [JsonIgnore]
        public bool IsGroup => m_DomainEntityKey.IsGroup;

        public override int GetHashCode()
        {
            return m_DomainEntityKey.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null and objects of other types return false before the typed comparison.
            if (!(obj is ProjectMessageOwner_Persistent)) return false;
            return Equals((ProjectMessageOwner_Persistent) obj);
        }

        public bool Equals(ProjectMessageOwner_Persistent other)
        {
            return other != null && m_DomainEntityKey.Equals(other.m_DomainEntityKey);
        }
    }
}
