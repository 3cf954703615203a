/*
 * Key/value model of a user's core record: login, names, validity, creator, state and
 * temporary-user quotas. ValidToIsSetToNull has no enum key; it lets
 * GetKeysToUpdateByNullValueNoGuid include ValidTo in an update while ValidTo is null.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserInfoBaseData : KVDataBase<UserInfoBaseData, UserInfoBaseData.UserInfoBaseDataKeys>
    {
        public enum UserInfoBaseDataKeys
        {
            Guid,
            Login,
            FullyQualifiedName,
            Name,
            Surname,
            ValidTo,
            Creator,
            State,
            IsTemporary,
            MaxTmpUsers,
            CreatedTmpUsers,
            Description,
            DeleteAfter,
            IsLoginUnique
        }

        /// <summary>
        /// Stored as uint: OK 0, BLOCKED 1, DELETED 2, INVALID 3, PWD_CHANGE 4, REGISTRATION 5.
        /// </summary>
        public enum UserInfoBaseDataKeys_State : uint
        {
            OK = 0,
            BLOCKED,
            DELETED,    //User was deleted. User can be deleted
            INVALID,    //User failed to pass all tests to be OK == user exceeds valid date to etc.
            PWD_CHANGE, //User should change password 
            REGISTRATION //User is waiting to activate profile by confirming mail
        }

        public Guid? Guid { get; set; }
        public string Login { get; set; }
        public string FullyQualifiedName { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public DateTime? ValidTo { get; set; }
        public Guid? Creator { get; set; }
        public UserInfoBaseDataKeys_State? State { get; set; }
        public bool? IsTemporary { get; set; }
        public int? MaxTmpUsers { get; set; }
        public int? CreatedTmpUsers { get; set; }
        public string Description { get; set; }

        public DateTime? DeleteAfter { get; set; }

        public bool? IsLoginUnique { get; set; }

        public bool? ValidToIsSetToNull { get; set; }


        /// <summary>
        /// DeleteAfter and IsLoginUnique go into both the read-only and the write-only key lists,
        /// while FullyQualifiedName and CreatedTmpUsers go only into the read-only list.
        /// </summary>
        public UserInfoBaseData() : base()
        {
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.FullyQualifiedName);
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.CreatedTmpUsers);
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.DeleteAfter);
            m_WriteOnlyKeys.Add(UserInfoBaseDataKeys.DeleteAfter);
            m_ReadOnlyKeys.Add(UserInfoBaseDataKeys.IsLoginUnique);
            m_WriteOnlyKeys.Add(UserInfoBaseDataKeys.IsLoginUnique);
        }

        /// <summary>
        /// Returns Item1 of the pair that DataModelHelpers.GetDomainAndLoginFromFullName builds
        /// from FullyQualifiedName.
        /// </summary>
        public string GetDomainFromFullName()
        {
            return  DataModelHelpers.GetDomainAndLoginFromFullName(FullyQualifiedName).Item1;
        }
    }
}
