/*
 * Hosts a TimeGraphImplementation, which renders the graph into a bitmap, and copies that bitmap
 * onto the control. Copying happens both when the control paints and whenever the implementation
 * reports a redraw, and every size change is passed on to the graph so the bitmap matches the
 * control. ZoomOut widens the shown axis ranges and redraws.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using RALROVO.Graphs.Implementation.Base;
using RALROVO.Graphs.Implementation.TimeGraph;

namespace RALROVO.AlvoTix.Touchscreen
{
	public class GraphComponent : UserControl
	{
		private TimeGraphImplementation m_time_graph_implementation;
		#region Properties
		public TimeGraphImplementation GraphImplementation
		{
			get
			{
				return m_time_graph_implementation;
			}
		}
		#endregion Properties

		#region Public methods
		public GraphComponent()
		{
			// create time graph implementation
			m_time_graph_implementation = new TimeGraphImplementation();
			// don't show legend
			m_time_graph_implementation.Legend.LegendPlacement = GraphLegend.Placement.None;

			// Lets redraws started by the implementation appear at once, without waiting for a
			// Paint message.
			m_time_graph_implementation.OnBitmapRedrawn += new TimeGraphImplementation.BitmapRedrawn(m_time_graph_implementation_OnBitmapRedrawn);
		}
		#endregion Public methods

		#region Private methods
		private void DrawBitmap()
		{
			// Uses CreateGraphics rather than the paint arguments, so the same method serves both
			// OnPaint and the redraw event.
			using (Graphics g = CreateGraphics())
			{
				g.DrawImageUnscaled(m_time_graph_implementation.Bitmap, 0, 0);
			}
		}
		#endregion Private methods

		#region Overridden methods
		// when control itself needs to paint
		protected override void OnPaint(PaintEventArgs e)
		{
			DrawBitmap();
		}

		// when control resizes
		protected override void OnResize(EventArgs e)
		{
			// resize time graph 
			m_time_graph_implementation.Resize(Width, Height);
			base.OnResize(e);
		}
		#endregion Overridden methods

		#region Event's handlers
		private void m_time_graph_implementation_OnBitmapRedrawn(object sender)
		{
			DrawBitmap();
		}
		#endregion Event's handlers

		#region Additional functionality (not fully tested)
		/// <summary>
		/// Each side is pushed out by factor times the spread. Example: range 0..100 with factor
		/// 0.5 gives x_range 50 and a new range of -50..150, so the spread grows by (1 + 2 ×
		/// factor). A factor of 0 changes nothing, and a negative factor zooms in.
		/// </summary>
		public void ZoomOut(double factor, bool bothAxes)
		{
			//
			// x axis
			//
			double x_range = m_time_graph_implementation.XAxis.ShownDataSpread * factor;

			m_time_graph_implementation.XAxis.ShownDataMin -= x_range;
			m_time_graph_implementation.XAxis.ShownDataMax += x_range;

			//
			// y axis
			//
			if (bothAxes)
			{
				double y_range = m_time_graph_implementation.YAxis.ShownDataSpread * factor;

				m_time_graph_implementation.YAxis.ShownDataMin -= y_range;
				m_time_graph_implementation.YAxis.ShownDataMax += y_range;
			}

			// update and redraw
			m_time_graph_implementation.RecountAxes();
			m_time_graph_implementation.Redraw();
		}
		#endregion Additional functionality (not fully tested)
	}
}
