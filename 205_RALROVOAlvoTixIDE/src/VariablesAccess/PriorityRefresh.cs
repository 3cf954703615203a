using System;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.IDE.Projects;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
	/// <summary>
	/// A variable an open editor wants refreshed before the others, until its end time (UTC).
	/// </summary>
	public class PriorityRefreshItem
	{
		public readonly VariableItem Item;
		public readonly DateTime EndTimeUtc;

		public PriorityRefreshItem(VariableItem item, DateTime end_time_utc)
		{
			Item = item;
			EndTimeUtc = end_time_utc;
		}
	}

	/// <summary>
	/// The variables the remote synchronizer reads first on each pass (those the open FUPLA editors
	/// show), keyed by access GUID. Editors add and remove them from the UI thread while the
	/// synchronizer's thread reads them.
	/// </summary>
	public class PriorityRefresh
	{
		private PLCProject m_project;
		private Dictionary<Guid, PriorityRefreshItem> m_items = new Dictionary<Guid, PriorityRefreshItem>();

		public PriorityRefresh(PLCProject project)
		{
			m_project = project;
		}

		/// <summary>An item already queued gets the later end time.</summary>
		public void AddItemsToPriorityQueue(PriorityRefreshItem[] items)
		{
			lock (m_items)
				foreach (PriorityRefreshItem item in items)
				{
					PriorityRefreshItem old;
					if (!m_items.TryGetValue(item.Item.AccessGUID, out old) || old.EndTimeUtc < item.EndTimeUtc)
						m_items[item.Item.AccessGUID] = item;
				}
		}

		public void RemoveItemsFromPriorityQueue(Guid[] access_guids)
		{
			lock (m_items)
				foreach (Guid guid in access_guids)
					m_items.Remove(guid);
		}

		/// <summary>The access GUIDs to read now; remove_expired drops the items past their end time first.</summary>
		public Guid[] GetPriorityItems(bool remove_expired)
		{
			List<Guid> guids = new List<Guid>();
			DateTime now = DateTime.UtcNow;
			lock (m_items)
			{
				foreach (KeyValuePair<Guid, PriorityRefreshItem> entry in new List<KeyValuePair<Guid, PriorityRefreshItem>>(m_items))
				{
					if (remove_expired && entry.Value.EndTimeUtc < now)
						m_items.Remove(entry.Key);
					else
						guids.Add(entry.Key);
				}
			}
			return guids.ToArray();
		}

		public void Clear()
		{
			lock (m_items)
				m_items.Clear();
		}
	}
}
