using System;
using System.Collections.Generic;

namespace RALROVO.Domain2.Store.Changes
{
	/// <summary>
	/// 267's ChangeController calls it and 267 does not declare it; 381's ChangeController.cs holds the
	/// older generation's ChangeDomain beside a ChangeController of its own, so it can't be built with 267. This one
	/// keeps 381's rules: when the domain, and each of its users and groups, last changed (UTC); a user or group
	/// change (or removal) also marks the domain; with onlyIfExists an untracked user or group stays untracked.
	/// </summary>
	public class ChangeDomain
	{
		private readonly Dictionary<Guid, DateTime> m_Users = new Dictionary<Guid, DateTime>();
		private readonly Dictionary<Guid, DateTime> m_Groups = new Dictionary<Guid, DateTime>();
		private DateTime m_Changed = DateTime.UtcNow;

		public ChangeDomain(Guid domainId)
		{
			DomainId = domainId;
		}

		public Guid DomainId { get; }
		public string ChangeDescription { get; private set; }

		public void DomainChanged(string changeDescription)
		{
			m_Changed = DateTime.UtcNow;
			ChangeDescription = changeDescription;
		}

		public void UserChanged(Guid userId, string changeDescription, bool onlyIfExists)
		{
			if (Mark(m_Users, userId, onlyIfExists)) DomainChanged("UserChanged: " + userId);
		}

		public void GroupChanged(Guid groupId, string changeDescription, bool onlyIfExists)
		{
			if (Mark(m_Groups, groupId, onlyIfExists)) DomainChanged("GroupChanged: " + groupId);
		}

		public void UserAndGroupChanged(Guid userId, Guid groupId, string changeDescription, bool onlyIfExists)
		{
			UserChanged(userId, changeDescription, onlyIfExists);
			GroupChanged(groupId, changeDescription, onlyIfExists);
		}

		public void UserRemoved(Guid userId) { m_Users.Remove(userId); DomainChanged("UserRemoved"); }
		public void GroupRemoved(Guid groupId) { m_Groups.Remove(groupId); DomainChanged("GroupRemoved"); }

		public bool IsDomainChange(DateTime from) { return m_Changed > from; }
		public bool IsUserChange(DateTime from, Guid userId) { return m_Users.TryGetValue(userId, out var t) && t > from; }
		public bool IsGroupChange(DateTime from, Guid groupId) { return m_Groups.TryGetValue(groupId, out var t) && t > from; }

		private static bool Mark(Dictionary<Guid, DateTime> changes, Guid id, bool onlyIfExists)
		{
			if (onlyIfExists && !changes.ContainsKey(id))
				return false;
			changes[id] = DateTime.UtcNow;
			return true;
		}
	}
}
