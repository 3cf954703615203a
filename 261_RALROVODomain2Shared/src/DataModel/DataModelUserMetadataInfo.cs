/*
 * Models a user's metadata for one application: the ApplicationInfo plus a list of Guid-identified
 * key/value string rows, both on the keyed-data base class.
 */
using RALROVO.Domain2.Shared.Exception;
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserMetadataInfo : KVDataBase<UserMetadataInfo, UserMetadataInfo.UserMetadataInfoKeys>
    {
        public enum UserMetadataInfoKeys
        {
            ApplicationInfo = 0,
            Metadata = 1
        }

        public ApplicationInfo ApplicationInfo { get; set; }
        public List<UserMetadataInfoData> Metadata { get; set; }
    }

    public class UserMetadataInfoData : KVDataBase<UserMetadataInfoData, UserMetadataInfoData.UserMetadataInfoDataKeys>
    {
        public enum UserMetadataInfoDataKeys
        {
            Guid = 0,
            Key = 1,
            Value = 2,
        }

        public Nullable<Guid> Guid { get; set; }

        public string Key { get; set; }
        /// <summary>
        /// Values are untyped strings; any typed meaning is left to callers.
        /// </summary>
        public string Value { get; set; }
    }
}
