/*
 * Formats a sequence for debugger display as its full count plus at most limitCount items, and a
 * null sequence reads the same as an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALROVO.Service.Shared
{
	public static class DebuggerUtils
	{
		public static string DebuggerDisplay_CollectionItemsToString<T>(IEnumerable<T> collection, int limitCount = 20)
		{
			if (collection == null)
				return "Count: 0";
			var itemsBuilder = new StringBuilder();
			var count = 0;
			foreach (var item in collection)
			{
				if (count < limitCount)
				{
					itemsBuilder.Append(item);
					itemsBuilder.Append(", ");
				}
				else if (count == limitCount)
				{
					itemsBuilder.Append("...  ");
				}
				count++;
			}
			// Drops the trailing two-character separator; for example, limit 2 and items 1, 2, 3
			// give "Count: 3, Items: 1, 2, ...".
			if(itemsBuilder.Length > 2)
				itemsBuilder.Remove(itemsBuilder.Length - 2, 2);
			return $"Count: {count}{(count == 0 ? "" : $", Items: {itemsBuilder}")}";
		}
	}
}
