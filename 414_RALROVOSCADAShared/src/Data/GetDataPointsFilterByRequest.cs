/*
 * Extends an offset-and-count request with a list of filter items and an
 * IncludeOnlyIfAnyFilterItem flag. Reading and writing both handle the base request fields first,
 * then these two in the same order.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.RemoteAccess;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuidAttribute("7D7ACA58-E062-48DD-A076-84BD682B47EA")]
    public class GetDataPointsFilterByRequest : OffsetAndCountRequest
	{
        public bool IncludeOnlyIfAnyFilterItem;
		public FilterDefinitionItem[] FilterItems;

        public override string DefaultName
        {
            get { return "getDpFilterByRequest"; }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // Defaults to false when the attribute is absent.
            IncludeOnlyIfAnyFilterItem = reader.ReadValueAsAttribute<bool>(RequestXmlNamespace, "includeOnlyIfAnyFilterItem", false);

            // Reset first, so an absent or empty list leaves FilterItems null rather than holding
            // an earlier or empty array.
            FilterItems = null;
            IList<FilterDefinitionItem> itemsList = reader.ReadListOfObjects<FilterDefinitionItem>(RequestXmlNamespace, "filterItems", "i");
            if (itemsList != null && itemsList.Count > 0)
            {
                this.FilterItems = itemsList.ToArray();
            }
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute<bool>(RequestXmlNamespace, "includeOnlyIfAnyFilterItem", IncludeOnlyIfAnyFilterItem, false);

            // An empty array is not written, so it reads back as null.
            if (FilterItems != null && FilterItems.Length > 0)
            {
                writer.WriteListOfObjects<FilterDefinitionItem>(RequestXmlNamespace, "filterItems", "i", this.FilterItems);
            }
        }
	}
}
