/*
 * Wraps a RALROVO.Graphs.Implementation.Bar.BarGraph as a Windows Forms control, and most
 * properties read and write straight through to that inner graph and call Invalidate so OnPaint
 * repaints. The inner graph renders into its own bitmap. Repaint copies that bitmap to the screen
 * and overlays the value info at the last mouse position, and it runs on paint, on the inner
 * graph's OnBitmapRedrawn event and after each mouse release. Mouse moves track the sub-bar under
 * the pointer in last_subvalue, a left release reports it through OnBarSelected, and Escape raises
 * OnGoToParentSeason.
 */
namespace RALROVO.WinControls.Graphs
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using RALROVO.Graphs.Implementation.Base;
	using RALROVO.Graphs.Implementation.Bar;
	using GraphValue = RALROVO.Graphs.Implementation.Bar.GraphValue;
	#region Interfaces
	#endregion

	/// <summary>
	/// Summary description for BarGraph.
	/// </summary>
	public class BarGraph : Control	
	{
		#region Public data types
		/// <summary>
		/// Raised on a left-button release over a non-empty graph, carrying the sub-bar recorded by
		/// the last mouse move; it is null if no move has recorded one yet.
		/// </summary>
		public delegate void BarSelectedDelegate(object sender, GraphSubValue selected_subvalue);
		public event BarSelectedDelegate OnBarSelected;

		/// <summary>
		/// Raised from OnKeyPress when Escape is pressed; it carries nothing but the sender.
		/// </summary>
		public delegate void GoToParentSeasonDelegate(object sender);
		public event GoToParentSeasonDelegate OnGoToParentSeason;
		#endregion
		#region Puplic properties
		/// <summary>
		/// Unlike the other pass-through properties, setting Units does not call Invalidate, so the
		/// change shows only on a later repaint.
		/// </summary>
		public string Units
		{
			get
			{
				return m_bar_graph.Units;
			}
			set 
			{
				m_bar_graph.Units = value;
			}
		}

		[Category("Appearance")]
		[Description("Specifies the color of background.")]	
		public System.Drawing.Color BackgroundColor
		{
			set
			{
				m_bar_graph.BackgroundColor = value;
				Invalidate();
			}
			get
			{
				return m_bar_graph.BackgroundColor;
			}
		}
		[Category("Appearance")]
		[Description("Specifies drawing style if subbars are presented.")]	
		public BarsKindType BarsKind
		{
			get
			{
				return m_bar_graph.BarsKind;
			}
			set
			{
				m_bar_graph.BarsKind = value;
				Invalidate();
			}
		}
		
		[Category("Appearance")]
		[Description("Specifies if left legend(with Y values) is visible.")]	
		public bool ShowLeftLegend
		{
			get
			{
				return m_bar_graph.ShowLeftLegend;
			}
			set
			{
				m_bar_graph.ShowLeftLegend = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[Description("Specifies if bottom legend(with X values) is visible.")]	
		public bool ShowBottomLegend
		{
			get
			{
				return m_bar_graph.ShowBottomLegend;
			}
			set
			{
				m_bar_graph.ShowBottomLegend = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[Description("Specifies if horizontal grid is visible.")]	
		public bool ShowValuesGrid
		{
			get
			{
				return m_bar_graph.ShowValuesGrid;
			}
			set
			{
				m_bar_graph.ShowValuesGrid = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[Description("Specifies if there is label on each bar with value.")]		
		public bool ShowValueOnEachBar
		{
			get
			{
				return m_bar_graph.ShowValueOnEachBar;
			}
			set
			{
				m_bar_graph.ShowValueOnEachBar = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Maps to the inner graph's ShowInfoBoxesOnSelectedBars; the public name says active where
		/// the inner one says selected.
		/// </summary>
		[Category("Appearance")]
		[Description("Specifies if there are info box on selected bars.")]		
		public bool ShowInfoBoxesOnAciveBars
		{
			get
			{
				return m_bar_graph.ShowInfoBoxesOnSelectedBars;
			}
			set
			{
				m_bar_graph.ShowInfoBoxesOnSelectedBars = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[Description("Specifies if there is blue box under selected bar.")]		
		public bool ShowBlueBackgroundOnAciveBar
		{
			get
			{
				return m_bar_graph.ShowBlueBackgroundOnSelectedBar;
			}
			set
			{
				m_bar_graph.ShowBlueBackgroundOnSelectedBar = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[Description("Specifies if is visible x-axis name.")]		
		public bool ShowBottomAxisName
		{
			get
			{
				return m_bar_graph.ShowBottomAxisName;
			}
			set
			{
				m_bar_graph.ShowBottomAxisName = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[Description("Specifies x-axis name.")]		
		public string BottomAxisName
		{
			get
			{
				return m_bar_graph.BottomAxisName;
			}
			set
			{
				m_bar_graph.BottomAxisName = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[Description("Specifies if is visible y-axis name.")]		
		public bool ShowLeftAxisName
		{
			get
			{
				return m_bar_graph.ShowLeftAxisName;
			}
			set
			{
				m_bar_graph.ShowLeftAxisName = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[Description("Specifies y-axis name.")]		
		public string LeftAxisName
		{
			get
			{
				return m_bar_graph.LeftAxisName;
			}
			set
			{
				m_bar_graph.LeftAxisName = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[Description("Specifies bars legend rotation angle.")]		
		public float BarsLegendRotationAngle
		{
			get
			{
				return m_bar_graph.BarsLegendRotationAngle;
			}
			set
			{
				m_bar_graph.BarsLegendRotationAngle = value;
				Invalidate();
			}
		}
		[Category("Appearance")]
		[Description("Specifies SpacesBetweenBars.")]		
		public int SpacesBetweenBars
		{
			get
			{
				return m_bar_graph.SpacesBetweenBars;
			}
			set
			{
				m_bar_graph.SpacesBetweenBars = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Hidden from designer serialization, so the designer writes no value for it into
		/// generated code and it must be assigned at run time; the setter hands the list to the
		/// inner graph and invalidates.
		/// </summary>
		[Category("Behavior")]
		[Description("Specifies bars Y limits.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ArrayList YLimits
		{
			get
			{
				return m_bar_graph.YLimits;
			}
			set
			{
				m_bar_graph.YLimits = value;
				Invalidate();
			}
		}
		[Category("Behavior")]
		[Description("Specifies bars X limits.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ArrayList XLimits
		{
			get
			{
				return m_bar_graph.XLimits;
			}
			set
			{
				m_bar_graph.XLimits = value;
				Invalidate();
			}
		}
		/// <summary>
		/// Read-only access to the inner graph's data store; ReleaseData clears it through this
		/// property, and OnMouseMove checks its Count before tracking sub-bars.
		/// </summary>
		public BarValuesStorage DataBuffer
		{
			get
			{
				return m_bar_graph.DataBuffer;
			}
		}
		/// <summary>
		/// Write-only and guarded against a null inner graph; unlike the appearance properties it
		/// does not call Invalidate.
		/// </summary>
		public double TiltAngleIn3D
		{
			set
			{
				if (m_bar_graph != null)
				{
					m_bar_graph.TiltAngleIn3D = value;
				}
			}
		}
		/// <summary>
		/// Same pattern as TiltAngleIn3D: write-only, null-guarded and without Invalidate.
		/// </summary>
		public int Depth3D
		{
			set
			{
				if (m_bar_graph != null)
				{
					m_bar_graph.Depth3D = value;
				}
			}
		}
		// Special
		public bool IsEmpty
		{
			get
			{
				return m_bar_graph.IsEmpty;
			}
		}
		public Rectangle BarsRectangle
		{
			get
			{
				return m_bar_graph.BarsRectangle;
			}
		}
		/// <summary>
		/// Private accessor for the sub-bar recorded by OnMouseMove, the same value OnBarSelected
		/// passes out.
		/// </summary>
		GraphSubValue LastSelectedSubBar
		{
			get 
			{
				return last_subvalue;
			}
		}
		#endregion
		/// <summary>
		/// Holds the data, drawing settings and bitmap buffer; it is created once in the
		/// constructor, so the getters dereference it without null checks.
		/// </summary>
		RALROVO.Graphs.Implementation.Bar.BarGraph m_bar_graph;
		/// <summary>
		/// Sub-bar under the pointer as of the last mouse move that changed it; OnMouseMove
		/// compares it by reference.
		/// </summary>
		GraphSubValue	last_subvalue;
		public bool _Add_Bars_and_other_data_functions_are_in_DataBuffer;
		#region Private state variables
		/// <summary>
		/// Pixel row of the last mouse press; OnMouseUp compares it with the release row to detect
		/// a vertical drag.
		/// </summary>
		int m_mouse_down_y;
		/// <summary>
		/// A vertical drag must exceed this many pixels (5) before it changes the shown Y range, so
		/// a plain click does not zoom.
		/// </summary>
		int m_minimal_mouse_move_2_zoom;
		/// <summary>
		/// Decides on left release between selecting a bar and drag-zooming; the constructor sets
		/// it to false.
		/// </summary>
		bool m_enable_zooming;
		#endregion

		#region Private data satte variables
		/// <summary>
		/// Last pointer position used for the value-info overlay; Repaint draws the overlay here,
		/// and DrawActualValueLinesAndText updates it after erasing the old one.
		/// </summary>
		Point m_last_mouse_pos = new Point(0, 0);
		#endregion

		#region Constructors
		public BarGraph()
		{
			last_subvalue = null;
			m_minimal_mouse_move_2_zoom = 5;
			m_enable_zooming = false;
			// The inner graph is sized from the control's size at construction time; OnResize
			// keeps it in step afterwards.
			m_bar_graph = new RALROVO.Graphs.Implementation.Bar.BarGraph(Width, Height);
			// Without this subscription, redraws done inside the inner graph would stay in its
			// bitmap and never reach the screen.
			m_bar_graph.OnBitmapRedrawn += new BitmapRedrawn(m_bar_graph_OnBitmapRedrawn);
		}
		#endregion

		#region Redraw / draw méthody

		protected override void OnPaint(PaintEventArgs e)
		{
			// The clip rectangle and e.Graphics are not used; the whole bitmap is copied through a
			// new Graphics.
			Repaint();
		}
		protected override void OnResize(EventArgs e)
		{
			// Keeps the inner graph's bitmap size matching the control, which Repaint's unscaled
			// copy depends on.
			m_bar_graph.Resize(Width, Height);
		}
		#region MOuse events
		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_mouse_down_y = e.Y;
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// A left release with zooming off on a non-empty graph counts as a click on a bar; any
			// other release goes to the zoom branch.
			if (!m_enable_zooming && e.Button == MouseButtons.Left && 
				!m_bar_graph.IsEmpty)
			{
				if (OnBarSelected != null)
					OnBarSelected(this, last_subvalue);
			}
			else
			{
				// Example: a press at row 40 and a release at row 120 differ by 80, which exceeds
				// 5, so row 40 becomes half_pos and sets ShownMax and row 120 sets ShownMin,
				// whichever way the drag went.
				if (Math.Abs(e.Y - m_mouse_down_y) > m_minimal_mouse_move_2_zoom)
				{
					int half_pos;
					int full_pos;
					if (m_mouse_down_y < e.Y)
					{
						half_pos = m_mouse_down_y;
						full_pos = e.Y;
					}
					else
					{
						full_pos = m_mouse_down_y;
						half_pos = e.Y;
					}
					m_bar_graph.ShownMax = m_bar_graph.PixelsPosition2YValue(half_pos);
					m_bar_graph.ShownMin = m_bar_graph.PixelsPosition2YValue(full_pos);
				}
			}
			// Whichever branch ran, the inner graph is drawn again and copied to the screen, so a
			// new shown range or selection appears at once.
			base.OnMouseUp (e);
			m_bar_graph.Draw();
			Repaint();
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (m_bar_graph.IsEmpty)
				return;
			// While zoom-dragging, only the remembered position is updated and the value-info
			// tracking below is skipped.
			if (e.Button == MouseButtons.Left && m_enable_zooming)
			{ // Zooming
				int old_pos = m_last_mouse_pos.Y;
				DrawZoomRectangle(old_pos, e.Y, true, true);
				// History
				m_last_mouse_pos.X = e.X;
				m_last_mouse_pos.Y = e.Y;
				return;
			}
			// Actual value
			using (Graphics g = CreateGraphics())
			{
				// last_subvalue is updated and the inner graph notified only when the pointer
				// reaches a different sub-bar, not on every pixel of movement.
				GraphSubValue tmp_last_subvalue = m_bar_graph.MousePosition2BarSubValue(e.X, e.Y);
				if (DataBuffer != null && DataBuffer.Count > 0 && last_subvalue != tmp_last_subvalue)
				{
					last_subvalue = tmp_last_subvalue;
					m_bar_graph.MouseMoveEvent(e.X, e.Y);
				}
			}
		}
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			char key_char = e.KeyChar;
			switch (key_char)
			{
				// Escape arrives as character 27, which equals the Keys.Escape value cast to char.
				case (char)(Keys.Escape):
					if (OnGoToParentSeason != null)
						OnGoToParentSeason(this);
					break;
			}
			base.OnKeyPress (e);
		}
		#endregion
		#region Actual value information
		public GraphBarSubValue GetGraphSubBarFromMousePos(int x, int y)
		{
			return m_bar_graph.MousePosition2BarSubValue(x, y);
		}
		#region Zooming
		private void DrawZoomRectangle(int old_pos, int new_pos,
			bool hide_old_rectangle, bool show_new_rectangle)
		{
		}
		#endregion
		private void DrawActualValueLinesAndText(int x, int y, bool redraw_old_background)
		{
			// Points below the bar area or left of it are ignored; points above it or to its right
			// are still drawn.
			if (y > m_bar_graph.BarsRectangle.Bottom || x < m_bar_graph.BarsRectangle.Left)
				return;
			Point clear_position = new Point(0, 0);
			Rectangle bar_area = m_bar_graph.BarsRectangle;
			// The old overlay must be erased at m_last_mouse_pos before that field is overwritten
			// with the new point.
			if (redraw_old_background)
				using (Graphics g = CreateGraphics())
					m_bar_graph.DrawActualValueInfo(g, m_last_mouse_pos.X, m_last_mouse_pos.Y, true, false);
			m_last_mouse_pos.X = x;
			m_last_mouse_pos.Y = y;
			using (Graphics g = CreateGraphics())
				m_bar_graph.DrawActualValueInfo(g, x, y,	false, true);
		}
		#endregion
		#endregion

		#region Functions offering
		public GraphFunctionValue AddFunctionValue(Pen p)
		{
			return m_bar_graph.AddFunctionValue(p);
		}
		public GraphFunctionSubValue AddFunctionSubValue(GraphFunctionValue gv, double val, double begin, double duration)
		{
			return m_bar_graph.AddFunctionSubValue(gv, val, begin, duration);
		}
		public void ReleaseFunctionData()
		{
			m_bar_graph.ReleaseFunctionData();
		}

		#endregion
		#region Zoom
		public void ShowAllData()
		{
			m_bar_graph.ShowAllData();
		}
		#endregion
		#region Values access
		public GraphValue GetValue(int index)
		{
			// Returns null for a negative index or an empty buffer instead of calling the indexer.
			if (index < 0 || m_bar_graph.DataBuffer.Count < 1 || index > m_bar_graph.DataBuffer.Count)
				return null;
			return m_bar_graph.DataBuffer[index];
		}

		public void ReleaseData()
		{
			// Bar data and function data are both cleared before Redraw rebuilds the bitmap.
			DataBuffer.ReleaseData();
			m_bar_graph.ReleaseFunctionData();
			m_bar_graph.Redraw();
		}
		#endregion
		#region Graph events handlers

		private void m_bar_graph_OnBitmapRedrawn(RALROVO.Graphs.Implementation.Bar.BarGraph sender)
		{
			Repaint();
		}
		private void Repaint()
		{
			// Draws the bitmap at the control's origin without scaling, so its size must match the
			// control, which OnResize maintains.
			using (Graphics g = CreateGraphics())
				g.DrawImageUnscaled(m_bar_graph.BitmapBuffer, 0, 0);
			// Passing false draws the overlay on the fresh bitmap without erasing an old one,
			// because the copy above has already covered it.
			DrawActualValueLinesAndText(m_last_mouse_pos.X, m_last_mouse_pos.Y, false);
		}
		#endregion
		#region Visual components designer helper methods
		public int GetMaxSubValuesCount()
		{
			return m_bar_graph.GetMaxSubValuesCount;
		}
		public void SetPredefinedStyle(BarGraphPredefinedStyle style)
		{
			m_bar_graph.SetPredefinedStyle(style);
		}
		public BarDrawingProperties GetDrawingProperties(int index, bool active)
		{
			return m_bar_graph.GetDrawingProperties(index, active);
		}

		#endregion
	}
}
