/*
 * Bundles a user's base record with lists of the user's authentication entries, groups, external
 * domains, metadata and devices, each named by UserInfoFullKeys.
 */
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserInfoFull : KVDataBase<UserInfoFull, UserInfoFull.UserInfoFullKeys>
    {
        public enum UserInfoFullKeys
        {
            UserInfoBase = 0,
            AuthInfo = 1,
            GroupInfo = 2,
            ExternalsDomain = 3,
            UserMetadataInfo = 4,
            DeviceInfo = 5
        }

        /// <summary>
        /// There is no Copy override here, unlike UserInfoBase, so this class adds no deep copying
        /// of these lists.
        /// </summary>
        public UserInfoBase UserInfoBase { get; set; }
        public List<AuthInfo> AuthInfo { get; set; }
        public List<GroupInfo> GroupInfo { get; set; }
        public List<DomainInfoRole> ExternalsDomain { get; set; }
        public List<UserMetadataInfo> UserMetadataInfo { get; set; }
        public List<DeviceInfo> DeviceInfo { get; set; }
    }
}
