/*
 * Builds a view-only tool with a single gesture set of panning, zoom-roll and autoscroll, where
 * panning is driven by the left mouse button and the set is activated immediately.
 */
using RALROVO.Diagrams.Wpf;
using RALROVO.Diagrams.Wpf.ActionsBase;
using RALROVO.Diagrams.Wpf.HandlesBase;
using RALROVO.Diagrams.Wpf.Tools.GesturesBase;
using System;
using System.Windows.Input;
using System.Windows;

namespace RALROVO.Diagrams.Wpf.Tools.ModalTools
{
	///<summary>Tool for the basic paning and zooming</summary>
	public sealed class PanTool : GestureToolArbiter
	{
		///<summary>Default constructor</summary>
		public PanTool()
		{
			// GestureButton is cleared and then given only MouseButton.Left, so no other button
			// pans with this tool.
			IGestureTool hPan = new PanGesture();
			IGestureTool hZoom = new ZoomRollGesture();
			IGestureTool hAutoscroll = new AutoscrollGesture(20.0, TimeSpan.FromMilliseconds(150.0));

			((PanGesture)hPan).GestureButton.Clear();
			((PanGesture)hPan).GestureButton.Add(MouseButton.Left);

			GestureToolSet hGestureToolSet = new GestureToolSet();
			hGestureToolSet.ViewGestures.Add(hPan);
			hGestureToolSet.ViewGestures.Add(hZoom);
			hGestureToolSet.ViewGestures.Add(hAutoscroll);
			GesturesSetPool.Add(hGestureToolSet);
			this.SwitchNextSet();
		}
	}
}
