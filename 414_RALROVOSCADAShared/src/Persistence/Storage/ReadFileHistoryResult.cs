/*
 * Returns one page of file history items together with the offset to request next.
 */
using System.Collections.Generic;
namespace RALROVO.SCADA.Shared.Persistence.Storage
{
  public struct ReadFileHistoryResult
  {
    public int NextOffset;

    private IList<SCADA.ProjectStorage.Shared.ReadFileHistoryOutputItem> _items;
    public IList<SCADA.ProjectStorage.Shared.ReadFileHistoryOutputItem> Items
    {
      readonly get { return this._items; }
      set { this._items = value; }
    }
    public readonly string ToStringLog()
    {
      // Logs only the item count, writing "null" when no list is set, so the log never holds item
      // contents.
      return string.Format("ItemCount: {0}", Items == null ? "null" : Items.Count.ToString());
    }
  }
}
