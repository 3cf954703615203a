/*
 * Registers sort metadata for DataPointTableEditor, made of two ascending integer sorts: one by
 * item kind and one by each item's order index.
 */
using System;
using System.ComponentModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.DpTableTemplateModel;

namespace RALROVO.SharkPLC.IDE.Views
{
  internal static class DataPointTableEditorMetadata
  {
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
    [RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(Type))]
    static readonly MetadataDefinition VariableModelMetadata2;

    static DataPointTableEditorMetadata()
    {
      // The view is cast to DataPointTableEditorItemView to reach its wrapped item. Data point
      // items get key 0 and all other items get 1, so ascending order puts data points before
      // groups.
      var dataPointsFirst = new Sort<int>(itemView => Tuple.Create((itemView as DataPointTableEditorItemView).WrappedItem.IsItem("dpt_data_point") ? 0 : 1, true));
      dataPointsFirst.SortOrder = 1;
      dataPointsFirst.SortDirection = ListSortDirection.Ascending;

      var byOrderIndex = new Sort<int>(itemView => Tuple.Create(DpTableItemProperties.OrderIndex.Get(itemView), true));
      // This sort has SortOrder 1000, against 1 for the kind sort; ascending order indices such as
      // 2, 5 and 7 are listed in that order.
      byOrderIndex.SortOrder = 1000;
      byOrderIndex.SortDirection = ListSortDirection.Ascending;

      VariableModelMetadata2 = MetadataDefinition.Create(typeof(DataPointTableEditor), new object[] { MetadataProperties.Sort, new SortBase[] { dataPointsFirst, byOrderIndex } });
    }
  }
}
