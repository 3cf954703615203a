/*
 * Shows a narrow vertical strip that maps a GraphLine's YMin to YMax range onto the shown range of
 * its Y axis, and lets the user drag that range to change the line's transform. Drawing and
 * hit-testing both go through Value2PixelPos, which returns an infinity for values outside the
 * shown range. Hovering with no button pressed picks the pad under the pointer and sets the
 * cursor. OnMouseDown then snapshots the transform, and left-button drags scale Multiplication
 * from the Min or Max pad or move Shift from the middle. Each drag step raises TransformChanged,
 * invalidates the parent area under the strip and redraws.
 */
namespace RALROVO.WinControls.Graphs
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using RALROVO.Graphs.Implementation.Base;
	#region Interfaces
	#endregion

	/// <summary>
	/// Summary description for TransformControl.
	/// </summary>
	public class TransformControl : Control
	{
		#region Public data types
		/// <summary>
		/// Raised on each drag step that changes the transform; drags are processed only while a
		/// handler is attached.
		/// </summary>
		public delegate void OnTransformChanged();
		public event OnTransformChanged TransformChanged;
		#endregion

		#region Private grpaph elements
		private StringFormat m_string_format_vetrical;
		private Font m_font = new Font("Arial", 10);
		#endregion

		#region Private force values
		private GraphLine m_line;
		/// <summary>
		/// Distance in pixels from a Min or Max pad row within which the pointer grabs that pad.
		/// </summary>
		private float m_sensible_area = 8;
		private float m_dummy_space = 2;
		#endregion

		#region Private state variables
		/// <summary>
		/// The part of the range being hovered or dragged: Min and Max are the range ends, and Mid
		/// is anything between them.
		/// </summary>
		private enum PadType
		{
			Min = 0,
			Mid = 1,
			Max = 2,
			None = -1
		}
		/// <summary>
		/// Set only while hovering with no button pressed, so it stays fixed through the drag that
		/// follows.
		/// </summary>
		private PadType m_moved_pad = PadType.None;

		private float m_mouse_down_mouse_pos;
		/// <summary>
		/// Pixel distance from the Mid pad to the Max pad at press time; it is negative because Max
		/// sits above Mid, and it is the reference length for scaling drags.
		/// </summary>
		private float m_mouse_down_min_max_pixel_sptread;
		private double m_mouse_down_shift;
		private double m_mouse_down_multiplication;
		#endregion

		private System.ComponentModel.IContainer components;

		#region Private properties
		/// <summary>
		/// Spans the full control height, so Top is 0 and Bottom is Height; only its vertical
		/// extent feeds the value mapping.
		/// </summary>
		private RectangleF m_work_area
		{
			get
			{
				return new RectangleF(m_dummy_space, 0, Height - 2 * m_dummy_space, Height);
			}
		}
		public GraphLine Line
		{
			set 
			{
				// Setting Line draws at once through CreateGraphics instead of waiting for a paint
				// message.
				m_line = value;
				Redraw();
			}
			get
			{
				return m_line;
			}
		}
		#endregion

		#region Constructors
		public TransformControl()
		{
			InitializeComponent();

			// Init Fonts
			m_string_format_vetrical = new StringFormat();
			m_string_format_vetrical.Alignment = StringAlignment.Near;
			m_string_format_vetrical.LineAlignment = StringAlignment.Near;
			// Vertical text lets the messages run along the narrow strip.
			m_string_format_vetrical.FormatFlags |= StringFormatFlags.DirectionVertical;
			Width = 18;
		}
		#endregion

		#region Redraw / draw méthody
		// Events
		protected override void OnPaint(PaintEventArgs e)
		{
			Draw(e.Graphics);
		}
		// Re-draws itself with the current actual values of parameters
		private void Redraw()
		{
			Draw(CreateGraphics());
		}

		private void Draw(Graphics g)
		{
			g.FillRectangle(Brushes.WhiteSmoke, 0, 0, Width, Height);
			g.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
			if (m_line == null)
				return;

			float dummy_space = 4;
			float min_pos = Value2PixelPos(m_line.YMin);
			float max_pos = Value2PixelPos(m_line.YMax); 
			// Both ends lying past the same edge means the whole range is outside the shown axis
			// range, so only a message is drawn.
			if ((float.IsNegativeInfinity(min_pos) && float.IsNegativeInfinity(max_pos)) ||
				(float.IsPositiveInfinity(min_pos) && float.IsPositiveInfinity(max_pos)))
			{
				g.DrawString("line is outside of shown area", m_font, Brushes.Black, new RectangleF(0, 0, Width, Height), m_string_format_vetrical);
				return;
			}
			// An infinite end is pinned 4 pixels beyond the work area, the min end past the bottom
			// and the max end past the top, so the shape runs off that edge.
			if (float.IsInfinity(min_pos))
				min_pos = m_work_area.Bottom + dummy_space;
			if (float.IsInfinity(max_pos))
				max_pos = m_work_area.Top - dummy_space;
			// A rectangle from max_pos to min_pos with its corners cut by 4 pixels; the last point
			// repeats the first so DrawLines closes the outline.
			PointF[] points = new PointF[]
				{
					new PointF(0, max_pos + dummy_space),
					new PointF(dummy_space, max_pos),
					new PointF(Width - dummy_space, max_pos),
					new PointF(Width - 1, max_pos + dummy_space),
					new PointF(Width - 1, min_pos - dummy_space),
					new PointF(Width - dummy_space, min_pos),
					new PointF(dummy_space , min_pos),
					new PointF(0,min_pos - dummy_space),
					new PointF(0, max_pos + dummy_space)
				};

			// Alpha 150 of 255 fills in the line's own color while letting the background show
			// through.
			using (SolidBrush sb = new SolidBrush(Color.FromArgb(150, m_line.Color)))
				using (Pen p = new Pen(Color.Black))
				{
					g.FillPolygon(sb, points);
					g.DrawLines(p, points);
				}

			using (Pen p = new Pen(Color.Black))
			{
				p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
				// Mid line
				float pos = GetPadPos(PadType.Mid);
				if (!float.IsInfinity(pos))
				{
					g.DrawLine(p, dummy_space, pos, Width - dummy_space, pos);
				}
			}


			if (m_line.Transform.IsLineFlipped)
			{
				g.DrawString("flipped", m_font, Brushes.Black, new RectangleF(0, 0, Width, Height), m_string_format_vetrical);
			}
		}
		#endregion
		#region Resizing
		protected override void OnResize(EventArgs e)
		{
			Redraw();
		}
		#endregion
		#region MOuse events
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (m_moved_pad != PadType.None)
			{
				m_mouse_down_mouse_pos = e.Y;
				// Example: Max at row 50 and Mid at row 100 give -50; if Max is off-screen, the
				// distance from Min to Mid is used instead, which is also negative.
				m_mouse_down_min_max_pixel_sptread = GetPadPos(PadType.Max) - GetPadPos(PadType.Mid);
				if (float.IsInfinity(m_mouse_down_min_max_pixel_sptread))
					m_mouse_down_min_max_pixel_sptread = GetPadPos(PadType.Mid) - GetPadPos(PadType.Min);
				m_mouse_down_shift = m_line.Transform.Shift;
				m_mouse_down_multiplication = m_line.Transform.Multiplication;
			}
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.None)
			{
				m_moved_pad = GetNearestPad(e.Y);
				switch (m_moved_pad)
				{
					case PadType.Min:
						Cursor = Cursors.HSplit;
						break;
					case PadType.Mid:
						Cursor = Cursors.SizeNS;
						break;
					case PadType.Max:
						Cursor = Cursors.HSplit;
						break;
					case PadType.None:
						Cursor = Cursors.Default;
						break;
				}
			}
			if (e.Button == MouseButtons.Left && m_moved_pad != PadType.None && 
				e.Y > 0 && e.Y < Height &&
				TransformChanged != null)
			{

				switch (m_moved_pad)
				{
					// Example with a spread of -50 and Mid at row 100: dragging Min to row 175
					// gives di -75 and ratio 1.5, so Multiplication becomes 1.5 times its value at
					// press.
					case PadType.Min:
						{
							float di = GetPadPos(PadType.Mid) - e.Y;
							double ratio_diff = di / m_mouse_down_min_max_pixel_sptread;
							m_line.Transform.Multiplication = m_mouse_down_multiplication * ratio_diff;
						}
						break;
					case PadType.Mid:
						{
							// Example: with a work area 200 pixels tall and a shown spread of 100,
							// dragging up 20 pixels gives a shift ratio of 0.1, so Shift grows by
							// 10 from its value at press.
							float di = m_mouse_down_mouse_pos - e.Y;
							double shift_ratio = di / m_work_area.Height;
							m_line.Transform.Shift = m_mouse_down_shift + shift_ratio * m_line.YAxis.ShownDataSpread;
						}
						break;
					case PadType.Max:
						{
							// Mirror of the Min case: Max at row 25 with Mid at row 100 gives -75
							// / -50 = 1.5.
							float di = e.Y - GetPadPos(PadType.Mid);
							double zoom_ratio = di / m_mouse_down_min_max_pixel_sptread;
							m_line.Transform.Multiplication = m_mouse_down_multiplication * zoom_ratio;
						}
						break;
					case PadType.None:
						Cursor = Cursors.Default;
						break;
				}
				TransformChanged();
				InvalidateBackground();
				Redraw();
			}
		}
		#endregion
		/// <summary>
		/// Invalidates the parent's area under this control, children included, so the parent
		/// repaints that region after the transform changes.
		/// </summary>
		public void InvalidateBackground()
		{
			if (Parent == null)
				return;
			Rectangle r = new Rectangle(Location, Size);
			Parent.Invalidate(r, true);

		}
		#region Support méthody
		private float GetPadPos(PadType pad)
		{
			switch (pad)
			{
				case PadType.Min:
				case PadType.Mid:
				case PadType.Max:
					// Min, Mid and Max map through Value2PixelPos and may come back infinite.
					return Value2PixelPos(GetPadValue(pad));
				case PadType.None:
				default:
					return float.PositiveInfinity;
			}
		}
		private double GetPadValue(PadType pad)
		{
			switch (pad)
			{
				case PadType.Min:
					return m_line.YMin;
				case PadType.Mid:
					// Mid is the arithmetic mean of YMin and YMax.
					return (m_line.YMin + m_line.YMax) / 2;
				case PadType.Max:
					return m_line.YMax;
				case PadType.None:
				default:
					return double.PositiveInfinity;
			}
		}
		private PadType GetNearestPad(float pos)
		{
			if (m_line == null)
				return PadType.None;

			float min_dist = float.MaxValue;
			float dist;
			PadType nearest_pad = PadType.None;
			// Min pad
			dist = Math.Abs(pos - Value2PixelPos(m_line.YMin));
			// min_dist stays at float.MaxValue, so Max, tested second, takes precedence when both
			// pads are within 8 pixels.
			if (dist < min_dist && dist < m_sensible_area)
				nearest_pad = PadType.Min;
			// Max pad
			dist = Math.Abs(pos - Value2PixelPos(m_line.YMax));
			if (dist < min_dist && dist < m_sensible_area)
				nearest_pad = PadType.Max;
			// Mid pad
			if (nearest_pad == PadType.None &&
				pos < Value2PixelPos(m_line.YMin) &&
				pos > Value2PixelPos(m_line.YMax))
				nearest_pad = PadType.Mid;

			return nearest_pad;
		}
		private float Value2PixelPos(double val)
		{
			// Positive infinity marks a value below the shown range or one that cannot be mapped,
			// and negative infinity marks one above the shown maximum; Draw relies on these signs.
			if (m_line == null || m_line.YAxis.ShownDataSpread == 0 || double.IsNaN(val))
				return float.PositiveInfinity;
			if (val < m_line.YAxis.ShownDataMin)
				return float.PositiveInfinity;
			if (val > m_line.YAxis.ShownDataMax)
				return float.NegativeInfinity;
			RectangleF workArea = m_work_area;
			// Example: with a shown range of 0 to 100 and a Height of 200, the value 25 gives
			// ratio 0.25 and position 200 - 50 = 150, so larger values sit higher.
			double ratio = (val - m_line.YAxis.ShownDataMin) / m_line.YAxis.ShownDataSpread;
			float pos = workArea.Bottom - (float)(workArea.Height * ratio);
			return pos;
		}
		private void ShiftMaximum(double ratio_diff)
		{
			double old_span = m_line.YMax - m_line.YMin;
			double new_span = old_span * (1 + ratio_diff);
			m_line.Transform.Shift = m_line.YMin + new_span / 2;
			m_line.Transform.Multiplication *= (1 + ratio_diff);
		}
		#endregion
		#region Visual components designer helper methods

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
		#endregion
	}
}
