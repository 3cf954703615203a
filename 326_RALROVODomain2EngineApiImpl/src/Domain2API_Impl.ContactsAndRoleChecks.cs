/*
 * Applies contact and address changes within a domain under permission checks, and decides whether
 * a set of permissions lies within the caller's role limits for that domain. For each item,
 * UpdateContactAsync and UpdateAddressAsync choose an action: no Guid means insert, a Guid with
 * set fields means update of those fields, and a Guid with nothing set means delete. Both reuse
 * the caller's named store transaction when it is already set; otherwise they open their own and
 * commit or roll it back. The limit checks first resolve the caller's role through
 * GetUserRoleInDomainAsync, then require every requested permission to be in that role's limit
 * list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RALROVO.Domain2.Auth;
using RALROVO.Domain2.Shared;
using RALROVO.Domain2.Shared.AppExtension;
using RALROVO.Domain2.Shared.Api;
using RALROVO.Domain2.Shared.Audit;
using RALROVO.Domain2.Shared.Cache;
using RALROVO.Domain2.Shared.Collections;
using RALROVO.Domain2.Shared.CompareData;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Exception;
using RALROVO.Domain2.Shared.Extension;
using RALROVO.Domain2.Shared.Join;
using RALROVO.Domain2.Shared.Permissions;
using RALROVO.Domain2.Shared.Permissions.Extension;
using RALROVO.Domain2.Store;
using RALROVO.Domain2.Shared.DataModel.Extensions;

namespace RALROVO.Domain2.Engine.ApiImpl
{
	public partial class Domain2API_Impl : I_DS_API
	{
		#region Internal methods
		/// <summary>
		/// Writes each contact, and the ContactDetail entries of contacts that already have a Guid,
		/// into the store. The first failed permission check throws, which stops the loop and rolls
		/// back any transaction this method opened.
		/// </summary>
		private async Task UpdateContactAsync(List<ContactInfo> contacts, Guid domain, UserInfoBase authUser, PermissionDataKeys.PermissionTypes permissionType, PermissionDataKeys.PermissionContext permissionCtx, uint operType, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool tranSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
			if (!tranSet)
			{
				// The new Guid keeps the name of this method's own transaction unique.
				transactionName = "UpdateContactAsync_" + Guid.NewGuid().ToString();
				Store.Store.GetInstance().StartTransaction(transactionName, false);
			}

			try
			{
				foreach (ContactInfo contact in contacts)
				{
					// Under CHANGE_OBJECT a new contact is inserted without the create-permission
					// check.
					if (contact.Guid == null)
					{
						if (operType == (uint)OperationType.Types.CHANGE_OBJECT || PermissionManager.IsPermitted<ContactInfo, ContactInfo.ContactInfoKeys>(authUser, contact, (ContactInfo.ContactInfoKeys)0, permissionType.TransmutatePermissionToCreate(), permissionCtx))
							await Store.Store.GetInstance().InsertContactInfoAsync(contact, transactionName, auditMessageCtx);
						else
							throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to create ContactInfo");
					}
					else
					{
						List<ContactInfo.ContactInfoKeys> changedKeys = contact.GetKeysToUpdateByNullValueNoGuid<ContactInfo, ContactInfo.ContactInfoKeys>();
						// DomainGuid is dropped, so it can never be an updated field. A contact
						// that carries only its Guid and DomainGuid therefore ends up with no keys
						// and is deleted, for example {Guid=g, DomainGuid=d} gives an empty list
						// and takes the delete branch.
						if (changedKeys.Contains(ContactInfo.ContactInfoKeys.DomainGuid))
							changedKeys.Remove(ContactInfo.ContactInfoKeys.DomainGuid);
						if (changedKeys.Count > 0)
						{
							// The set fields are passed as the keys to update.
							if (PermissionManager.IsPermitted<ContactInfo, ContactInfo.ContactInfoKeys>(authUser, contact, (ContactInfo.ContactInfoKeys)0, permissionType, permissionCtx))
								await Store.Store.GetInstance().UpdateContactInfoAsync(contact, changedKeys, transactionName, auditMessageCtx);
							else
								throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to update ContactInfo");
						}
						else if (changedKeys.Count == 0)
						{
							// The delete is scoped by the domain argument, not by any domain value
							// stored on the contact.
							if (PermissionManager.IsPermitted<ContactInfo, ContactInfo.ContactInfoKeys>(authUser, contact, (ContactInfo.ContactInfoKeys)0, permissionType.TransmutatePermissionToDelete(), permissionCtx))
								await Store.Store.GetInstance().DeleteContactInfoAsync((Guid)contact.Guid, domain, transactionName, auditMessageCtx);
							else
								throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to delete ContactInfo");
						}

						// Details are handled after the contact's own insert, update or delete.
						// Contacts inserted above never reach this block, so their details are not
						// written here.
						if (contact.ContactDetail != null)
						{
							foreach (ContactInfoData cid in contact.ContactDetail)
							{
								if (cid.Guid == null)
								{
									// New detail rows are linked to their parent through
									// contact.Guid, which is non-null on this path.
									if (PermissionManager.IsPermitted<ContactInfoData, ContactInfoData.ContactInfoDataKeys>(authUser, cid, (ContactInfoData.ContactInfoDataKeys)0, permissionType.TransmutatePermissionToCreate(), permissionCtx))
										await Store.Store.GetInstance().InsertContactInfoDataAsync((Guid)contact.Guid, cid, transactionName, auditMessageCtx);
									else
										throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to delete ContactInfoData");
								}
								else
								{
									// Unlike contacts, no key is removed here, so a detail with
									// only its Guid set is deleted.
									List<ContactInfoData.ContactInfoDataKeys> changedDetailKeys = cid.GetKeysToUpdateByNullValueNoGuid<ContactInfoData, ContactInfoData.ContactInfoDataKeys>();
									if (changedDetailKeys.Count > 0)
									{
										if (PermissionManager.IsPermitted<ContactInfoData, ContactInfoData.ContactInfoDataKeys>(authUser, cid, (ContactInfoData.ContactInfoDataKeys)0, permissionType, permissionCtx))
											await Store.Store.GetInstance().UpdateContactInfoDataAsync(cid, changedDetailKeys, transactionName, auditMessageCtx);
										else
											throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to update ContactInfoData");
									}
									else if (PermissionManager.IsPermitted<ContactInfoData, ContactInfoData.ContactInfoDataKeys>(authUser, cid, (ContactInfoData.ContactInfoDataKeys)0, permissionType.TransmutatePermissionToDelete(), permissionCtx))
										await Store.Store.GetInstance().DeleteContactInfoDataAsync((Guid)cid.Guid, domain, transactionName, auditMessageCtx);
									else
										throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to delete ContactInfoData");
								}
							}
						}
					}
				}

				// The commit happens only when this method started the transaction. A transaction
				// passed in by the caller is left for the caller to finish.
				if (!tranSet)
					Store.Store.GetInstance().CommitTransaction(transactionName);
			}
			catch 
			{
				if (!tranSet)
					Store.Store.GetInstance().RollbackTransaction(transactionName);
				// The exception is rethrown after any rollback, so callers still see the
				// permission or store failure.
				throw;
			}
		}

		/// <summary>
		/// Follows the same transaction and insert, update or delete scheme as UpdateContactAsync,
		/// but addresses have no nested details. DomainGuid is not filtered out of the keys, so an
		/// address with a DomainGuid set is updated rather than deleted.
		/// </summary>
		private async Task UpdateAddressAsync(List<AddressInfo> addresses, Guid domain, UserInfoBase authUser, PermissionDataKeys.PermissionTypes permissionType, PermissionDataKeys.PermissionContext permissionCtx, uint operType, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			bool tranSet = Store.Store.GetInstance().IsTransactionSet(transactionName);
			if (!tranSet)
			{
				transactionName = "UpdateAddressAsync_" + Guid.NewGuid().ToString();
				Store.Store.GetInstance().StartTransaction(transactionName, false);
			}

			try
			{
				foreach (AddressInfo address in addresses)
				{
					if (address.Guid == null)
					{
						if (operType == (uint)OperationType.Types.CHANGE_OBJECT || PermissionManager.IsPermitted<AddressInfo, AddressInfo.AddressInfoKeys>(authUser, address, (AddressInfo.AddressInfoKeys)0, permissionType.TransmutatePermissionToCreate(), permissionCtx))
							await Store.Store.GetInstance().InsertAddressInfoAsync(address, transactionName, auditMessageCtx);
						else
							throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to create AddressInfo");
					}
					else
					{
						List<AddressInfo.AddressInfoKeys> changedKeys = address.GetKeysToUpdateByNullValueNoGuid<AddressInfo, AddressInfo.AddressInfoKeys>();
						if (changedKeys.Count > 0)
						{
							if (PermissionManager.IsPermitted<AddressInfo, AddressInfo.AddressInfoKeys>(authUser, address, (AddressInfo.AddressInfoKeys)0, permissionType, permissionCtx))
								await Store.Store.GetInstance().UpdateAddressInfoAsync(address, changedKeys, transactionName, auditMessageCtx);
							else
								throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to update AddressInfo");
						}
						else if (address.Guid != null)
						{
							if (PermissionManager.IsPermitted<AddressInfo, AddressInfo.AddressInfoKeys>(authUser, address, (AddressInfo.AddressInfoKeys)0, permissionType.TransmutatePermissionToDelete(), permissionCtx))
								await Store.Store.GetInstance().DeleteAddressInfoAsync((Guid)address.Guid, domain, transactionName, auditMessageCtx);
							else
								throw new DomainException(DomainExceptionType.PERMISSION_EXCEPTION, "User hasn't rights to delete AddressInfo");
						}
					}
				}

				if (!tranSet)
					Store.Store.GetInstance().CommitTransaction(transactionName);
			}
			catch
			{
				if (!tranSet)
					Store.Store.GetInstance().RollbackTransaction(transactionName);
				throw;
			}
		}

		/// <summary>
		/// A user with no permission changes always passes. Otherwise the role used is the caller's
		/// role in the domain, not the other user's.
		/// </summary>
		private async Task<bool> CheckPermissionLimitsAsync(UserInfoBase authUser, UserInfoBase otherUser, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			if (otherUser.PermissionInfo_Diff == null || otherUser.PermissionInfo_Diff.Count == 0)
				return true;

			DomainInfoRole.DomainInfoRoleKeys_Role role = await GetUserRoleInDomainAsync(authUser, domain, transactionName, auditMessageCtx);
			return await CheckPermissionLimitsAsync(authUser, otherUser.PermissionInfo_Diff, domain, role, transactionName, auditMessageCtx);
		}

		/// <summary>
		/// This is the group overload. As with users, the limits come from the role of authUser,
		/// not from the group.
		/// </summary>
		async Task<bool> CheckPermissionLimitsAsync(UserInfoBase authUser, GroupInfo group, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			if (group.PermissionInfo_Diff == null || group.PermissionInfo_Diff.Count == 0)
				return true;

			DomainInfoRole.DomainInfoRoleKeys_Role role = await GetUserRoleInDomainAsync(authUser, domain, transactionName, auditMessageCtx);
			return await CheckPermissionLimitsAsync(authUser, group.PermissionInfo_Diff, domain, role, transactionName, auditMessageCtx);
		}

		/// <summary>
		/// Returns true only if every permission in permissionsToChange matches some role-limit
		/// permission by Guid. For example, limits {A,B} with request {A,C} fail on C, log it, and
		/// return false.
		/// </summary>
		private async Task<bool> CheckPermissionLimitsAsync(UserInfoBase authUser, List<PermissionInfo> permissionsToChange, Guid domain, DomainInfoRole.DomainInfoRoleKeys_Role role , string transactionName, AuditMessageCtx auditMessageCtx)
		{
			UserInfoBase user = authUser;

			// If the caller's effective permissions are not loaded, they are read from the store.
			// Only the local copy is replaced; authUser itself is untouched.
			if (user.PermissionInfo_Effective == null || user.PermissionInfo_Effective.Count == 0) // load permisson for user
				user = (await Store.Store.GetInstance().GetUserInfoBaseAsync(null, user.Guid, null, null, null, null, false, false, false, true, transactionName, auditMessageCtx))[0];

			// A system administrator skips the role-limit lookup entirely.
			if (user.IsSystemAdmin()) // user is systemadmin - no limits
				return true;

			List<PermissionInfo> roleLimitPermissions = await Store.Store.GetInstance().GetRoleLimitPermissionsAsync(domain, (DomainInfoRole.DomainInfoRoleKeys_Role)role, transactionName, auditMessageCtx);
			if (roleLimitPermissions != null && roleLimitPermissions.Count > 0)
			{
				foreach (PermissionInfo p1 in permissionsToChange) // Check every permission whether it is in user limits
				{
					bool exists = false;
					foreach (PermissionInfo p2 in roleLimitPermissions)
					{
						if (p1.Guid == p2.Guid)
						{
							exists = true;
							break;
						}
					}

					// The first permission outside the limits ends the check, so later permissions
					// are not examined or logged.
					if (!exists) // permission is not in limits
					{
						Domain2TraceSource.Engine.TraceEvent(TraceEventType.Information, Thread.CurrentThread.ManagedThreadId, "RALROVO.Domain2 Server CheckPermissionLimits: Permission is out of domain limits: D={0};R={1};P={2}", domain.ToString(), role.ToString(), p1.Name);
						return false;
					}
				}
			}
			// This point is also reached when the role has no limit list or an empty one, which
			// imposes no restriction.
			return true;
		}

		/// <summary>
		/// Resolves a role in priority order. The first match wins: system administrator, then
		/// domain manager, then domain user as the fallback.
		/// </summary>
		private async Task<DomainInfoRole.DomainInfoRoleKeys_Role> GetUserRoleInDomainAsync(UserInfoBase user, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			List<PermissionInfo> commonPermissions = await Store.Store.GetInstance().GetCommonPermissionsAsync(transactionName, auditMessageCtx);
			if (commonPermissions != null && commonPermissions.Count > 0)
			{
				// The system-admin permission is identified by name among the common permissions.
				// Membership is then tested by its Guid.
				PermissionInfo sysAdminPermission = (PermissionInfo)commonPermissions.FirstOrDefault(p => p.Name == PermissionInfo.permissionsSystem.AnyPermission.ToString());
				if (sysAdminPermission != null)
				{
					// A user whose PermissionInfo_Effective is not loaded is not matched here.
					if (user.PermissionInfo_Effective != null)
					foreach (PermissionInfo p in user.PermissionInfo_Effective)
						if (p.Guid == sysAdminPermission.Guid)
							return DomainInfoRole.DomainInfoRoleKeys_Role.SYSTEM_ADMINISTRATOR;
				}
			}

			// Role records are queried by the user's Guid within the given domain.
			List<DomainInfoRole> roles = await Store.Store.GetInstance().GetDomainInfoRolesAsync(null, user.Guid, domain, transactionName, auditMessageCtx);
			if (roles != null && roles.Count > 0)
			{
				foreach (DomainInfoRole role in roles)
				{
					// Role is treated as flags, so a record that combines DOMAIN_MANAGER with
					// other bits still counts as manager.
					if ((role.Role & DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_MANAGER) == DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_MANAGER)
						return DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_MANAGER;
				}
			}

			// Domain user is the result when there is no admin permission and no manager role,
			// including when no role records exist.
			return DomainInfoRole.DomainInfoRoleKeys_Role.DOMAIN_USER;
		}

		/// <summary>
		/// Wraps the group in a temporary UserInfoBase so the user role lookup can be reused. The
		/// group's Guid and effective permissions stand in for a user's.
		/// </summary>
		async Task<DomainInfoRole.DomainInfoRoleKeys_Role> GetGroupRoleInDomainAsync(GroupInfo group, Guid domain, string transactionName, AuditMessageCtx auditMessageCtx)
		{
			UserInfoBase user = new UserInfoBase();
			user.Guid = group.Guid;
			user.PermissionInfo_Effective = group.PermissionInfo_Effective;
			return await GetUserRoleInDomainAsync(user, domain, transactionName, auditMessageCtx);
		}
		#endregion
	}
}
