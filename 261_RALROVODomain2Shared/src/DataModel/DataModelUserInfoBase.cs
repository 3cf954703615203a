/*
 * Models a user as keyed parts on the keyed-data base class: identity, domain role, permission
 * lists, base data and detail. Each key enum names one property. UserInfoBase owns a
 * UserInfoBaseData and a UserInfoDetail and pushes its Guid into both. Its Copy gives the result
 * its own permission lists. UserInfoBaseData carries login, names, validity, state and
 * temporary-user counts, and marks some keys read-only, write-only or both.
 */
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserInfoBase : KVDataBase<UserInfoBase, UserInfoBase.UserInfoBaseKeys>
    {
        /// <summary>
        /// Member names match the property names, and reflection by key name, as in the update-key
        /// scan in the extensions, relies on that match.
        /// </summary>
        public enum UserInfoBaseKeys
        {
            Guid = 0,

            DomainInfoRole = 1,

            PermissionInfo_Diff = 2,
            PermissionInfo_Effective = 3,

            UserInfoBaseData = 4,
            UserInfoDetail = 5,

            ContextRelationCreated = 6
        }

        public UserInfoBase()
        {
            // PermissionInfo_Diff is not added here, unlike the effective list and the relation
            // timestamp.
            m_ReadOnlyKeys.Add(UserInfoBaseKeys.PermissionInfo_Effective);
            m_ReadOnlyKeys.Add(UserInfoBaseKeys.ContextRelationCreated);
        }

        private Nullable<Guid> m_Guid;
        public Nullable<Guid> Guid
        {
            get { return m_Guid; }
            // Pushes the new value, null included, into whichever child is already attached; a
            // child attached after this keeps its own Guid until Guid is set again.
            set
            {
                m_Guid = value;

                if (UserInfoBaseData != null)
                    UserInfoBaseData.Guid = value;

                if (UserInfoDetail != null)
                    UserInfoDetail.Guid = value;
            }
        }

        public DomainInfoRole DomainInfoRole { get; set; }

        public List<PermissionInfo> PermissionInfo_Diff { get; set; }
        public List<PermissionInfo> PermissionInfo_Effective { get; set; }

        public UserInfoBaseData UserInfoBaseData { get; set; }
        public UserInfoDetail UserInfoDetail { get; set; }

        public Nullable<DateTime> ContextRelationCreated { get; set; }

        public override UserInfoBase Copy()
        {
            // Starts from the base copy, then gives the result new List instances filled with each
            // element's Copy() result, so the lists are not shared with this instance; null parts
            // are left as the base copy set them.
            var _rv = base.Copy();

            if (DomainInfoRole != null)
                _rv.DomainInfoRole = DomainInfoRole.Copy();

            if (PermissionInfo_Diff != null)
            {
                _rv.PermissionInfo_Diff = new List<PermissionInfo>();
                foreach (var p in PermissionInfo_Diff)
                    _rv.PermissionInfo_Diff.Add(p.Copy());
            }

            if (PermissionInfo_Effective != null)
            {
                _rv.PermissionInfo_Effective = new List<PermissionInfo>();
                foreach (var p in PermissionInfo_Effective)
                    _rv.PermissionInfo_Effective.Add(p.Copy());
            }

            if (UserInfoBaseData != null)
                _rv.UserInfoBaseData = UserInfoBaseData.Copy();

            if (UserInfoDetail != null)
                _rv.UserInfoDetail = UserInfoDetail.Copy();

            // A nullable DateTime is a value type, so plain assignment is enough.
            _rv.ContextRelationCreated = ContextRelationCreated;

            return _rv;
        }
    }

    public class UserInfoBaseData : KVDataBase<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>
    {
        public enum UserInfoBaseDataKeys_State : uint
        {
            OK = 0,
            BLOCKED = 1,
            DELETED = 2,
            INVALID = 3,
            PWD_CHANGE = 4,
            /// <summary>
            /// PreparedToDelete below has no explicit value, so it takes 6 (5 + 1); a member
            /// inserted between them would renumber it.
            /// </summary>
            REGISTRATION = 5,
            // State names 267 and 410 use with no counterpart here (406_RALROVONetCoreDomain2HostControl/Domain2Names-joins.md)
            PreparedToDelete,
        }

        public enum UserInfoBaseDataKeys
        {
            Guid = 0,

            Login = 1,
            FullyQualifiedName = 2,

            Name = 3,
            Surname = 4,

            ValidTo = 5,
            Creator = 6,

            State = 7,

            IsTemporary = 8,
            MaxTmpUsers = 9,
            CreatedTmpUsers = 10,

            Description = 11,
            DeleteAfter = 12,
            IsLoginUnique = 13,
        }

        public UserInfoBaseData()
        {
            // DeleteAfter and IsLoginUnique go into both the read-only and write-only sets;
            // FullyQualifiedName and CreatedTmpUsers are only read-only.
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.FullyQualifiedName);
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.CreatedTmpUsers);
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.DeleteAfter);
            m_WriteOnlyKeys.Add(UserInfoBaseDataKeys.DeleteAfter);
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.IsLoginUnique);
            m_WriteOnlyKeys.Add(UserInfoBaseDataKeys.IsLoginUnique);
        }

        public Nullable<Guid> Guid { get; set; }

        public string Login { get; set; }
        public string FullyQualifiedName { get; set; }

        public string Name { get; set; }
        public string Surname { get; set; }

        public Nullable<DateTime> ValidTo { get; set; }
        public Nullable<Guid> Creator { get; set; }

        /// <summary>
        /// Null means no state was given, which differs from OK, whose value is 0.
        /// </summary>
        public Nullable<UserInfoBaseDataKeys_State> State { get; set; }

        public Nullable<bool> IsTemporary { get; set; }
        public Nullable<int> MaxTmpUsers { get; set; }
        public Nullable<int> CreatedTmpUsers { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// This attribute is not part canonical model. It's used only locally in DS2.
        /// </summary>
        public Nullable<DateTime> DeleteAfter { get; set; }

        public Nullable<bool> IsLoginUnique { get; set; }
        /// <summary>
        /// Not a key in UserInfoBaseDataKeys; GetKeysToUpdateByNullValueNoGuid finds it by the name
        /// ValidTo + "IsSetToNull", so with ValidTo null and this true, ValidTo is still listed for
        /// update.
        /// </summary>
        public Nullable<bool> ValidToIsSetToNull { get; set; }

        public string GetDomainFromFullName()
        {
            return DataModelHelpers.GetDomainAndLoginFromFullName(FullyQualifiedName).Item1;
        }
    }
}
