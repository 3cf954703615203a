/*
 * Reorders items by swapping OrderIndex values with the nearest neighbour in sort order, leaving
 * the collection itself untouched. The CanMove checks come first, because a move with no neighbour
 * finds nothing to swap with.
 */
namespace RALROVO.SharkPLC.IDE.Views
{
    using System.Collections.Generic;
    using System.Linq;

    public static class OrderIndexExtensions
    {
        public static bool CanMoveUp(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
        {
            int currentIndex = item.OrderIndex;
            // First throws on an empty collection, so the item must belong to a non-empty list.
            int minIndex = itemsCollection
                .OrderBy(i => i.OrderIndex)
                .First().OrderIndex;

            return (currentIndex > minIndex);
        }

        public static void MoveUp(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
        {
            int currentIndex = item.OrderIndex;
            // Picks the greatest OrderIndex below the current one. Example: with indices -1, 0 and
            // 2 and the item at 2, this picks 0, and the swap leaves the item at 0 and that
            // neighbour at 2.
            IOrderIndex prevItem = itemsCollection
                .Where(i => i.OrderIndex < currentIndex)
                .OrderBy(i => i.OrderIndex)
                .Last();

            //Swap OrderIndex
            item.OrderIndex = prevItem.OrderIndex;
            prevItem.OrderIndex = currentIndex;
        }

        public static bool CanMoveDown(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
        {
            int currentIndex = item.OrderIndex;
            int maxIndex = itemsCollection
                .OrderBy(i => i.OrderIndex)
                .Last().OrderIndex;

            return (currentIndex < maxIndex);
        }

        public static void MoveDown(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
        {
            int currentIndex = item.OrderIndex;
            // Picks the smallest OrderIndex above the current one. An item sharing the current
            // value is never chosen.
            IOrderIndex nextItem = itemsCollection
                .Where(i => i.OrderIndex > currentIndex)
                .OrderBy(i => i.OrderIndex)
                .First();

            //Swap OrderIndex
            item.OrderIndex = nextItem.OrderIndex;
            nextItem.OrderIndex = currentIndex;
        }
    }
}
