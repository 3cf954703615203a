/*
 * Key/value model that bundles a user's base record with lists of auth entries, groups, external
 * domain roles, application metadata and devices. Each enum member names a property, and the
 * constructor creates no lists, so unset ones read null.
 */
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserInfoFull : KVDataBase<UserInfoFull, UserInfoFull.UserInfoFullKeys>
    {
        public enum UserInfoFullKeys
        {
            UserInfoBase,
            AuthInfo,
            GroupInfo,
            ExternalsDomain,
            UserMetadataInfo,
            DeviceInfo
        }

        public UserInfoBase UserInfoBase { get; set; }

        //AuthInfo
        public List<AuthInfo> AuthInfo { get; set; }
        //GroupInfo
        public List<GroupInfo> GroupInfo { get; set; }

        public List<DomainInfoRole> ExternalsDomain { get; set; }

        /// <summary>
        /// List of applications associated with user and their metadata
        /// </summary>
        public List<UserMetadataInfo> UserMetadataInfo { get; set; }
        
        public List<DeviceInfo> DeviceInfo { get; set; }


        public UserInfoFull() : base()
        {
        }
    }
}
