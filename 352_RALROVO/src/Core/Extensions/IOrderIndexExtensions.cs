/*
 * Reorders items by swapping their integer OrderIndex values with a neighbour in a collection,
 * leaving all other indices untouched. The Can checks compare an item with the collection's lowest
 * or highest index, and the Move methods swap with the nearest lower or higher index.
 */
using RALROVO.ApplicationModel;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Extensions
{
  public static class IOrderIndexExtensions
  {
    public static bool CanMoveUp(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
    {
      int currentIndex = item.OrderIndex;
      //has minimum Order index
      int minIndex = itemsCollection.OrderBy(i => i.OrderIndex).First().OrderIndex;

      // Sorting and then calling First throws on an empty collection, so the collection must
      // contain at least the item itself.
      return (currentIndex > minIndex);
    }

    public static void MoveUp(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
    {
      int currentIndex = item.OrderIndex;
      // The last of the ascending lower indices is the nearest predecessor; Last throws when there
      // is none, so check CanMoveUp first.
      IOrderIndex predecessor = itemsCollection.Where(i => i.OrderIndex < currentIndex)
                                                          .OrderBy(i => i.OrderIndex).Last();

      item.OrderIndex = predecessor.OrderIndex;
      predecessor.OrderIndex = currentIndex;
    }

    public static void MoveUp(this IEnumerable<IOrderIndex> itemsToMoveUp, IEnumerable<IOrderIndex> itemsCollection)
    {
      var topItemsFirst = itemsToMoveUp.OrderBy(i => i.OrderIndex);
      // This sequence is lazy and is re-sorted on each lookup, so it sees indices changed by
      // earlier swaps. With A=1, B=2, C=3 and B and C moving up, B swaps with A (B=1, A=2), then
      // C's predecessor is A, giving B, C, A.
      var topControlsFiltered = itemsCollection.OrderByDescending(i => i.OrderIndex);
      foreach (var movingItem in topItemsFirst)
      {
        IOrderIndex pedecessor = topControlsFiltered.SkipWhile(i => i.OrderIndex != movingItem.OrderIndex).Skip(1).First();
        SwapItems(movingItem, pedecessor);
      }
    }

    public static bool CanMoveDown(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
    {
      int currentIndex = item.OrderIndex;
      //has maximum Order index
      int maxIndex = itemsCollection.OrderBy(i => i.OrderIndex).Last().OrderIndex;

      return (currentIndex < maxIndex);
    }

    public static void MoveDown(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
    {
      int currentIndex = item.OrderIndex;
      // The first greater index is the nearest successor; First throws when the item is already
      // last.
      IOrderIndex subsequent = itemsCollection.Where(i => i.OrderIndex > currentIndex)
                                                          .OrderBy(i => i.OrderIndex).First();

      item.OrderIndex = subsequent.OrderIndex;
      subsequent.OrderIndex = currentIndex;
    }

    public static void MoveDown(this IEnumerable<IOrderIndex> itemsToMoveDown, IEnumerable<IOrderIndex> itemsCollection)
    {
      // Mirrors the batch MoveUp: the lowest items move first and look up their successor in the
      // ascending order.
      var bottomItemsFirst = itemsToMoveDown.OrderByDescending(i => i.OrderIndex);
      var bottomControlsFiltered = itemsCollection.OrderBy(i => i.OrderIndex);
      foreach (var movingItem in bottomItemsFirst)
      {
        IOrderIndex successor = bottomControlsFiltered.SkipWhile(i => i.OrderIndex != movingItem.OrderIndex).Skip(1).First();
        SwapItems(movingItem, successor);
      }
    }

    #region helper methods
    /// <summary>
    /// Uses a temporary so both values survive the exchange.
    /// </summary>
    private static void SwapItems(IOrderIndex item1, IOrderIndex item2)
    {
      int item1OrderIndex = item1.OrderIndex;
      item1.OrderIndex = item2.OrderIndex;
      item2.OrderIndex = item1OrderIndex;
    }
    #endregion
  }
}
