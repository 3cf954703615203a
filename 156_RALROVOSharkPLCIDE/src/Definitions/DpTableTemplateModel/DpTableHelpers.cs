/*
 * Lazily walks table item trees breadth-first and returns every data point under the given roots,
 * at any depth, by queueing group children; nothing runs until the result is enumerated.
 */
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel
{
    public static class DpTableHelpers
    {
        public static IEnumerable<DpTableItem> GetDescendantDataPoints(this IEnumerable<DpTableItem> dpTableItems)
        {
            var itemsQueue = new System.Collections.Generic.Queue<DpTableItem>(dpTableItems);

            while (itemsQueue.Count > 0)
            {
                DpTableItem currentDpItem = itemsQueue.Dequeue();

                // Items that are neither data points nor groups are skipped, and nothing below
                // them is ever visited.
                if (currentDpItem.IsItem("dpt_data_point"))
                {
                    yield return currentDpItem;
                }
                else if (currentDpItem.IsItem("dpt_group"))
                {
                    foreach (DpTableItem child in currentDpItem.Children)
                    {
                        itemsQueue.Enqueue(child);
                    }
                }
            }
        }
    }
}
