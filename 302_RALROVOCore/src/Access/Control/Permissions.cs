/*
 * Holds an ordered list of permission items, where items match by identity with their allow flag
 * ignored, and answers whether an item is present and allowed. Three merge rules differ.
 * MergePermissions resolves allow/deny conflicts by a chosen preference and appends new items, the
 * instance Merge only appends items not yet present and keeps existing flags, and AreEqual
 * compares two sets as unordered multisets including the flag. Add and ContainsAndIsAllowed lock
 * on the item list, which SyncRoot exposes so callers can lock on the same object.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.Core.Access.Control
{
	public class Permissions
		: IEnumerable<PermissionItem>
	{
		#region Fields
		/// <summary>
		/// Namespace shared by permission items and assignments when they serialize.
		/// </summary>
		public const string PermissionsXmlNamespace = "http://dev.vendor.example/permissions";
		private List<PermissionItem> m_Items;
		#endregion

		#region Properties
		public object SyncRoot => this.m_Items;

		public int Count => this.m_Items.Count;

		public PermissionItem this[int index]
		{
			get
			{
				return (PermissionItem)this.m_Items[index];
			}
			// Only MergePermissions replaces items through this setter.
			private set
			{
				this.m_Items[index] = value;
			}
		}
		#endregion

		#region Ctors
		public Permissions()
		{
			this.m_Items = new List<PermissionItem>();
		}
		#endregion

		#region Public methods
		public void Add(PermissionItem permission)
		{
			lock (this.m_Items)
			{
				this.m_Items.Add(permission);
			}
		}

		internal static void MergePermissions(Permissions existingPermissions, Permissions permissionsToBeAdded, bool preferDeny, bool cloneNewItems)
		{
			// Starts with every item to be added, and each one that matches an existing item is
			// taken out, so only unmatched items are appended at the end. With preferDeny,
			// existing [Read allow] merged with [Read deny, Write allow] becomes [Read deny, Write
			// allow]. Without preferDeny, Read stays allowed.
			List<PermissionItem> remainingItems = new List<PermissionItem>(permissionsToBeAdded.m_Items);
			for (int i = 0; i < existingPermissions.Count; i++)
			{
				PermissionItem existing = existingPermissions[i];
				for (int j = 0; j < permissionsToBeAdded.Count; j++)
				{
					PermissionItem toBeAdded = permissionsToBeAdded[j];
					if (existing.EqualsButOmittingAllowFlag(toBeAdded))
					{
						remainingItems.Remove(toBeAdded);
						// A matched item replaces the existing one as the same instance, even when
						// cloneNewItems is set, since cloning applies only to the unmatched items
						// appended below.
						if (preferDeny)
						{
							// If the existing permission allows the specified,
							// but the permission which should be added denies the permission,
							// replace the permission with the denied one.
							if (existing.Allow && !toBeAdded.Allow)
								existingPermissions[i] = toBeAdded;
						}
						else
						{
							// If the existing permission denies the specified,
							// but the permission which should be added allows the permission,
							// replace the permission with the allowed one.
							if (!existing.Allow && toBeAdded.Allow)
								existingPermissions[i] = toBeAdded;
						}
					}
				}
			}
			for (int i = 0; i < remainingItems.Count; i++)
			{
				if (cloneNewItems)
					existingPermissions.Add(remainingItems[i].DeepClone());
				else
					existingPermissions.Add(remainingItems[i]);
			}
		}

		public bool ContainsAndIsAllowed(PermissionItem permissionItem)
		{
			lock (this.m_Items)
			{
				for (int i = 0; i < this.m_Items.Count; i++)
				{
					PermissionItem p = this.m_Items[i];
					// The first matching item decides, so a deny listed before an allow for the
					// same permission wins. No match at all means not allowed.
					if (p.EqualsButOmittingAllowFlag(permissionItem))
						return p.Allow;
				}
			}
			return false;
		}
		#endregion

		#region IEnumerable implementation
		public IEnumerator<PermissionItem> GetEnumerator()
		{
			return this.m_Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.m_Items.GetEnumerator();
		}
		#endregion

		#region Internal methods
		internal void Merge(Permissions otherPermissions)
		{
			if (otherPermissions == null || otherPermissions.m_Items == null || otherPermissions.m_Items.Count == 0)
				return;
			if (this.m_Items == null)
				this.m_Items = new List<PermissionItem>(otherPermissions.m_Items.Count);

			// Other items already present by identity are skipped, so an existing deny stays a
			// deny even when the other set allows it.
			foreach (PermissionItem otherItem in otherPermissions.m_Items)
			{
				bool bFound = false;
				foreach (PermissionItem ownItem in this.m_Items)
					if (ownItem.EqualsButOmittingAllowFlag(otherItem))
					{
						bFound = true;
						break;
					}
				if (!bFound)
					this.m_Items.Add(otherItem);
			}
		}
		#endregion

		#region Static methods
		public static bool AreEqual(Permissions x, Permissions y)
		{
			// A null argument on either side throws instead of comparing.
			if (x == null)
				throw new ArgumentNullException();
			if (y == null)
				throw new ArgumentNullException();

			// Each matched item of y is removed from a copy, so every item pairs up once and
			// duplicates count. For example, x [Read allow, Read allow] against y [Read allow]
			// fails on the second item.
			List<PermissionItem> listY = new List<PermissionItem>(y.m_Items);
			foreach (PermissionItem xItem in x.m_Items)
			{
				bool bFound = false;
				for (int i = 0; i < listY.Count; i++)
				{
					var yItem = listY[i];
					if (xItem.EqualsButOmittingAllowFlag(yItem) && xItem.Allow == yItem.Allow)
					{
						bFound = true;
						listY.RemoveAt(i);
						break;
					}
				}
				if (!bFound)
					return false;
			}
			// all items of 'x' found in 'y', so check if leftover items are remaining
			return listY.Count == 0;
		}
		#endregion
	}
}
