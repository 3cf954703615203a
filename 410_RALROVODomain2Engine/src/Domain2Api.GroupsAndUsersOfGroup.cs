/*
 * Builds the visible members of a group: users gathered from the whole nested group structure,
 * plus the group's direct subgroups, optionally expanded into trees.
 * CreateMembersGroupsAndUsersOfGroup walks groups recursively to collect users, then fetches the
 * direct subgroups and hands them to CreateMembersGroupInfo with passThroughChildren set. Objects
 * owned by a domain other than the caller's are checked for READ permission once per domain, with
 * the result cached. Where that check fails, the object is replaced by a reduced copy faked to the
 * caller's domain, or a group may be dropped instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RALROVO.Core.Extensions;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Logging;
using RALROVO.Domain2.Shared.Audit;
using S = RALROVO.Domain2.Shared;
using D=RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Store;

namespace RALROVO.Domain2.Engine
{
    public partial class Domain2ApiImpl
    {
        /// <summary>
        /// Each tuple in sourceGroupIds is a group Guid and the relation timestamp to stamp on that
        /// root entry; each source is loaded from the store and expanded by a recursive local
        /// function.
        /// </summary>
        private async Task<List<D.GroupInfo>> CreateMembersGroupInfo(D.UserInfoBase authUser,
			bool passThroughChildren, List<Tuple<Guid, DateTime?>> sourceGroupIds,
			bool? includingGroupGuidsOnly, uint? includingGroupsResultType, bool removeGroupsWithoutRightsForThem,
            string transactionName, AuditMessageCtx auditMessageCtx)
        {
	        // A null result type counts as 0, so no tree is built; with passThroughChildren true
	        // and type 1, includingChildTree is true and includingParentTree false.
	        bool includingParentTree = !passThroughChildren && (includingGroupsResultType ?? 0) > 0;
	        bool includingChildTree = passThroughChildren && (includingGroupsResultType ?? 0) > 0;
	        
	        List<D.GroupInfo> result = new List<D.GroupInfo>();
	        List<D.GroupInfo> flatResult = new List<D.GroupInfo>();

	        // Caches the READ permission result per foreign owner domain, so IsPermitted runs at
	        // most once per domain in a call.
	        Dictionary<Guid, bool> checkedExternalDomainsGuidPermission = new Dictionary<Guid, bool>();
	        
	        // Assigned null first so that the lambda body can call itself recursively.
	        Action<D.GroupInfo, D.GroupInfo, DateTime?> fillGroupInfoToResult = null;
	        fillGroupInfoToResult = (giParent, giToAdd, relCreated) =>
	        {
		        // flatResult holds every group already placed for the current source, so a group
		        // reached twice is linked rather than copied again, which also stops cycles.
		        var existingGroupInResult = flatResult.FirstOrDefault(fr => fr.Guid == giToAdd.Guid);
		        if (existingGroupInResult == null)
		        {
					bool extDomPermission = false;
					bool sameDomain;
					// sameDomain holds the inequality, so it is true when the group's owner domain
					// differs from the caller's, and only then is the permission looked up.
					if (sameDomain = giToAdd.OwnerContext_Domain != authUser.OwnerContext_Domain)
					{
						if (!checkedExternalDomainsGuidPermission.ContainsKey(giToAdd.OwnerContext_Domain))
						{
							checkedExternalDomainsGuidPermission.Add(giToAdd.OwnerContext_Domain,
									 PermissionManager.IsPermitted(authUser, giToAdd, D.GroupInfo.GroupInfoKeys.Guid, Shared.Permissions.PermissionDataKeys.PermissionTypes.READ, auditMessageCtx.PermCtx));
						}

						extDomPermission = checkedExternalDomainsGuidPermission[giToAdd.OwnerContext_Domain];
					}
					
					// With includingGroupGuidsOnly true, only Guid and owner domain are kept;
					// otherwise a copy is taken so the stored object is not altered.
					D.GroupInfo gi =  includingGroupGuidsOnly == true ? new D.GroupInfo() { Guid = giToAdd.Guid, OwnerContext_Domain = giToAdd.OwnerContext_Domain } : giToAdd.Copy(false, false, false);
					
					//fake permission of d2 object if at same d2 level externally provided Permission allows Object (in domain) to be not visible
					if(sameDomain && !extDomPermission)
					{
						// Foreign groups without permission are either removed, which also skips
						// their subtree, or reduced to base data under the caller's domain.
						if (removeGroupsWithoutRightsForThem)
							gi = null;
						else
							gi = CreateNewGroupInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(gi, gi.DomainInfoRole?.Role, authUser.OwnerContext_Domain);
					}
					
					if (gi != null)	
					{
						// A null parent marks a root entry, which receives the relation timestamp
						// passed in from sourceGroupIds.
						if (giParent == null)
						{
							gi.ContextRelationCreated = relCreated;
							result.Add(gi);
							flatResult.Add(gi);
						}
						else
						{
							// Type 1 nests groups under their parent's ParentGroups or
							// ChildGroups; type 2 adds every reached group to the flat result
							// list.
							if (includingGroupsResultType == 1)
							{
								
								if(includingParentTree)
								{
									if(giParent.ParentGroups == null)
										giParent.ParentGroups = new List<D.GroupInfo>();
									giParent.ParentGroups.Add(gi);
								}
								if(includingChildTree)
								{
									if(giParent.ChildGroups == null)
										giParent.ChildGroups = new List<D.GroupInfo>();
									giParent.ChildGroups.Add(gi);
								}

								flatResult.Add(gi);
							}
							else if (includingGroupsResultType == 2)
							{
								result.Add(gi);
								flatResult.Add(gi);
							}
						}

						// Recursion into parent or child groups happens only for groups the caller
						// may fully see, so faked groups appear without their subtree.
						if (!sameDomain || extDomPermission)
						{
							//fill
							if (includingGroupsResultType > 0)
							{
								if (includingParentTree)
								{
									if(giToAdd.ParentGroups != null && giToAdd.ParentGroups.Count > 0)
									{
										foreach (var ps in giToAdd.ParentGroups)
											fillGroupInfoToResult(gi, ps, ps.ContextRelationCreated);
									}
								}

								if (includingChildTree)
								{
									if(giToAdd.ChildGroups != null && giToAdd.ChildGroups.Count > 0)
									{
										foreach (var childS in giToAdd.ChildGroups)
											fillGroupInfoToResult(gi, childS, childS.ContextRelationCreated);
									}
								}
							}
						}
					}	//gi != null
		        }
		        else if (includingGroupsResultType == 1)
		        {
					// A group already placed for this source is linked under the new parent as the
					// same instance, giving a graph rather than copies.
					if(includingParentTree)
					{
						if(giParent.ParentGroups == null)
							giParent.ParentGroups = new List<D.GroupInfo>();
						giParent.ParentGroups.Add(existingGroupInResult);
					}
					if(includingChildTree)
					{
						if(giParent.ChildGroups == null)
							giParent.ChildGroups = new List<D.GroupInfo>();
						giParent.ChildGroups.Add(existingGroupInResult);
					}
		        }

	        }; //fillGroupInfoToResult

	        foreach (var group in sourceGroupIds)
				{
					// The store returns a list; the first entry is taken as the source group,
					// loaded with the tree direction needed.
					D.GroupInfo source = (await Store.Store.GetInstance().GetGroupInfoAsync(null, group.Item1, null, null, null, null, false,  false, includingParentTree, includingChildTree, transactionName, auditMessageCtx))[0];
					fillGroupInfoToResult(null, source, group.Item2);
					// Clearing between sources lets each source tree reuse groups independently,
					// so one group may appear under several sources.
					flatResult.Clear();
				}
	        
	        // In flat mode a group reached from several sources is listed once, keeping its first
	        // occurrence.
	        return includingGroupsResultType == 2 ? result.DistinctBy(x => x.Guid).ToList() : result;
        }

        private async Task<Tuple<List<D.UserInfoBase>, List<D.GroupInfo>>> CreateMembersGroupsAndUsersOfGroup(D.UserInfoBase authUser,
            Guid groupId, uint? resultType, bool removeGroupsWithoutRightsForThem, string transactionName, AuditMessageCtx auditMessageCtx)
        {
            var resultUsers = new List<D.UserInfoBase>();
            var resultGroups = new List<D.GroupInfo>();

	        var flatGroupList = new List<Guid>();

	        Dictionary<Guid, bool> checkedExternalDomainsGuidPermission = new Dictionary<Guid, bool>();

	        Func<Guid, Task> fillUsersFromGroupToResult = null;
	        fillUsersFromGroupToResult = async gId => 
				{
					// FirstOrDefault on a Guid list yields Guid.Empty when absent, so this is true
					// for groups not yet visited, guarding against cycles.
					if (flatGroupList.FirstOrDefault(x => x == gId).Equals(Guid.Empty))
					{
					  flatGroupList.Add(gId);
					  
						foreach (var userInGroup in await Store.Store.GetInstance().GetGroupUsersAsync(gId, transactionName, auditMessageCtx))
						{
								// A user found through several groups is added once, with the
								// timestamp from the first group that yielded them.
								if (resultUsers.FirstOrDefault(x => x.Guid == userInGroup.Item1) == null)
								{
										var user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, userInGroup.Item1, null, null, null, null, true,  true, true, false, transactionName, auditMessageCtx))[0];
										
										bool extDomPermission = false;
										bool sameDomain;
					                    if (sameDomain = user.OwnerContext_Domain != authUser.OwnerContext_Domain)
					                    {
					                        if (!checkedExternalDomainsGuidPermission.ContainsKey(user.OwnerContext_Domain))
					                        {
					                            checkedExternalDomainsGuidPermission.Add(user.OwnerContext_Domain,
					                                     PermissionManager.IsPermitted(authUser, user, D.UserInfoBase.UserInfoBaseKeys.Guid, Shared.Permissions.PermissionDataKeys.PermissionTypes.READ, auditMessageCtx.PermCtx));
					                        }

					                        extDomPermission = checkedExternalDomainsGuidPermission[user.OwnerContext_Domain];
					                    }
					                    
						                //fake permission of d2 object if at same d2 level externally provided Permission allows Object (in domain) to be not visible
					                    if(sameDomain && !extDomPermission)
											user = CreateNewUserBaseInfoWithOnlyBaseDataAndFakeItToNativeDomainOfCallingUser(user, user.DomainInfoRole?.Role, authUser.OwnerContext_Domain);
										
										// Item2 of the group-user relation is the relation
										// timestamp, set on the user after any faking.
										user.ContextRelationCreated = userInGroup.Item2;
					                    resultUsers.Add(user);
									}
						}

						// Only result types 1 and 2 descend into subgroups; other values collect
						// users of the given group alone.
						if (resultType == 1 || resultType == 2)//fill group results for cases "only output groups with users" or "full result tree"
						{
							foreach (var groupInGroup in await Store.Store.GetInstance().GetGroupGroupsAsync(gId, transactionName, auditMessageCtx))
							{
									await fillUsersFromGroupToResult(groupInGroup.Item1);							    
							}
						}
					}
				}; //fillUsersFromGroupToResult

	        await fillUsersFromGroupToResult(groupId);
	        
			// Only the direct subgroups are passed on; CreateMembersGroupInfo expands them
			// downward when the result type is above zero.
			var includedSourcnorvaTias = await Store.Store.GetInstance().GetGroupGroupsAsync(groupId, transactionName, auditMessageCtx);

	        resultGroups.AddRange(await CreateMembersGroupInfo(authUser, true, includedSourcnorvaTias,
		        false, resultType,removeGroupsWithoutRightsForThem, transactionName, auditMessageCtx));
            
            return new Tuple<List<D.UserInfoBase>, List<D.GroupInfo>>(resultUsers, resultGroups);
        }
		
    }
}
