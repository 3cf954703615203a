/*
 * Holds one group of the key-value data model: its id, detail, domain role, direct and effective
 * permissions, and links to parent and child groups with their counts. The key enum has one entry
 * for each property declared here. The constructor registers the tree links, counts, effective
 * permissions and relation time as read-only keys in the base class and turns on its recursion
 * flag. Copy builds a deep copy whose parent and child trees can each be dropped. It reuses groups
 * already copied, looked up by Guid, so a group reached twice is copied once and cyclic links end.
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
      get
      {
        return m_Guid;
      }
      // Also pushes the id into an existing GroupDetail. Assigning GroupDetail later does not sync
      // it, so code that sets both must set GroupDetail first.
      set
      {
        m_Guid = value;
        if (GroupDetail != null)
          GroupDetail.Guid = value;
      }
    }

    /// <summary>
    /// Values follow declaration order from 0, so inserting an entry renumbers every later key.
    /// </summary>
    public enum GroupInfoKeys
    {
      Guid = 0,
      DomainInfoRole,
      PermissionInfo_Diff,
      PermissionInfo_Effective,
      GroupDetail,
      ParentGroups,
      ChildGroups,
      ChildGroupsCount,
      ChildUsers,
      ChildUsersCount,
      ContextRelationCreated,
    }

    #region Public properties
    public DomainInfoRole DomainInfoRole { get; set; }
    public List<PermissionInfo> PermissionInfo_Diff { get; set; }
    public List<PermissionInfo> PermissionInfo_Effective { get; set; }
    public GroupDetail GroupDetail { get; set; }
    public List<GroupInfo> ParentGroups { get; set; }
    public List<GroupInfo> ChildGroups { get; set; }
    public int ChildGroupsCount { get; set; }
    [Obsolete("Neplni se, nepouzivat")]
    public List<UserInfoBase> ChildUsers { get; set; }
    public int ChildUsersCount { get; set; }
    public DateTime? ContextRelationCreated { get; set; }
    #endregion

    public GroupInfo() : base()
    {
      m_ReadOnlyKeys.Add(GroupInfoKeys.ParentGroups);
      m_ReadOnlyKeys.Add(GroupInfoKeys.ChildGroups);
      m_ReadOnlyKeys.Add(GroupInfoKeys.ChildGroupsCount);
      m_ReadOnlyKeys.Add(GroupInfoKeys.ChildUsers);
      m_ReadOnlyKeys.Add(GroupInfoKeys.ChildUsersCount);
      m_ReadOnlyKeys.Add(GroupInfoKeys.PermissionInfo_Effective);
      m_ReadOnlyKeys.Add(GroupInfoKeys.ContextRelationCreated);
      m_SupportRecursion = true;
    }

    /// <summary>
    /// A group as 366's StoreData.ApiReads group readers (nothing calls them) build it from a v_group row:
    /// detail, owner domain and role-free counts; the parent only by Guid and name; the home domain, its type,
    /// the security type and the include flag have no member here and are not kept.
    /// </summary>
    public GroupInfo(string name, Guid guid, string description, Guid? parentGuid, string parentName, Guid domain, Guid homeDomain,
      DomainInfo.DomainType homeDomainType, int usersCount, int groupsCount, uint securityType, bool isIncluded, DateTime? created, DateTime? deleteAfter)
      : this()
    {
      // GroupDetail is assigned before Guid so the Guid setter copies the id into this new detail.
      GroupDetail = new GroupDetail { Name = name, Description = description, Created = created, DeleteAfter = deleteAfter };
      Guid = guid;
      OwnerContext_Domain = domain;
      ChildUsersCount = usersCount;
      ChildGroupsCount = groupsCount;
      // An empty list rather than null, so Copy gives the copy its own empty list.
      PermissionInfo_Diff = new List<PermissionInfo>();
      // The parent is only a stub carrying its Guid and name.
      if (parentGuid != null)
        ParentGroups = new List<GroupInfo> { new GroupInfo { Guid = parentGuid, GroupDetail = new GroupDetail { Name = parentName } } };
    }

    public override GroupInfo Copy()
    {
      // The parameterless copy keeps both trees and the effective permissions.
      return this.Copy(true, true, true);
    }

    public GroupInfo Copy(bool copyGroupParentTreeToo, bool copyGroupChildrenTreeToo, bool copyEffectivePermissionsToo)
    {
      // Fresh dictionaries per top-level call, so reuse of copies never crosses separate copy
      // operations.
      return Copy(copyGroupParentTreeToo, copyGroupChildrenTreeToo, copyEffectivePermissionsToo, new Dictionary<Guid, GroupInfo>(), new Dictionary<Guid, GroupInfo>());
    }

    /// <summary>
    /// The two dictionaries map Guid to the copy already made while walking parents and children.
    /// Suppose A has child B and B lists A as parent. Copying A registers A, then copies B. B's
    /// parent lookup then finds A's copy and links to it instead of copying A again.
    /// </summary>
    private GroupInfo Copy(bool copyGroupParentTreeToo, bool copyGroupChildrenTreeToo, bool copyEffectivePermissionsToo, Dictionary<Guid, GroupInfo> computedParentsFlatListForCheckStackOverflow, Dictionary<Guid, GroupInfo> computedChildrenFlatListForCheckStackOverflow)
    {
      GroupInfo groupInfoForCopy;
      // Starts from the base copy, then replaces each reference-type member below with copies of
      // its entries.
      groupInfoForCopy = base.Copy();
      if (this.DomainInfoRole != null)
        groupInfoForCopy.DomainInfoRole = this.DomainInfoRole.Copy();
      if (this.PermissionInfo_Diff != null)
      {
        groupInfoForCopy.PermissionInfo_Diff = new List<PermissionInfo>();
        foreach (PermissionInfo permissionInfoToCopy in this.PermissionInfo_Diff)
          groupInfoForCopy.PermissionInfo_Diff.Add(permissionInfoToCopy.Copy());
      }
      if (this.PermissionInfo_Effective != null)
      {
        // When effective permissions are not wanted, the copy gets null rather than sharing the
        // original list.
        if (copyEffectivePermissionsToo)
        {
          groupInfoForCopy.PermissionInfo_Effective = new List<PermissionInfo>();
          foreach (PermissionInfo permissionInfoToCopy in this.PermissionInfo_Effective)
            groupInfoForCopy.PermissionInfo_Effective.Add(permissionInfoToCopy.Copy());
        }
        else
          groupInfoForCopy.PermissionInfo_Effective = null;
      }
      if (this.GroupDetail != null)
        groupInfoForCopy.GroupDetail = this.GroupDetail.Copy();
      // The group is registered before its parents are visited, so a path leading back to it
      // resolves to this copy.
      if (groupInfoForCopy.Guid.HasValue && !computedParentsFlatListForCheckStackOverflow.ContainsKey(groupInfoForCopy.Guid.Value))
        computedParentsFlatListForCheckStackOverflow.Add(groupInfoForCopy.Guid.Value, groupInfoForCopy);
      if (this.ParentGroups != null)
      {
        if (copyGroupParentTreeToo == true)
        {
          groupInfoForCopy.ParentGroups = new List<GroupInfo>();

          if (!computedParentsFlatListForCheckStackOverflow.ContainsKey(groupInfoForCopy.Guid.Value))
            computedParentsFlatListForCheckStackOverflow.Add(groupInfoForCopy.Guid.Value, groupInfoForCopy);

          foreach (GroupInfo parentGroupToCopy in this.ParentGroups)
          {
            // A parent already copied anywhere in this operation is linked, not copied again.
            if (computedParentsFlatListForCheckStackOverflow.ContainsKey(parentGroupToCopy.Guid.Value))
              groupInfoForCopy.ParentGroups.Add(computedParentsFlatListForCheckStackOverflow[parentGroupToCopy.Guid.Value]);
            else
              groupInfoForCopy.ParentGroups.Add(parentGroupToCopy.Copy(copyGroupParentTreeToo, copyGroupChildrenTreeToo, copyEffectivePermissionsToo, computedParentsFlatListForCheckStackOverflow, computedChildrenFlatListForCheckStackOverflow));
          }
        }
        else
          groupInfoForCopy.ParentGroups = null;
      }
      if (this.ChildGroups != null)
      {
        if (copyGroupChildrenTreeToo == true)
        {
          groupInfoForCopy.ChildGroups = new List<GroupInfo>();

          // Registered on the child side too, so a child tree that loops back to this group links
          // to this copy.
          if (!computedChildrenFlatListForCheckStackOverflow.ContainsKey(groupInfoForCopy.Guid.Value))
            computedChildrenFlatListForCheckStackOverflow.Add(groupInfoForCopy.Guid.Value, groupInfoForCopy);

          foreach (GroupInfo childGroupToCopy in this.ChildGroups)
          {
            if (computedChildrenFlatListForCheckStackOverflow.ContainsKey(childGroupToCopy.Guid.Value))
              groupInfoForCopy.ChildGroups.Add(computedChildrenFlatListForCheckStackOverflow[childGroupToCopy.Guid.Value]);
            else
              groupInfoForCopy.ChildGroups.Add(childGroupToCopy.Copy(copyGroupParentTreeToo, copyGroupChildrenTreeToo, copyEffectivePermissionsToo, computedParentsFlatListForCheckStackOverflow, computedChildrenFlatListForCheckStackOverflow));
          }
        }
        else
          groupInfoForCopy.ChildGroups = null;
      }
      // Child users are copied whatever the flags say.
      if (this.ChildUsers != null)
      {
        groupInfoForCopy.ChildUsers = new List<UserInfoBase>();
        foreach (UserInfoBase childUserToCopy in this.ChildUsers)
          groupInfoForCopy.ChildUsers.Add(childUserToCopy.Copy());
      }
      // A nullable value type, so plain assignment already copies it.
      groupInfoForCopy.ContextRelationCreated = this.ContextRelationCreated;

      return groupInfoForCopy;
    }
  }
}
