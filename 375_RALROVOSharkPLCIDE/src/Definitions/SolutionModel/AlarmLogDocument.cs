/*
 * Holds a controller's alarm log as an observable list of items and keeps a reference to the
 * owning controller item. Update reconciles the list in place with a newly read array, so bound
 * views receive single adds and removals instead of a new collection. Matching uses a static
 * comparer built from CompareLogItems and GetLogItemHash.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Drivers.SscpParser;
using RALROVO.Core.Extensions;
using System.Collections.Generic;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public class AlarmLogDocument : IDocument
	{
		private ObservableCollectionImpl<AlarmLogItem> m_Items;
		private ItemReference m_Owner;

		public Item Controller => m_Owner.GetElementSafe();
		public ObservableCollectionImpl<AlarmLogItem> Items => m_Items;

		public AlarmLogDocument(AlarmLogItem[] items, Item owner)
		{
			m_Items = new ObservableCollectionImpl<AlarmLogItem>(items);
			// The owner is stored as an ItemReference, and Controller turns it back into an item
			// through GetElementSafe on every read.
			m_Owner = owner.GetRefSafe();
		}

		/// <summary>
		/// Example: when Items is [A,B,C] and newItems holds B, C and D, A is removed, B and C stay
		/// where they are, and D is appended, which gives [B,C,D].
		/// </summary>
		public void Update (AlarmLogItem[] newItems)
		{
			// A null or empty array clears the list, removing items from the end one at a time.
			if (newItems == null || newItems.Length == 0)
			{
				while (Items.Count > 0)
				{
					Items.RemoveAt(Items.Count -1);
				}
				return; 
			}
			// When the list is empty, the new items are added in array order, and items that
			// compare equal are not merged on this path.
			if (Items.Count == 0)
			{
				for (int i = 0; i < newItems.Length; i++)
				{
					Items.Add(newItems[i]);
				}
				return;
			}
			// Items that compare equal in newItems collapse to one entry here. Removing each kept
			// item from the set leaves only the items that are new.
			var set = new HashSet<AlarmLogItem>(newItems, m_Comparer);
			for (int i = 0; i < Items.Count; )
			{
				if (!set.Remove(Items[i]))
				{
					Items.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
			// Items that are new are appended in the HashSet's enumeration order, which need not
			// match their order in newItems.
			foreach (var item in set)
			{
				Items.Add(item);
			}
		}


		/// <summary>
		/// Two entries are the same only when all seven fields are equal, including Identification,
		/// ClientIdentification and Note.
		/// </summary>
		private static bool CompareLogItems(AlarmLogItem arg1, AlarmLogItem arg2)
		{
			if (arg1.CommUid != arg2.CommUid) { return false; }
			if (arg1.Offset != arg2.Offset) { return false; }
			if (arg1.State != arg2.State) { return false; }
			if (arg1.Timestamp != arg2.Timestamp) { return false; }
			if (arg1.Identification != arg2.Identification) { return false; }
			if (arg1.ClientIdentification != arg2.ClientIdentification) { return false; }
			if (arg1.Note != arg2.Note) { return false; }

			return true;
		}

		/// <summary>
		/// The hash uses only Timestamp, Offset, State and CommUid, a subset of the fields that
		/// CompareLogItems checks, so items that compare equal always get equal hashes.
		/// </summary>
		private static int GetLogItemHash (AlarmLogItem arg)
		{
			int hash = arg.Timestamp.GetHashCode();
			hash = hash * 1327 ^ (int)arg.Offset;
			hash = hash * 1327 ^ (int)arg.State;
			hash = hash * 1327 ^ (int)arg.CommUid;

			return hash;
		}

		private static readonly IEqualityComparer<AlarmLogItem> m_Comparer = EqualityComparerFactory.Create<AlarmLogItem>(CompareLogItems, GetLogItemHash);
	}
}
