using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Views.HwEditor
{
  public partial class HwEditorMetadata
  {
    public partial class GroupSort
    {
      /// <summary>
      /// The group an item sorts under (written from CompareImplementation): a group its own,
      /// a data point its parent group, null for one not in a group.
      /// </summary>
      private static Item GetGroup(Item item)
      {
        if (item.IsItem("group"))
          return item;
        return item.Parent != null && item.Parent.IsItem("group") ? (Item)item.Parent : null;
      }
    }
  }
}
