/*
 * Supplies the hardware editor's sort and editability metadata, plus a comparer that orders items
 * by their group. GetWeight sorts groups first, then attribute datapoints, then other datapoints,
 * then everything else. GroupSort puts non-grouping items first. It then orders groups by their
 * position among their siblings and keeps each group's own entry ahead of its members.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.HwEditor
{
  public partial class HwEditorMetadata
  {
        private static int GetWeight(object item)
        {
          // Items that are neither groups nor datapoints, and objects that are not typed items,
          // keep weight 1000 and sort last.
          int weight = 1000;

          if (item is RALROVO.ApplicationModel.IModelView<object>)
          {
            // View models are unwrapped recursively, so a view and its wrapped item get the same
            // weight.
            weight = GetWeight((item as RALROVO.ApplicationModel.IModelView<object>).WrappedItem);
          }
          else if (item is ITypedById)
          {          
            if (item.IsItem("group"))
            {
              return 0;
            }

            if (item.IsItem("datapoint"))
            {
              // An attribute datapoint weighs 1 and any other datapoint weighs 2.
              if (item.Get<RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointRole>(RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties.RoleProperty) == RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointRole.Attribute)
              {
                return 1;
              }
              return 2;
            }
          }
          return weight;
        }

        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition HwEditorEditableMetadata = MetadataDefinition.Create(typeof(Views.HwEditor.HwEditor), RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.EditableInPropertyGrid, true);

        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition HwEditorSortMetadata = MetadataDefinition.Create(typeof(Views.HwEditor.HwEditor), RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.Sort, 
          new SortBase[] {new Sort<int>(x => (GetWeight(x), true)) { SortDirection = System.ComponentModel.ListSortDirection.Ascending, SortOrder = 1 } });

    public partial class GroupSort : SortBase
    {
      protected override int CompareImplementation(object x, object y)
      {
        if (x == y)
        {
          return 0;
        }

        var itemX = GetItem(x);
        var itemY = GetItem(y);

        if ((object)itemX == (object)itemY)
        {
          return 0;
        }

        if (!itemX.IsAnyItemOf("datapoint", "group"))
        {
          // Items that are neither datapoints nor groups come before those that are, and compare
          // equal among themselves.
          return itemY.IsAnyItemOf("datapoint", "group") ? -1 : 0;
        }

        if (!itemY.IsAnyItemOf("datapoint", "group"))
        {
          return 1;
        }

        string typeX = itemX.TypeId;
        string typeY = itemY.TypeId;

        if (typeX == "group" && typeY == "group")
        {
          // Two groups keep the order they have in their parents' child lists.
          return Comparer<int>.Default.Compare(itemX.Parent.Children.IndexOf(itemX), itemY.Parent.Children.IndexOf(itemY));
        }

        var groupX = GetGroup(itemX);
        var groupY = GetGroup(itemY);

        if ((object)groupX == (object)groupY)
        {
          // Within one group, the entry that is the group itself comes first, and the members tie.
          if ((object)itemX == (object)groupX)
          {
            return -1;
          }

          if ((object)itemY == (object)groupY)
          {
            return 1;
          }

          return 0;
        }

        if (groupX == null)
        {
          // An item without a group sorts after any item that has one.
          return 1;
        }

        if (groupY == null)
        {
          return -1;
        }

        // Items of different groups follow the index of each group within its own parent's
        // children.
        return Comparer<int>.Default.Compare(groupX.Parent.Children.IndexOf(groupX), groupY.Parent.Children.IndexOf(groupY));
      }

      private Item GetItem(object x)
      {
        // Unwraps view models recursively. Anything that is not an Item ends up as null.
        if (x is RALROVO.ApplicationModel.IModelView<object>)
        {
          return GetItem((x as RALROVO.ApplicationModel.IModelView<object>).WrappedItem);
        }

        if (x is Item)
        {
          return (Item)x;
        }

        return x as Item;
      }
    }
  }
}
