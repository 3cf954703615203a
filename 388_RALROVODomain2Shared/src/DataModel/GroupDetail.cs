/*
 * Key-value data model for one group's details, including its fully qualified name, state, audit
 * fields and deletion time. The constructor puts several keys into the base class's read-only and
 * write-only sets, and GetDomainFromFullName derives the domain from the qualified name through
 * DataModelHelpers.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class GroupDetail : KVDataBase<GroupDetail, GroupDetail.GroupDetailKeys>
    {
        public Guid? Guid { get; set; }
        public string Name { get; set; }
        public string FullyQualifiedName { get; set; }
        public string Description { get; set; }
        public bool? IsGeneric { get; set; }
        public GroupDetailKeys_State? State { get; set; }
        public DateTime? ValidTo { get; set; }

        public Guid? Creator { get; set; }
        public DateTime? Created { get; set; }

        public Guid? LastUpdater { get; set; }
        public DateTime? LastUpdate { get; set; }

        public DateTime? DeleteAfter { get; set; }

        public bool? IsNameUnique { get; set; }

        public GroupDetail() : base()
        {
            // IsGeneric, FullyQualifiedName and ValidTo go only into the read-only set, while
            // DeleteAfter and IsNameUnique go into both sets.
            m_ReadOnlyKeys.Add(GroupDetailKeys.IsGeneric);
            m_ReadOnlyKeys.Add(GroupDetailKeys.FullyQualifiedName);
            m_ReadOnlyKeys.Add(GroupDetailKeys.ValidTo);
            m_ReadOnlyKeys.Add(GroupDetailKeys.DeleteAfter);
            m_WriteOnlyKeys.Add(GroupDetailKeys.DeleteAfter);
            m_ReadOnlyKeys.Add(GroupDetailKeys.IsNameUnique);
            m_WriteOnlyKeys.Add(GroupDetailKeys.IsNameUnique);
        }

        public string GetDomainFromFullName()
        {
            // Gives an empty string when FullyQualifiedName is null, has no backslash, or has
            // nothing after the domain part; for "CORP\group" it gives "CORP".
            var result = DataModelHelpers.GetDomainAndLoginFromFullName(FullyQualifiedName);
            return result.Item1;
        }

        public enum GroupDetailKeys
        {
            Guid,
            Name,
            FullyQualifiedName,
            Description,
            IsGeneric,
            State,
            ValidTo,
            Creator,
            Created,
            LastUpdater,
            LastUpdate,
            DeleteAfter,
            IsNameUnique
        }

        /// <summary>
        /// States are stored as uint with fixed numbers 0 to 2.
        /// </summary>
        public enum GroupDetailKeys_State : uint
        {
            OK = 0,
            BLOCKED = 1,
            DELETED = 2
        }
    }
}
