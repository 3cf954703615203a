/*
 * Two key/value models: UserMetadataInfo pairs an application with its metadata entries, and
 * UserMetadataInfoData is one entry with a Guid, a key and a text value.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserMetadataInfo : KVDataBase<UserMetadataInfo, UserMetadataInfo.UserMetadataInfoKeys>
    {
        public enum UserMetadataInfoKeys
        {
            ApplicationInfo ,
            Metadata
        }

        public ApplicationInfo ApplicationInfo { get; set; }
        /// <summary>
        /// The constructor does not create this list, so it reads null until assigned.
        /// </summary>
        public List<UserMetadataInfoData> Metadata { get; set; }

        public UserMetadataInfo() : base()
        {
        }
    }

    public class UserMetadataInfoData : KVDataBase<UserMetadataInfoData, UserMetadataInfoData.UserMetadataInfoDataKeys>
    {
        public enum UserMetadataInfoDataKeys
        {
            Guid ,
            Key,
            Value
        }
        public Guid? Guid { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }

        public UserMetadataInfoData() : base()
        {
        }
    }
}
