using RALROVO.SharkPLC.IDE.Hmi.Base.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.Core.Extensions
{
  /// <summary>
  /// Extension methods for <see cref="T:RALROVO.SharkPLC.IDE.Hmi.Base.Views.IOrderIndex" />.
  /// </summary>
  public static class OrderIndexExtensions
  {
    /// <summary>
    /// Can move up this item?
    /// </summary>
    /// <param name="item">This item.</param>
    /// <param name="itemsCollection">Collcetion that this item is contained.</param>
    /// <returns>True if it can, false otherwise.</returns>
    public static bool CanMoveUp(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
    {
      // Compares against the smallest OrderIndex in the collection, so an empty collection throws.
      // Indexes need not be contiguous; only the relative order counts.
      return item.OrderIndex > itemsCollection.OrderBy<IOrderIndex, int>((Func<IOrderIndex, int>) (i => i.OrderIndex)).First<IOrderIndex>().OrderIndex;
    }

    /// <summary>Move up items.</summary>
    /// <param name="itemsToMoveUp">Items to move up.</param>
    /// <param name="itemsCollection">Collection that this items are contained.</param>
    public static void MoveUp(this IEnumerable<IOrderIndex> itemsToMoveUp, IEnumerable<IOrderIndex> itemsCollection)
    {
      // Items are moved in ascending order so a selected block shifts up as a whole. With indexes
      // 2 and 3 selected, 2 swaps with 1 first, then 3 swaps with the 2 just freed.
      foreach (IOrderIndex movingItem in itemsToMoveUp.OrderBy<IOrderIndex, int>((Func<IOrderIndex, int>) (i => i.OrderIndex)))
      {
        // In descending order, the entry after the moving item is the next lower index. Duplicate
        // indexes match the first one found, and if nothing lower exists First throws, so
        // CanMoveUp should hold for every moving item.
        IOrderIndex swappedItem = itemsCollection.OrderByDescending<IOrderIndex, int>((Func<IOrderIndex, int>) (i => i.OrderIndex)).SkipWhile<IOrderIndex>((Func<IOrderIndex, bool>) (i => i.OrderIndex != movingItem.OrderIndex)).Skip<IOrderIndex>(1).First<IOrderIndex>();
        OrderIndexExtensions.SwapItems(movingItem, swappedItem);
      }
    }

    /// <summary>Swap items.</summary>
    /// <param name="item1">First item.</param>
    /// <param name="item2">Second item.</param>
    private static void SwapItems(IOrderIndex item1, IOrderIndex item2)
    {
      // Only the two OrderIndex values are exchanged; neither collection is reordered, and callers
      // must re-sort to see the change.
      int orderIndex = item1.OrderIndex;
      item1.OrderIndex = item2.OrderIndex;
      item2.OrderIndex = orderIndex;
    }

    /// <summary>Can move this item down?</summary>
    /// <param name="item">This item.</param>
    /// <param name="itemsCollection">Collection.</param>
    /// <returns>True if it can, false otherwise.</returns>
    public static bool CanMoveDown(this IOrderIndex item, IEnumerable<IOrderIndex> itemsCollection)
    {
      // Compares against the largest OrderIndex, so an empty collection throws here as well.
      return item.OrderIndex < itemsCollection.OrderBy<IOrderIndex, int>((Func<IOrderIndex, int>) (i => i.OrderIndex)).Last<IOrderIndex>().OrderIndex;
    }

    /// <summary>Move down items.</summary>
    /// <param name="itemsToMoveDown">Items to move down.</param>
    /// <param name="itemsCollection">Collection, thar this items are contained.</param>
    public static void MoveDown(this IEnumerable<IOrderIndex> itemsToMoveDown, IEnumerable<IOrderIndex> itemsCollection)
    {
      // Items are moved in descending order so the lowest selected item does not swap into a slot
      // another selected item still occupies.
      foreach (IOrderIndex movingItem in itemsToMoveDown.OrderByDescending<IOrderIndex, int>((Func<IOrderIndex, int>) (i => i.OrderIndex)))
      {
        // In ascending order, the entry after the moving item is the next higher index. If the
        // item is already last, First throws.
        IOrderIndex swappedItem = itemsCollection.OrderBy<IOrderIndex, int>((Func<IOrderIndex, int>) (i => i.OrderIndex)).SkipWhile<IOrderIndex>((Func<IOrderIndex, bool>) (i => i.OrderIndex != movingItem.OrderIndex)).Skip<IOrderIndex>(1).First<IOrderIndex>();
        OrderIndexExtensions.SwapItems(movingItem, swappedItem);
      }
    }
  }
}
