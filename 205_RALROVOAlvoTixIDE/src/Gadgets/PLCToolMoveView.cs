/*
 * Pans the view. CanStart accepts a left-button press on empty space, Start records the screen
 * cursor and the document position, and each mouse move shifts DocPosition opposite to the
 * cursor's travel until the button is released.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// Moves the view over the schema while the left button drags on empty space.
	/// </summary>
	public class PLCToolMoveView : GoTool
	{
		private Point m_start;
		private PointF m_origin;

		public PLCToolMoveView(GoView view) : base(view) { }

		public override bool CanStart()
		{
			return LastInput.Buttons == MouseButtons.Left && View.PickObject(true, false, View.FirstInput.DocPoint, true) == null;
		}

		public override void Start()
		{
			m_start = Control.MousePosition;
			m_origin = View.DocPosition;
		}

		public override void DoMouseMove()
		{
			Point p = Control.MousePosition;
			// Screen pixels are divided by DocScale to get document units: at scale 2, a 100-pixel
			// drag to the right lowers DocPosition.X by 50, so the drawing follows the cursor.
			View.DocPosition = new PointF(m_origin.X - (p.X - m_start.X) / View.DocScale, m_origin.Y - (p.Y - m_start.Y) / View.DocScale);
		}

		public override void DoMouseUp()
		{
			StopTool();
		}
	}
}
