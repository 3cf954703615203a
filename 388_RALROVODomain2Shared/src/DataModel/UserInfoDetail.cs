/*
 * Key/value model of a user's contact and change details: mail, phone, validity start, creation
 * time, and last update with its updater. UserInfoBase's Guid setter overwrites this Guid when
 * this object is already attached.
 */
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserInfoDetail : KVDataBase<UserInfoDetail, UserInfoDetail.UserInfoDetailKeys>
    {
        public enum UserInfoDetailKeys
        {
            Guid,
            Mail,
            Phone,
            ValidFrom,
            Created,
            LastUpdater,
            LastUpdate
        }

        public Guid? Guid { get; set; }
        public string Mail { get; set; }
        public string Phone { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? Created { get; set; }
        public Guid? LastUpdater { get; set; }
        public DateTime? LastUpdate { get; set; }

        public UserInfoDetail() : base()
        {
        }
    }
}
