/*
 * Keeps items in order through an integer order index held outside the collection and read and
 * written through delegates or a PropertyDefinitionBase<int>. Single-item moves swap index values
 * with the nearest neighbour by index, so the set of index values is kept and gaps between them do
 * not matter. Multi-item moves narrow the list to the span around the selection, then apply the
 * single-item move to each selected item in turn. getItems is called once per operation; a null
 * result makes moves do nothing and makes the CanMove checks return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View
{
	public static class OrderIndexHelper
	{
		/// <summary>
		/// Renumbers every item whose index is at least index into a consecutive run starting at
		/// index + indexDelta, keeping their relative order. Example: indices 2, 5, 7 with index 2
		/// and indexDelta 1 become 3, 4, 5, so gaps in that tail are closed as well. Items below
		/// index are untouched.
		/// </summary>
		public static void ChangeIndexesFromInclusive<TItem>(int index, int indexDelta, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			var items = getItems();

			if (items == null)
				return;

			var getItemsOrderedTruncateed = items
				.Where(item => getItemIndex(item) >= index)
				.OrderBy(item => getItemIndex(item))
				.ToArray();

			var currentIndex = index + indexDelta;

			foreach (var currentItem in getItemsOrderedTruncateed)
			{
				setItemIndex(currentItem, currentIndex);

				currentIndex++;
			}
		}

		/// <summary>
		/// True when any item has a smaller index than currentItem; a null item or a null
		/// collection gives false.
		/// </summary>
		public static bool CanMoveUp<TItem>(TItem currentItem, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItem == null)
				return false;

			var items = getItems();

			if (items == null)
				return false;

			var currentItemIndex = getItemIndex(currentItem);

			return items
				.Where(item => getItemIndex(item) < currentItemIndex)
				.Any();
		}

		/// <summary>
		/// A selection can move up when its lowest-indexed member can, since that member leads the
		/// block.
		/// </summary>
		public static bool CanMoveUp<TItem>(IEnumerable<TItem> currentItems, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItems == null || currentItems.Count() == 0)
				return false;

			var getItemsOrdered = currentItems.OrderBy(item => getItemIndex(item)).ToArray();

			return CanMoveUp(getItemsOrdered.First(), getItemIndex, setItemIndex, getItems);
		}

		/// <summary>
		/// Swaps index values with the item that holds the largest index below currentItem.
		/// Example: with A=1, B=3, C=4, moving C up gives B=4 and C=3. Items that share
		/// currentItem's index are not candidates. When nothing lies below, nothing changes.
		/// </summary>
		public static void MoveUp<TItem>(TItem currentItem, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItem == null)
				return;

			var items = getItems();

			if (items == null)
				return;

			var currentItemIndex = getItemIndex(currentItem);

			var previousItem = items
				.Where(item => getItemIndex(item) < currentItemIndex)
				.OrderBy(item => getItemIndex(item))
				.LastOrDefault();

			if (previousItem != null)
			{
				var previousItemIndex = getItemIndex(previousItem);

				setItemIndex(previousItem, currentItemIndex);

				setItemIndex(currentItem, previousItemIndex);
			}
		}

		public static void MoveUp<TItem>(IEnumerable<TItem> currentItems, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItems == null || currentItems.Count() == 0)
				return;

			var items = getItems();

			if (items == null)
				return;

			if (currentItems.Count() == 1)
			{
				// A single selection uses the plain swap and reuses the collection already
				// fetched.
				MoveUp(currentItems.First(), getItemIndex, setItemIndex, () => items);

				return;
			}

			var currentItemsOrdered = currentItems.OrderBy(item => getItemIndex(item)).ToArray();

			var currentItemsFirstIndex = getItemIndex(currentItemsOrdered.First());

			var currentItemsLastIndex = getItemIndex(currentItemsOrdered.Last());

			// Only items up to the last selected index take part; items beyond the selection keep
			// their indices.
			var getItemsOrdered = items
				.Where(item => getItemIndex(item) <= currentItemsLastIndex)
				.OrderBy(item => getItemIndex(item))
				.ToArray();

			// The neighbour directly before the first selected item. If there is none, the block
			// is already at the top and nothing moves.
			var previousItem = getItemsOrdered
				.Where(item => getItemIndex(item) < currentItemsFirstIndex)
				.LastOrDefault();

			if (previousItem != null)
			{
				var previousItemIndex = getItemIndex(previousItem);

				var getItemsOrderedTruncateed = getItemsOrdered
					.Where(item => getItemIndex(item) >= previousItemIndex)
					.ToArray();

				// Moving in ascending order lets the neighbour bubble down past each selected item
				// in turn. Example: with P=1, S1=2, S2=3 and S1 and S2 selected, S1 swaps with P
				// (S1=1, P=2), then S2 swaps with P (P=3, S2=2), so the block moves up by one. The
				// truncated list keeps every swap inside the span from P to the last selected
				// item.
				foreach (var currentItem in currentItemsOrdered)
				{
					MoveUp(currentItem, getItemIndex, setItemIndex, () => getItemsOrderedTruncateed);
				}
			}
		}

		public static bool CanMoveDown<TItem>(TItem currentItem, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItem == null)
				return false;

			var items = getItems();

			if (items == null)
				return false;

			var currentItemIndex = getItemIndex(currentItem);

			return items
				.Where(item => getItemIndex(item) > currentItemIndex)
				.Any();
		}

		public static bool CanMoveDown<TItem>(IEnumerable<TItem> currentItems, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItems == null || currentItems.Count() == 0)
				return false;

			var getItemsOrdered = currentItems.OrderBy(item => getItemIndex(item)).ToArray();

			return CanMoveDown(getItemsOrdered.Last(), getItemIndex, setItemIndex, getItems);
		}

		/// <summary>
		/// Mirror of MoveUp: swaps with the item holding the smallest index above currentItem, and
		/// does nothing when no such item exists.
		/// </summary>
		public static void MoveDown<TItem>(TItem currentItem, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItem == null)
				return;

			var items = getItems();

			if (items == null)
				return;
         
			var currentItemIndex = getItemIndex(currentItem);

			var nextItem = items
				.Where(item => getItemIndex(item) > currentItemIndex)
				.OrderBy(item => getItemIndex(item))
				.FirstOrDefault();

			if (nextItem != null)
			{
				var nextItemIndex = getItemIndex(nextItem);

				setItemIndex(nextItem, currentItemIndex);

				setItemIndex(currentItem, nextItemIndex);
			}
		}

		public static void MoveDown<TItem>(IEnumerable<TItem> currentItems, Func<TItem, int> getItemIndex, Action<TItem, int> setItemIndex, Func<IEnumerable<TItem>> getItems)
		{
			if (currentItems == null || currentItems.Count() == 0)
				return;

			var items = getItems();

			if (items == null)
				return;

			if (currentItems.Count() == 1)
			{
				MoveDown(currentItems.First(), getItemIndex, setItemIndex, () => items);

				return;
			}

			var currentItemsOrdered = currentItems.OrderBy(item => getItemIndex(item)).ToArray();

			var currentItemsFirstIndex = getItemIndex(currentItemsOrdered.First());

			var currentItemsLastIndex = getItemIndex(currentItemsOrdered.Last());

			// Only items from the first selected index upward take part; items before the
			// selection keep their indices.
			var getItemsOrdered = items
				.Where(item => getItemIndex(item) >= currentItemsFirstIndex)
				.OrderBy(item => getItemIndex(item))
				.ToArray();

			var nextItem = getItemsOrdered
				.Where(item => getItemIndex(item) > currentItemsLastIndex)
				.FirstOrDefault();

			if (nextItem != null)
			{
				var nextItemIndex = getItemIndex(nextItem);

				var getItemsOrderedTruncateed = getItemsOrdered
					.Where(item => getItemIndex(item) <= nextItemIndex)
					.ToArray();

				// Processing from the highest index down lets the following neighbour bubble up
				// past each selected item, mirroring the ascending loop in MoveUp.
				foreach (var currentItem in Enumerable.Reverse(currentItemsOrdered).ToArray())
				{
					MoveDown(currentItem, getItemIndex, setItemIndex, () => getItemsOrderedTruncateed);
				}
			}
		}
		
		/// <summary>
		/// These overloads adapt an index property to the delegate versions by wrapping its Get and
		/// Set.
		/// </summary>
		public static void ChangeIndexesFromInclusive<TItem>(int index, int indexDelta, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			ChangeIndexesFromInclusive(
				index,
				indexDelta,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static bool CanMoveUp<TItem>(TItem currentItem, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			return CanMoveUp(
				currentItem,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static bool CanMoveUp<TItem>(IEnumerable<TItem> currentItems, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			return CanMoveUp(
				currentItems,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static void MoveUp<TItem>(TItem currentItem, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			MoveUp(
				currentItem,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static void MoveUp<TItem>(IEnumerable<TItem> currentItems, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			MoveUp(
				currentItems,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static bool CanMoveDown<TItem>(TItem currentItem, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			return CanMoveDown(
				currentItem,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static bool CanMoveDown<TItem>(IEnumerable<TItem> currentItems, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			return CanMoveDown(
				currentItems,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static void MoveDown<TItem>(TItem currentItem, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			MoveDown(
				currentItem,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}

		public static void MoveDown<TItem>(IEnumerable<TItem> currentItems, PropertyDefinitionBase<int> indexProperty, Func<IEnumerable<TItem>> getItems)
		{
			MoveDown(
				currentItems,
				item => indexProperty.Get(item),
				(item, value) => indexProperty.Set(item, value),
				getItems);
		}
	}
}
