/*
 * Key/value model of a user that aggregates a domain role, two permission lists, base data and
 * detail. The Guid setter pushes its value down to UserInfoBaseData and UserInfoDetail when they
 * exist, and Copy deep-copies each nested part.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class UserInfoBase : KVDataBase<UserInfoBase, UserInfoBase.UserInfoBaseKeys>
    {
        public enum UserInfoBaseKeys
        {
            Guid,
            DomainInfoRole,
            PermissionInfo_Diff,
            PermissionInfo_Effective,
            UserInfoBaseData,
            UserInfoDetail,
            ContextRelationCreated
        }

        private Guid? m_Guid;

        public Guid? Guid
        {
            get
            {
                return m_Guid;
            }
            set
            {
                // Children get the Guid only if they already exist. Assigning UserInfoBaseData
                // after Guid does not propagate it, so set Guid after attaching the children.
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

        public DateTime? ContextRelationCreated { get; set; }

        /// <summary>
        /// PermissionInfo_Effective and ContextRelationCreated go into the base's read-only key
        /// list.
        /// </summary>
        public UserInfoBase() : base()
        {
            m_ReadOnlyKeys.Add(UserInfoBaseKeys.PermissionInfo_Effective);
            m_ReadOnlyKeys.Add(UserInfoBaseKeys.ContextRelationCreated);
        }

        
        /// <summary>
        /// Each non-null reference member is copied through its own Copy, lists element by element,
        /// so changing the copy's permissions leaves this instance untouched. Null members are not
        /// handled here.
        /// </summary>
        public override UserInfoBase Copy()
        {
            var copy = base.Copy();
            if (DomainInfoRole != null)
            {
                copy.DomainInfoRole = DomainInfoRole.Copy();
            }
            if (PermissionInfo_Diff != null)
            {
                copy.PermissionInfo_Diff = new List<PermissionInfo>();
                foreach (var permInfo in PermissionInfo_Diff)
                {
                    copy.PermissionInfo_Diff.Add(permInfo.Copy());
                }
            }
            if (PermissionInfo_Effective != null)
            {
                copy.PermissionInfo_Effective = new List<PermissionInfo>();
                foreach (var permInfo in PermissionInfo_Effective)
                {
                    copy.PermissionInfo_Effective.Add(permInfo.Copy());
                }
            }
            if (UserInfoBaseData != null)
            {
                copy.UserInfoBaseData = UserInfoBaseData.Copy();
            }
            if (UserInfoDetail != null)
            {
                copy.UserInfoDetail = UserInfoDetail.Copy();
            }
            // A nullable DateTime is a value type, so plain assignment already copies it.
            copy.ContextRelationCreated = ContextRelationCreated;

            return copy;
        }
    }
}
