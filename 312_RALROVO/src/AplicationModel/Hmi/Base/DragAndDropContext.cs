/*
 * A drag-and-drop activity context that does not extend lifetime and releases nothing on dispose.
 */
using System.Linq;
using RALROVO.ApplicationModel;

namespace RALROVO.AplicationModel.Hmi.Base
{
  public class DragAndDropContext : ActivityContextBase
  {
    public DragAndDropContext()
    { }

    public override bool ExtendsLifetime
    {
      get { return false; }
    }

    protected override void DisposeCore()
    { }

    public static DragAndDropContext Current
    {
      // Returns the first DragAndDropContext among the current activity contexts, or null when
      // there is none.
      get { return ActivityContext.Current.OfType<DragAndDropContext>().FirstOrDefault(); }
    }
  }
}
