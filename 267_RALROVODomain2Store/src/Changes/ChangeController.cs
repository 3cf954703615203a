using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.Domain2.Shared.DataModel;
using RALROVO.Domain2.Shared.Audit;

namespace RALROVO.Domain2.Store.Changes
{
	/// <summary>
	/// A process-wide singleton that tracks, per domain, when domains, users and groups last
	/// changed, keeping separate Light and Full registers.
	/// </summary>
	public class ChangeController
	{
		[Flags]
		public enum ChangeRegisterType
		{
			Light = 1,
			Full = 2,
			All = Light | Full
		}
		#region Private Fields

		/// <summary>
		/// A plain lock around lazy creation, so concurrent first calls all get the same instance.
		/// </summary>
		static private object m_InstanceLock = new object();
		static private ChangeController m_Instance;
		private Dictionary<Guid, ChangeDomain> m_ChangesDomains_Full;
		private Dictionary<Guid, ChangeDomain> m_ChangesDomains_Light;
		/// <summary>
		/// One lock guards both dictionaries, and every read or write of them goes through it.
		/// </summary>
		private object m_ChangesDomainsLock;
		#endregion

		#region Contructor
		private ChangeController()
		{
			m_ChangesDomains_Full = new Dictionary<Guid, ChangeDomain>();
			m_ChangesDomains_Light = new Dictionary<Guid, ChangeDomain>();
			m_ChangesDomainsLock = new object();
		}
		#endregion

		#region Instance Property
		public static ChangeController Instance
		{
			get
			{
				lock (m_InstanceLock)
				{
					if (m_Instance == null)
					{
						m_Instance = new ChangeController();
					}
					return m_Instance;
				}
			}
		}
		#endregion

		#region SetChanges
		//Note: for any set change please use extensions: ChangeRecorded, UserChanged, GroupChanged, UserAndGroupChanged

		/// <summary>
		/// Indicates that there were Domain change(new, modified, delete).
		/// </summary>
		/// <param name="domainId">indicates if there were change for a specific domain Id</param>
		public void DomainChanged(Guid domainId, ChangeRegisterType type = ChangeRegisterType.All)
		{
			DomainChanged(domainId, null, type);
		}
		public void DomainChanged(Guid domainId, string changeDescription, ChangeRegisterType type)
		{
			lock (m_ChangesDomainsLock)
			{
				foreach (var change in GetSetDomainChange_NeedToLock(domainId, type))
				{
					change?.DomainChanged(changeDescription);
				}
			}
		}



		/// <summary>
		/// Indicates that there were User change (new, modified, delete)
		/// </summary>
		/// <param name="domainId">indicates if there were change for a specific domain Id</param>
		/// <param name="userId">indicates userId changed</param>
		public void UserChanged(UserInfoBase user, ChangeRegisterType type)
		{
			UserChanged(user.OwnerContext_Domain, user.OwnerContext_User, type);
		}
		public void UserChanged(Guid domainId, Guid userId, ChangeRegisterType type)
		{
			UserChanged(domainId, userId, null, type);
		}
		public void UserChanged(Guid domainId, Guid userId, string changeDescription, ChangeRegisterType type)
		{
			lock (m_ChangesDomainsLock)
			{
				foreach (var change in GetSetDomainChange_NeedToLock(domainId, type))
				{
					change?.UserChanged(userId, changeDescription, false);
				}
			}
		}
		/// <summary>
		/// Indicates that there were Group change (new, modified, delete).
		/// </summary>
		/// <param name="domainId">indicates if there were change for a specific domain Id</param>
		/// <param name="groupId">indicates groupId changed</param>
		public void GroupChanged(GroupInfo group, ChangeRegisterType type)
		{
			// Passes the group's own id as the group id.
			GroupChanged(group.OwnerContext_Domain, group.Guid.Value, type);
		}
		public void GroupChanged(Guid domainId, Guid groupId, ChangeRegisterType type)
		{
			GroupChanged(domainId, groupId, null, type);
		}
		public void GroupChanged(Guid domainId, Guid groupId, string changeDescription, ChangeRegisterType type)
		{
			lock (m_ChangesDomainsLock)
			{
				foreach (var change in GetSetDomainChange_NeedToLock(domainId, type))
				{
					change?.GroupChanged(groupId, changeDescription, false);
				}
			}
		}
		/// <summary>
		/// Indicates that there were User change(new, modified, delete) and also Group change (new, modified, delete)
		/// </summary>
		/// <param name="domainId">indicates if there were change for a specific domain Id</param>
		/// <param name="userId">indicates userId changed</param>
		/// <param name="groupId">indicates groupId changed</param>
		public void UserAndGroupChanged(Guid domainId, Guid userId, Guid groupId, ChangeRegisterType type)
		{
			UserAndGroupChanged(domainId, userId, groupId, null, type);
		}
		public void UserAndGroupChanged(Guid domainId, Guid userId, Guid groupId, string changeDescription, ChangeRegisterType type)
		{
			lock (m_ChangesDomainsLock)
			{
				foreach (var change in GetSetDomainChange_NeedToLock(domainId, type))
				{
					change?.UserAndGroupChanged(userId, groupId, changeDescription, false);
				}
			}
		}
		#endregion

