/*
 * Activity context for a drag-and-drop operation that never extends lifetime and has nothing to
 * dispose; Current looks up the active instance through ActivityContext.GetCurrent.
 */
namespace RALROVO.ApplicationModel.Hmi.Base
{
	public class DragAndDropContext : ActivityContextBase
	{
		public DragAndDropContext()
		{
			
		}

		public override bool ExtendsLifetime
		{
			get
			{
				return false;
			}
		}

		protected override void DisposeCore()
		{
			
		}

		public static DragAndDropContext Current
		{
			get
			{
				return ActivityContext.GetCurrent<DragAndDropContext>();
			}
		}
	}
}
