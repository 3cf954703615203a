/*
 * Key-value data model for a group together with its role, permission lists, detail record, parent
 * and child groups and child users. The Guid setter keeps the nested GroupDetail's Guid in step.
 * The constructor marks the hierarchy lists, counts, effective permissions and relation time as
 * read-only keys. Copy starts from the base class copy, then replaces each non-null nested object
 * and list with new ones built from the items' own Copy methods, recursing through parent and
 * child groups.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Shared.DataModel
{
    public class GroupInfo : KVDataBase<GroupInfo, GroupInfo.GroupInfoKeys>
    {
        private Guid? m_Guid;
        public Guid? Guid
        {
            get { return m_Guid; }
            set
            {
                m_Guid = value;
                // The id reaches only a GroupDetail that is already attached; assigning
                // GroupDetail later does not pick up this Guid, so attach GroupDetail first when
                // both must match.
                if (GroupDetail != null)
                    GroupDetail.Guid = value;
            }
        }

        public DomainInfoRole DomainInfoRole { get; set; }

        public List<PermissionInfo> PermissionInfo_Diff { get; set; }

        public List<PermissionInfo> PermissionInfo_Effective { get; set; }

        public GroupDetail GroupDetail { get; set; }

        public List<GroupInfo> ParentGroups { get; set; }

        public List<GroupInfo> ChildGroups { get; set; }

        public int ChildGroupsCount { get; set; }

        public List<UserInfoBase> ChildUsers { get; set; }

        public int ChildUsersCount { get; set; }

        public DateTime? ContextRelationCreated { get; set; }
        public GroupInfo()
            : base()
        {
            // Seven keys are added here; Guid, DomainInfoRole, PermissionInfo_Diff and GroupDetail
            // stay out of the read-only set.
            m_ReadOnlyKeys.Add(GroupInfoKeys.ParentGroups);
            m_ReadOnlyKeys.Add(GroupInfoKeys.ChildGroups);
            m_ReadOnlyKeys.Add(GroupInfoKeys.ChildGroupsCount);
            m_ReadOnlyKeys.Add(GroupInfoKeys.ChildUsers);
            m_ReadOnlyKeys.Add(GroupInfoKeys.ChildUsersCount);
            m_ReadOnlyKeys.Add(GroupInfoKeys.PermissionInfo_Effective);
            m_ReadOnlyKeys.Add(GroupInfoKeys.ContextRelationCreated);
        }

        public override GroupInfo Copy()
        {
            // The base copy comes first; nested members that are null on this object are not
            // touched below, so they keep whatever base.Copy gave them.
            GroupInfo goalObject = base.Copy();

            if (DomainInfoRole != null)
                goalObject.DomainInfoRole = DomainInfoRole.Copy();

            if (PermissionInfo_Diff != null)
            {
                // A new list is built so the copy does not share the list instance with this
                // object, and each item is copied on its own.
                goalObject.PermissionInfo_Diff = new List<PermissionInfo>();
                foreach (var item in PermissionInfo_Diff)
                {
                    goalObject.PermissionInfo_Diff.Add(item.Copy());
                }
            }

            if (PermissionInfo_Effective != null)
            {
                goalObject.PermissionInfo_Effective = new List<PermissionInfo>();
                foreach (var item in PermissionInfo_Effective)
                {
                    goalObject.PermissionInfo_Effective.Add(item.Copy());
                }
            }

            if (GroupDetail != null)
                goalObject.GroupDetail = GroupDetail.Copy();

            if (ParentGroups != null)
            {
                goalObject.ParentGroups = new List<GroupInfo>();
                foreach (var item in ParentGroups)
                {
                    // Parent and child groups pass through this same override, so their own nested
                    // lists are copied as well, to any depth.
                    goalObject.ParentGroups.Add(item.Copy());
                }
            }

            if (ChildGroups != null)
            {
                goalObject.ChildGroups = new List<GroupInfo>();
                foreach (var item in ChildGroups)
                {
                    goalObject.ChildGroups.Add(item.Copy());
                }
            }

            if (ChildUsers != null)
            {
                goalObject.ChildUsers = new List<UserInfoBase>();
                foreach (var item in ChildUsers)
                {
                    goalObject.ChildUsers.Add(item.Copy());
                }
            }

            // Set explicitly after the nested copies; ChildGroupsCount and ChildUsersCount are not
            // set in this override.
            goalObject.ContextRelationCreated = ContextRelationCreated;

            return goalObject;
        }

        public enum GroupInfoKeys
        {
            Guid,
            DomainInfoRole,
            PermissionInfo_Diff,
            PermissionInfo_Effective,
            GroupDetail,
            ParentGroups,
            ChildGroups,
            ChildGroupsCount,
            ChildUsers,
            ChildUsersCount,
            ContextRelationCreated
        }
    }
}