		#region GetChanges
		/// <summary>
		/// Indicates if there were Domain change(new, modified, delete).
		/// </summary>
		/// <param name="from">indicates from what date we are interested to know whether there are changes.</param>
		public bool IsAnyDomainChange(DateTime from, ChangeRegisterType type)
		{
			lock (m_ChangesDomainsLock)
			{
				bool result = false;
				// Flags are combined, so passing All checks both registers.
				if (type.HasFlag(ChangeRegisterType.Light))
				{
					result |= m_ChangesDomains_Light.Any(x => x.Value.IsDomainChange(from));
				}

				if (type.HasFlag(ChangeRegisterType.Full))
				{
					result |= m_ChangesDomains_Full.Any(x => x.Value.IsDomainChange(from));
				}
				return result;
			}
		}
		/// <summary>
		/// Indicates if there were a Domain Change(new, modified, delete).
		/// </summary>
		/// <param name="from">indicates from what date we are interested to know whether there are changes.</param>
		/// <param name="domainId">indicates if there were change for a specific domain Id</param>
		public async Task<bool> IsDomainChange(DateTime from, Guid domainId, ChangeRegisterType type)
		{
			// Unknown domains report no change. This check also keeps a lookup for a bogus id from
			// adding empty entries.
			if (await this.CheckDomainExists(domainId) == false)
			{
				return false;
			}

			lock (m_ChangesDomainsLock)
			{
				bool result = false;
				var changeDomains = GetSetDomainChange_NeedToLock(domainId, type);
				for (int i = 0; i < changeDomains.Length; i++)
				{
					// A slot is null when its flag was not requested, and it then counts as no
					// change.
					result = result || (changeDomains[i]?.IsDomainChange(from) ?? false);
				}
				return result;
			}
		}
		/// <summary>
		/// Indicates if there were User change(new, modified, delete).
		/// </summary>
		/// <param name="from">indicates from what date we are interested to know whether there are changes.</param>
		/// <param name="domainId">indicates if there were change for a specific domain Id</param>
		/// <param name="userId">indicates if there were change for a specific user Id</param>
		public async Task<bool> IsUserChange(DateTime from, Guid domainId, Guid userId, ChangeRegisterType type)
		{
			if (await this.CheckDomainExists(domainId) == false)
			{
				return false;
			}

			lock (m_ChangesDomainsLock)
			{
				bool result = false;
				var changeDomains = GetSetDomainChange_NeedToLock(domainId, type);
				for (int i = 0; i < changeDomains.Length; i++)
				{
					result = result || (changeDomains[i]?.IsUserChange(from, userId) ?? false);
				}
				return result;
			}
		}
		/// <summary>
		/// Indicates if there was a Group change(new, modified, delete).
		/// </summary>
		/// <param name="from">indicates from what date we are interested to know whether there are changes.</param>
		/// <param name="domainId">indicates if there were change for a specific domain Id</param>
		/// <param name="groupId">indicates if there were change for a specific group Id</param>
		public async Task<bool> IsGroupChange(DateTime from, Guid domainId, Guid groupId, ChangeRegisterType type)
		{
			if (await this.CheckDomainExists(domainId) == false)
			{
				return false;
			}

			lock (m_ChangesDomainsLock)
			{
				bool result = false;
				var changeDomains = GetSetDomainChange_NeedToLock(domainId, type);
				for (int i = 0; i < changeDomains.Length; i++)
				{
					result = result || (changeDomains[i]?.IsGroupChange(from, groupId) ?? false);
				}
				return result;
			}
		}
		#endregion

		#region Internal Remove managemnet

		/// <summary>
		/// Internal Remove managemnet: used to delete domain, user or group from inner state
		/// </summary>
		public void DomainRemoved(Guid domainId)
		{
			lock (m_ChangesDomainsLock)
			{
				// Both registers are dropped, whatever type was used to record changes.
				this.m_ChangesDomains_Full.Remove(domainId);
				this.m_ChangesDomains_Light.Remove(domainId);
			}
		}
		/// <summary>
		/// Internal Remove managemnet: used to delete domain, user or group from inner state
		/// </summary>
		public void UserRemoved(Guid domainId, Guid userId)
		{
			lock (m_ChangesDomainsLock)
			{
				foreach (var change in GetSetDomainChange_NeedToLock(domainId, ChangeRegisterType.All))
				{
					change?.UserRemoved(userId);
				}
			}
		}
		/// <summary>
		/// Internal Remove managemnet: used to delete domain, user or group from inner state
		/// </summary>
		public void GroupRemoved(Guid domainId, Guid groupId)
		{
			lock (m_ChangesDomainsLock)
			{
				foreach (var change in GetSetDomainChange_NeedToLock(domainId, ChangeRegisterType.All))
				{
					change?.GroupRemoved(groupId);
				}
			}
		}
		#endregion

