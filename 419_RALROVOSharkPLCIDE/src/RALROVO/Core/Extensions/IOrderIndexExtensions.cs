/*
 * Reorders items that carry an integer OrderIndex by swapping index values between neighbours
 * rather than by moving them within a collection. CanMoveUp and CanMoveDown compare an item with
 * the smallest or largest index in the collection. MoveUp and MoveDown expect those checks to have
 * passed for every moving item.
 */
using System.Linq;
using RALROVO.SharkPLC.IDE.Views.Dialog;

namespace RALROVO.Core.Extensions
{
	public static class IOrderIndexExtensions
	{
		public static bool CanMoveUp(this IOrderIndex item, System.Collections.Generic.IEnumerable<IOrderIndex> itemsCollection)
		{
			var currentIndex = item.OrderIndex;
			var firstOrderIndex = itemsCollection.OrderBy(i => i.OrderIndex).First().OrderIndex;
			return currentIndex > firstOrderIndex;
		}

		/// <summary>
		/// Items are handled top first, and the descending query is re-sorted on each lookup, so
		/// every search sees the indices left by earlier swaps; selected items 2 and 3 among 0..4
		/// end up at 1 and 2 as a block.
		/// </summary>
		public static void MoveUp(this System.Collections.Generic.IEnumerable<IOrderIndex> itemsToMoveUp, System.Collections.Generic.IEnumerable<IOrderIndex> itemsCollection)
		{
			var itemsToMove = itemsToMoveUp.OrderBy(i => i.OrderIndex);
			var sortedList = itemsCollection.OrderByDescending(i => i.OrderIndex);
			foreach (var movingItem in itemsToMove)
			{
				// In descending order the nearest lower index comes next; for the first item
				// nothing follows and First throws.
				var nextItem = sortedList.SkipWhile(i => i.OrderIndex != movingItem.OrderIndex).Skip(1).First();
				SwapItems(movingItem, nextItem);
			}
		}

		static void SwapItems(IOrderIndex item1, IOrderIndex item2)
		{
			var oldIndex = item1.OrderIndex;
			item1.OrderIndex = item2.OrderIndex;
			item2.OrderIndex = oldIndex;
		}

		public static bool CanMoveDown(this IOrderIndex item, System.Collections.Generic.IEnumerable<IOrderIndex> itemsCollection)
		{
			var currentIndex = item.OrderIndex;
			var lastOrderIndex = itemsCollection.OrderBy(i => i.OrderIndex).Last().OrderIndex;
			return currentIndex < lastOrderIndex;
		}

		public static void MoveDown(this System.Collections.Generic.IEnumerable<IOrderIndex> itemsToMoveDown, System.Collections.Generic.IEnumerable<IOrderIndex> itemsCollection)
		{
			// Bottom item first, mirroring MoveUp, so adjacent selected items move down together.
			var itemsToMove = itemsToMoveDown.OrderByDescending(i => i.OrderIndex);
			var sortedList = itemsCollection.OrderBy(i => i.OrderIndex);
			foreach (var movingItem in itemsToMove)
			{
				var nextItem = sortedList.SkipWhile(i => i.OrderIndex != movingItem.OrderIndex).Skip(1).First();
				SwapItems(movingItem, nextItem);
			}
		}
	}
}
