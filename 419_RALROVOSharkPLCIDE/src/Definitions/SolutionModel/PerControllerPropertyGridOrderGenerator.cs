/*
 * Maps an item reference and a position within its group to a property grid order number. Each
 * controller reference gets a block of m_PerKeyProperties consecutive numbers starting at
 * m_GeneratedIdStart, and blocks are ordered by the controller's position among its siblings.
 * References that cannot be located take increasing block indexes from a shared counter, cached
 * per reference so repeated calls return the same block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    ///<summary>
    /// Per Controller Property Grid Order generator
    ///</summary>
    public class PerControllerPropertyGridOrderGenerator
    {
        private int m_PerKeyProperties;
        private int m_GeneratedIdStart;
        private int m_GeneratedIdEnd;

        private int m_MaxIndexInKey;

        private int m_UnknownCounter;
        private Dictionary<ItemReference, int> m_UnknownCache = new Dictionary<ItemReference, int>();

        public PerControllerPropertyGridOrderGenerator(int perKeyProperties, int generatedIdStart, int generatedIdEnd)
        {
            m_PerKeyProperties = perKeyProperties;
            m_GeneratedIdStart = generatedIdStart;
            m_GeneratedIdEnd = generatedIdEnd;

            // Example: start 1000, end 0 and 10 per key give (1000 - 0 - 10) / 10 = 99, the index
            // used when a block index is clamped below.
            m_MaxIndexInKey = (m_GeneratedIdStart - m_GeneratedIdEnd - m_PerKeyProperties) / m_PerKeyProperties;
        }

        public int GenerateGridOrder(int orderInGroup, Item item)
        {
            return GenerateGridOrder(orderInGroup, item.GetRefSafe());
        }

        public int GenerateGridOrder(int orderInGroup, ItemReference itemRef)
        {
            // A null reference gets no block and maps straight to the end value.
            if (itemRef == null)
            {
                return m_GeneratedIdEnd;
            }

            int index;
            if (!m_UnknownCache.TryGetValue(itemRef, out index))
            {
                // Resolved references use their element's position among its parent's children;
                // unresolved ones are matched by controller id among the children of the first
                // deploy item.
                if (!itemRef.IsResolved)
                {
                    var solItems = GlobalContext.LookupManager.GlobalLookup["solution_items"]
                        .WhereIsItem("deploy")
                        .OfType<Item>().FirstOrDefault();

                    // With no deploy item, index keeps the zero set by TryGetValue, so the
                    // reference lands in block 0 and is not cached.
                    if(solItems is not null)
                    {
                        var ctrlItem = solItems.Children.FirstOrDefault(ch => ch.IsItem("controller") && ch.GetId() == itemRef.ItemId);
                        if(ctrlItem is not null)
                        {
                            index = solItems.Children.IndexOf(ctrlItem);
                        }
                        else
                        {
                            // The counter starts at zero, so unknown references get blocks 1, 2, 3
                            // and so on.
                            index = m_UnknownCache[itemRef] = Interlocked.Increment(ref m_UnknownCounter);
                        }
                    }

                }
                else
                    index = (itemRef.Element.Parent as Item).Children.IndexOf(itemRef.Element);
            }
            // Clamping keeps index times block size within int range; with 10 per key the limit is
            // 214748364.
            if (index > int.MaxValue / m_PerKeyProperties)
                index = m_MaxIndexInKey;

            // Valid positions run from 0 to m_PerKeyProperties - 1.
            if (orderInGroup < 0)
                throw new ArgumentException("orderInControllerGroup can't be lower zero");
            if (orderInGroup >= m_PerKeyProperties)
                throw new ArgumentException("orderInControllerGroup can't be higher than the number of properties");

            // Example: start 1000, index 2, 10 per key and order 3 give 1000 + 23 = 1023.
            return m_GeneratedIdStart + (int)((long)index * m_PerKeyProperties + orderInGroup);
        }
    }
}