		#region SetChanges Extensions
		/// <summary>
		/// Assumes the lookup returns at least one user; indexing an empty result throws.
		/// </summary>
		public async Task UserChanged(Guid userId, string transactionName, AuditMessageCtx auditMessageCtx, ChangeRegisterType type)
		{
			var user = await Store.GetInstance().GetUserInfoBaseAsync(null, userId, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
			this.UserChanged(user[0], type);
		}

		/// <summary>
		/// Note: use this metod only for direct alerting by one group
		/// </summary>
		public async Task GroupChanged(Guid groupId, string transactionName, AuditMessageCtx auditMessageCtx, ChangeRegisterType type)
		{
			// Assumes the lookup returns at least one group; indexing an empty result throws.
			var group = await Store.GetInstance().GetGroupInfoAsync(null, groupId, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx);
			this.GroupChanged(group[0], type);
		}

		/// <summary>
		/// Note: use this metod only for alerting by one group -> also taking all recursive dependencies
		/// </summary>
		public async Task GroupChanged_ProcessWholeTree(Guid groupId, string transactionName, AuditMessageCtx auditMessageCtx, ChangeRegisterType type = ChangeRegisterType.All)
		{
			// Get group with whole tree structure
			GroupInfo group = (await Store.GetInstance().GetGroupInfoAsync(null, groupId, null, null, null, null, false, false, true, true, transactionName, auditMessageCtx)).FirstOrDefault();

			// Process whole group tree structure, also users assigned to the tree groups.
			await GroupChanged_Internal_ProcessWholeTree(group, transactionName, auditMessageCtx, new List<Guid>(), type);
		}
		#endregion

		#region Private Methods
		//Intentionally non async for just because of locking
		private ChangeDomain[] GetSetDomainChange_NeedToLock(Guid domainId, ChangeRegisterType type)
		{
			// Creates entries in both registers on first touch, whichever type was asked for, so
			// they always hold the same set of domain ids.
			if (!m_ChangesDomains_Light.ContainsKey(domainId))
			{
				m_ChangesDomains_Light.Add(domainId, new ChangeDomain(domainId));
			}
			if (!m_ChangesDomains_Full.ContainsKey(domainId))
			{
				m_ChangesDomains_Full.Add(domainId, new ChangeDomain(domainId));
			}

			// Slot 0 is Light and slot 1 is Full. A slot whose flag was not requested stays null,
			// and callers use ?. to skip it.
			ChangeDomain[] changeDomains = new ChangeDomain[2];
			if (type.HasFlag(ChangeRegisterType.Light))
			{
				changeDomains[0] = m_ChangesDomains_Light[domainId];
			}
			if (type.HasFlag(ChangeRegisterType.Full))
			{
				changeDomains[1] = m_ChangesDomains_Full[domainId];
			}

			return changeDomains;
		}
		private async Task<bool> CheckDomainExists(Guid domainId)
		{
			try
			{
				// Any failure, including an empty result from First or a store error, counts as
				// the domain not existing.
				var domainInfo = (await Store.GetInstance().GetDomainInfoDetailAsync(domainId, null, null, null, null, null, null)).First();
				return true;
			}
			catch
			{
				return false;
			}
		}

		private async Task GroupChanged_Internal_ProcessWholeTree(GroupInfo group, string transactionName, AuditMessageCtx auditMessageCtx, List<Guid> groupProcessed, ChangeRegisterType type)
		{
			// The list of processed ids stops cycles and repeats, because parents and children are
			// both walked and each would otherwise lead back to the other. Contains is a linear
			// scan.
			if (!groupProcessed.Contains(group.Guid.Value))
			{
				// Set group as processed
				groupProcessed.Add(group.Guid.Value);

				// Set change to group
				this.GroupChanged(group, type);

				// Set change to groups users recursively
				await GroupChanged_Internal_ProcessAllUsers(group.Guid.Value, transactionName, auditMessageCtx, type);

				// Process tree parents
				if (group.ParentGroups != null)
				{
					foreach (GroupInfo parentGroup in group.ParentGroups)
					{
						// Parents and children returned by the tree query are walked as they are,
						// with no new lookup per node.
						await GroupChanged_Internal_ProcessWholeTree(parentGroup, transactionName, auditMessageCtx, groupProcessed, type);
					}
				}

				// Process tree childs
				if (group.ChildGroups != null)
				{
					foreach (GroupInfo childGroup in group.ChildGroups)
					{
						await GroupChanged_Internal_ProcessWholeTree(childGroup, transactionName, auditMessageCtx, groupProcessed, type);
					}
				}
			}
		}
		private async Task GroupChanged_Internal_ProcessAllUsers(Guid groupId, string transactionName, AuditMessageCtx auditMessageCtx, ChangeRegisterType type)
		{
			var users = await Store.GetInstance().GetGroupUsersAsync(groupId, transactionName, auditMessageCtx);

			// Process each user
			foreach (var userId in users.Select(x => x.Item1))
			{
				// Fetches each user one at a time, which is one store call per member.
				var user = await Store.GetInstance().GetUserInfoBaseAsync(null, userId, null, null, null, null, false, false, false, false, transactionName, auditMessageCtx);

				// Set change to user
				this.UserChanged(user[0], type);
			}
		}
		#endregion Private Methods


	}
}
