/*
 * Plain record that pairs an id, a name and a payload with an undo item.
 */
using RALROVO.Core.UndoRedo;

namespace RALROVO.ApplicationModel
{
  public class ChangeHistoryEntry
  {
    public long Id;
    public string Name;
    public object Payload;
    public UndoItem UndoItem;
  }
}
