/*
 * Tool mode with a single gesture set: CustomEditGesture for manipulation, plus pan and roll-zoom
 * view gestures. The set is added to GesturesSetPool, and then SwitchNextSet is called.
 */
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;

namespace RALROVO.Diagrams.Wpf.Tools.ModalTools
{
	public class CustomEditTool : GestureToolArbiter
	{

		public CustomEditTool()
		{
			IGestureTool panGst = new PanGesture();
			IGestureTool zoomRoll = new ZoomRollGesture();
			IGestureTool manip = new CustomEditGesture();

			GestureToolSet gsForManipulating = new GestureToolSet();
			gsForManipulating.ManipulatingGestures.Add(manip);

			gsForManipulating.ViewGestures.Add(panGst);
			gsForManipulating.ViewGestures.Add(zoomRoll);

			GesturesSetPool.Add(gsForManipulating);

			SwitchNextSet();
		}
	}
}
