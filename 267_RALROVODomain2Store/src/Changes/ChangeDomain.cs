using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Store.Changes
{
	/// <summary>
	/// issue 14: written from ChangeController, its only caller (no part declares it). One domain's register of
	/// changes: when the domain itself, and each of its users and groups, last changed (UTC).
	/// </summary>
	public class ChangeDomain
	{
		private readonly Dictionary<Guid, DateTime> m_Users = new Dictionary<Guid, DateTime>();
		private readonly Dictionary<Guid, DateTime> m_Groups = new Dictionary<Guid, DateTime>();
		private DateTime m_DomainChange;

		public ChangeDomain(Guid domainId)
		{
			DomainId = domainId;
			m_DomainChange = DateTime.UtcNow;
		}

		public Guid DomainId { get; }
		public string LastChangeDescription { get; private set; }

		public void DomainChanged(string changeDescription)
		{
			m_DomainChange = DateTime.UtcNow;
			LastChangeDescription = changeDescription;
		}

		public void UserChanged(Guid userId, string changeDescription, bool userOnly)
		{
			m_Users[userId] = DateTime.UtcNow;
			if (!userOnly) DomainChanged(changeDescription);
		}

		public void GroupChanged(Guid groupId, string changeDescription, bool groupOnly)
		{
			m_Groups[groupId] = DateTime.UtcNow;
			if (!groupOnly) DomainChanged(changeDescription);
		}

		public void UserAndGroupChanged(Guid userId, Guid groupId, string changeDescription, bool only)
		{
			UserChanged(userId, changeDescription, true);
			GroupChanged(groupId, changeDescription, only);
		}

		public void UserRemoved(Guid userId) { m_Users.Remove(userId); DomainChanged(null); }
		public void GroupRemoved(Guid groupId) { m_Groups.Remove(groupId); DomainChanged(null); }

		public bool IsDomainChange(DateTime from) { return m_DomainChange >= from.ToUniversalTime(); }
		public bool IsUserChange(DateTime from, Guid userId) { return m_Users.TryGetValue(userId, out var t) && t >= from.ToUniversalTime(); }
		public bool IsGroupChange(DateTime from, Guid groupId) { return m_Groups.TryGetValue(groupId, out var t) && t >= from.ToUniversalTime(); }
	}
}
