/*
 * Describes a group: names, description, generic flag, state, validity, creator and updater audit
 * fields, delete-after time and a name-uniqueness flag. The constructor sorts several keys into
 * the base class's read-only and write-only key sets. GetDomainFromFullName takes the domain part
 * of FullyQualifiedName through a shared helper.
 */
using System;
using RALROVO.Domain2.Shared.Exception;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class GroupDetail: KVDataBase<GroupDetail, GroupDetail.GroupDetailKeys>
    {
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
        };

        /// <summary>
        /// Values are OK = 0, BLOCKED = 1, DELETED = 2 and PreparedToDelete = 3. PreparedToDelete
        /// is 4 in DomainInfoDetailKeys_State, so group and domain states cannot be converted into
        /// each other by their numbers.
        /// </summary>
        public enum GroupDetailKeys_State : uint
        {
            OK,
            BLOCKED,
            DELETED,
            // State names 267 and 410 use with no counterpart here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md)
            PreparedToDelete,
        }

        public Guid?                 Guid                { get; set; }
        public string                Name                { get; set; }
        public string                FullyQualifiedName  { get; set; }
        public string                Description         { get; set; }
        public bool?                 IsGeneric           { get; set; }
        public GroupDetailKeys_State?  State               { get; set; }
        public DateTime?             ValidTo             { get; set; }
        public Guid?                 Creator             { get; set; }
        public DateTime?             Created             { get; set; }
        public Guid?                 LastUpdater         { get; set; }
        public DateTime?             LastUpdate          { get; set; }
        public DateTime?             DeleteAfter         { get; set; }
        public bool?                 IsNameUnique        { get; set; }

        public GroupDetail()
        {
            // IsGeneric, FullyQualifiedName and ValidTo go only into the read-only set.
            // DeleteAfter and IsNameUnique go into both the read-only and the write-only sets.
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
            // The helper returns a (domain, login) pair; the login part is discarded.
            var (domain, _) = DataModelHelpers.GetDomainAndLoginFromFullName(FullyQualifiedName);
            return domain;
        }
    }
}
