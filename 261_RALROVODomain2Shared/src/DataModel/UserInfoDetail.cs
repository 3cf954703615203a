/*
 * Holds a user's contact and audit details: mail, phone, validity start, creation and last-update
 * stamps.
 */
using RALROVO.Domain2.Shared.Exception;
using System;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserInfoDetail : KVDataBase<UserInfoDetail, UserInfoDetail.UserInfoDetailKeys>
    {
        public enum UserInfoDetailKeys
        {
            Guid = 0,

            Mail = 1,
            Phone = 2,

            ValidFrom = 3,
            Created = 4,

            LastUpdater = 5,
            LastUpdate = 6
        }

        /// <summary>
        /// UserInfoBase's Guid setter overwrites this when the detail is already attached to it.
        /// </summary>
        public Nullable<Guid> Guid { get; set; }

        public string Mail { get; set; }
        public string Phone { get; set; }

        public Nullable<DateTime> ValidFrom { get; set; }
        public Nullable<DateTime> Created { get; set; }

        /// <summary>
        /// LastUpdater is a Guid reference, not a name.
        /// </summary>
        public Nullable<Guid> LastUpdater { get; set; }
        public Nullable<DateTime> LastUpdate { get; set; }
    }
}
