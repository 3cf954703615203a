/*
 * Renders a time graph of several data lines into an off-screen bitmap, with a time axis across
 * and a value axis down. Both axes' pixel ranges must be set from the current bitmap size before
 * drawing, so Resize, RecountAxes and the SetAll/SetVisibleArea methods run before Draw or Redraw.
 * Drawing paints the background, grid and labels first, then unselected lines, then selected lines
 * so they sit on top. A second bitmap holds a cached mask for placing the info box, rebuilt lazily
 * after each resize or full draw. The class also answers mouse queries (nearest point, info text),
 * selects lines, and exports data as text or the bitmap as PNG.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;
using System.IO;
using RALROVO.Graphs.Implementation.Base;

namespace RALROVO.Graphs.Implementation.TimeGraph
{
	/// <summary>
	/// Zakladni trida, ktera reprezentuje casovy graf.
	/// </summary>
	public class TimeGraphImplementation
	{
		/// <summary>
		/// Handlers for the three events below; every raise checks for null first, so having no
		/// subscribers is allowed.
		/// </summary>
		public delegate void BitmapRedrawn(object sender);
		public delegate void DrawDelegate(object sender);
		public delegate void ShownPeriodChanged();

		/// <summary>
		/// Raised by Redraw after Draw finishes, including when Draw only painted the no-data box.
		/// </summary>
		public event BitmapRedrawn OnBitmapRedrawn;
		/// <summary>
		/// Raised at the end of Draw, but only when there were lines to draw.
		/// </summary>
		public event DrawDelegate OnDraw;
		/// <summary>
		/// Raised by Resize, SetAll_X_DataVisible and SetVisibleArea, the methods here that change
		/// the shown range or the pixel width.
		/// </summary>
		public event ShownPeriodChanged OnShownPeriodChanged;

		#region private attributes

		/// <summary>
		/// Lines to draw; created with both axes so the lines convert values to pixels with the
		/// same axis objects this class sets up.
		/// </summary>
		private GraphLinesBuffer m_lines;

		private ArrayList m_events;
		private ArrayList m_frostbound_indicators;
		private ArrayList m_marked_intervals;

		private TimeAxis m_x_axis;
		private ValueAxis m_y_axis;
		private GraphLegend m_legend;

		/// <summary>
		/// Target of every drawing call through m_graphics; replaced by Resize, so callers must not
		/// keep an old reference after a resize.
		/// </summary>
		private Bitmap m_bitmap;
		private Bitmap m_bitmap_for_info_box_placement;
		private Graphics m_graphics;
		private Graphics m_graphics_for_info_box_placement;
		/// <summary>
		/// Current size in pixels, never below 10 because Resize clamps it.
		/// </summary>
		private int m_width;
		private int m_height;

		private Color m_back_legend_color;
		private SolidBrush m_back_legend_brush;
		private Color m_back_grid_color;
		private SolidBrush m_back_grid_brush;
		private Pen m_grid_pen;
				
		private bool m_show_days_legend;
		private bool m_show_hours_legend;
		private bool m_show_frostbound_indicators;
		private bool m_show_marked_intervals;

		/// <summary>
		/// Gap in pixels kept between the bitmap edge, the labels and the lines area.
		/// </summary>
		private float m_pixels_used_for_margins;
		/// <summary>
		/// Set by Resize and Draw; cleared once DrawBackgroundForInfoBox has rebuilt the mask, so
		/// the mask is drawn at most once per change.
		/// </summary>
		private bool m_is_background_for_info_box_redraw_needed;

		private string m_no_data_string;
		#endregion

		public Bitmap Bitmap
		{
			get {return m_bitmap;}
		}
		public Bitmap BitmapForInfoBoxPlacement
		{
			get {return m_bitmap_for_info_box_placement;}
		}
		/// <summary>
		/// Replaces the grid background brush but does not redraw; the new color shows on the next
		/// Draw.
		/// </summary>
		public Color BackgroundColor
		{
			get {return m_back_grid_color;}
			set 
			{
				m_back_grid_color=value;
				m_back_grid_brush = new SolidBrush(value);
			}
		}
		/// <summary>
		/// Unlike BackgroundColor, this setter redraws at once and raises OnBitmapRedrawn.
		/// </summary>
		public Color LegendBackgroundColor
		{
			get {return m_back_legend_color;}
			set 
			{
				m_back_legend_color = value;
				m_back_legend_brush = new SolidBrush(value);
				Redraw();
			}
		}
		public Color ForegroundColor
		{
			get {return m_grid_pen.Color;}
			set {m_grid_pen.Color = value;}
		}
		public bool ShowDaysLegend
		{
			get {return m_show_days_legend;}
			set {m_show_days_legend = value;}
		}
		public bool ShowHoursLegend
		{
			get {return m_show_hours_legend;}
			set {m_show_hours_legend = value;}
		}

		public GraphLinesBuffer LinesBuffer
		{
			get {return m_lines;}
		}
		/// <summary>
		/// Returns the first selected line in buffer order, or null when none is selected.
		/// </summary>
		public GraphLine SelectedLine
		{
			get 
			{
				foreach(GraphLine gl in m_lines)
					if(gl.Selected) return gl;
				return null;
			}
		}
		/// <summary>
		/// Builds a new list on each call, so changing it does not change the selection.
		/// </summary>
		public ArrayList SelectedLines
		{
			get
			{
				ArrayList list = new ArrayList();
				foreach(GraphLine gl in m_lines)
					if(gl.Selected) list.Add(gl);
				return list;
			}
		}
		public ArrayList FrostboundIndicators
		{
			get {return m_frostbound_indicators;}
		}
		public ArrayList MarkedIntervals
		{
			get {return m_marked_intervals;}
		}
		public TimeAxis XAxis
		{
			get {return m_x_axis;}
		}
		public ValueAxis YAxis
		{
			get {return m_y_axis;}
		}
		public GraphLegend Legend
		{
			get {return m_legend;}
		}
		/// <summary>
		/// Rectangle between the axes' pixel limits; the sizes are rounded up so the integer
		/// rectangle covers the full float spread.
		/// </summary>
		public Rectangle LinesArea
		{
			get
			{
				return new Rectangle(
					(int)m_x_axis.PixelMin,
					(int)m_y_axis.PixelMin,
					(int)Math.Ceiling((double)m_x_axis.PixelSpread),
					(int)Math.Ceiling((double)m_y_axis.PixelSpread));
			}
		}
		public RectangleF LinesAreaF
		{
			get
			{
				return new RectangleF(
					m_x_axis.PixelMin,
					m_y_axis.PixelMin,
					m_x_axis.PixelSpread,
					m_y_axis.PixelSpread);
			}
		}
		/// <summary>
		/// Setting the text redraws at once, so the axes must already be set up.
		/// </summary>
		public string NoDataString
		{
			get {return m_no_data_string;}
			set 
			{
				m_no_data_string = value;
				Redraw();
			}
		}

		/// <summary>
		/// Axes must exist before Resize runs, since Resize recomputes axis pixels and measures
		/// text with m_graphics.
		/// </summary>
		public TimeGraphImplementation()
		{
			m_events = new ArrayList();
			m_frostbound_indicators = new ArrayList();
			m_marked_intervals = new ArrayList();

			m_x_axis = new TimeAxis();
			m_y_axis = new ValueAxis();

			m_lines = new GraphLinesBuffer(m_x_axis,m_y_axis);
			m_legend = new GraphLegend(m_lines);

			m_grid_pen = new Pen(Color.Black);

			m_x_axis.PixelsOrientationIsSameAsValuesOrientation = true;
			m_y_axis.PixelsOrientationIsSameAsValuesOrientation = false;
			m_y_axis.Orientation = ValueAxis.AxisOrientation.Vertical;
			m_back_legend_color = Color.WhiteSmoke;
			m_back_legend_brush = new SolidBrush(m_back_legend_color);
			m_back_grid_color = Color.White;
			m_back_grid_brush = new SolidBrush(m_back_grid_color);
			m_pixels_used_for_margins = 2;
			m_is_background_for_info_box_redraw_needed = true;

			m_show_days_legend = true;
			m_show_hours_legend = true;
			m_show_frostbound_indicators = true;
			m_show_marked_intervals = true;
			m_no_data_string = " there are no data to show";

			// Creates the bitmaps and graphics so m_graphics is never null once the object exists.
			Resize(100, 100); // default velikost, aby v tomto stavu nebyl nikdy tento class
		}
		/// <summary>
		/// Rebuilds both bitmaps at the new size and recomputes where the axes sit in pixels; it
		/// does not redraw.
		/// </summary>
		public void Resize(int new_size_x, int new_size_y)
		{
			// Clamps each side to at least 10 pixels, so a request of 0 by 300 gives a 10 by 300
			// bitmap.
			m_width = Math.Max(new_size_x, 10);
			m_height = Math.Max(new_size_y, 10);
			// Each Graphics is disposed before the bitmap it draws on.
			if(m_graphics!=null)
				m_graphics.Dispose();
			if(m_graphics_for_info_box_placement!=null)
				m_graphics_for_info_box_placement.Dispose();
			if(m_bitmap!=null)
				m_bitmap.Dispose();
			if(m_bitmap_for_info_box_placement!=null)
				m_bitmap_for_info_box_placement.Dispose();
			// The old mask is gone, so the next DrawBackgroundForInfoBox call must rebuild it.
			m_is_background_for_info_box_redraw_needed = true;
			m_bitmap = new Bitmap(m_width, m_height);
			m_bitmap_for_info_box_placement = new Bitmap(m_width, m_height);
			m_graphics = Graphics.FromImage(m_bitmap);
			m_graphics_for_info_box_placement = Graphics.FromImage(m_bitmap_for_info_box_placement);
			// Only pixel limits are recomputed here; the shown value range is unchanged.
			RecountAxesPixels();
			if(OnShownPeriodChanged!=null)
				OnShownPeriodChanged();
		}
		/// <summary>
		/// Values first, because the pixel layout measures value-axis labels that depend on the
		/// shown range.
		/// </summary>
		public void RecountAxes()
		{
			RecountAxesValues();
			RecountAxesPixels();
		}
		#region public method
		/// <summary>
		/// Lays out the lines area inside the bitmap, reserving a text row at the top for day
		/// labels and one at the bottom for hour labels only when they will appear.
		/// </summary>
		private void RecountAxesPixels()
		{
			// Height of one text row in the time-axis font, used for both reserved rows.
			float letter_height = m_graphics.MeasureString("0123456789", m_x_axis.Font).Height;

			// prepocteni x osy (anal. u y osy)
			// pridam dalsi cast radku podle toho, zda se tam vejdou hodiny
			ArrayList legends_list = m_x_axis.GetHourLegendsValuesAndPositionsArraylist(m_graphics);
			// A bottom row is reserved only if at least one fitting hour label differs from the
			// first label's text; when all fitting labels repeat the same text, no row is kept.
			bool free_space_under_x_axis = false;
			if(m_show_hours_legend && legends_list.Count>0)
			{
				string first_string = (legends_list[0] as LegendPlacement).Text;
				foreach(LegendPlacement lp in legends_list)
					if(lp.TextFits && lp.Text!=first_string)
						{free_space_under_x_axis = true; break;}
			}
			// A null or empty day legend list reserves no top row.
			legends_list = m_x_axis.GetDayLegendsValuesAndPositionsArraylist(m_graphics);
			bool there_are_day_legends = m_show_days_legend && legends_list!=null && legends_list.Count>0;

			// Example with height 100, margin 2 and row height 13, both rows shown: PixelMin = 2 +
			// 13 = 15 and PixelMax = 100 - 4 - 13 = 83.
			m_y_axis.PixelMin       = m_pixels_used_for_margins + (there_are_day_legends ? letter_height : 0);
			m_y_axis.PixelMax       = m_height - 2*m_pixels_used_for_margins - (free_space_under_x_axis ? letter_height : 0);
			m_y_axis.RecountPixels();

			// The value axis is placed first because the time axis starts right after the widest
			// value label plus two margins.
			m_x_axis.PixelMin       = m_y_axis.GetLongestLegendInPixels(m_graphics) + 2*m_pixels_used_for_margins;
			m_x_axis.PixelMax       = m_width - m_pixels_used_for_margins;
			m_x_axis.RecountPixels();
		}
		/// <summary>
		/// Sets each axis's real data range to the union of all lines' extents, starting from the
		/// axes' reset values.
		/// </summary>
		private void RecountAxesValues()
		{
			if(m_lines==null) return;

			m_x_axis.InicializeRealDataValues();
			m_y_axis.InicializeRealDataValues();
			foreach(GraphLine gl in m_lines)
			{
				m_x_axis.RealDataMin = Math.Min(gl.XMin, m_x_axis.RealDataMin);
				m_x_axis.RealDataMax = Math.Max(gl.XMax, m_x_axis.RealDataMax);
				m_y_axis.RealDataMin = Math.Min(gl.YMin, m_y_axis.RealDataMin);
				m_y_axis.RealDataMax = Math.Max(gl.YMax, m_y_axis.RealDataMax);
			}

			// prekontroluji realne hodnoty
			m_x_axis.RecountValues(false);
			m_y_axis.RecountValues(false);
		}
		/// <summary>
		/// Draws into the bitmap and then notifies listeners; it does not recompute axes, so call
		/// RecountAxes first after a range change.
		/// </summary>
		public void Redraw()
		{
			Draw();

			if(OnBitmapRedrawn!=null)
				OnBitmapRedrawn(this);
		}
		public void SetAllDataVisible()
		{
			SetAll_X_DataVisible();
			SetAll_Y_DataVisible();
		}
		/// <summary>
		/// Shows all real Y data plus padding on both sides; an empty, negative or infinite spread
		/// falls back to 0..100.
		/// </summary>
		public void SetAll_Y_DataVisible()
		{
			if (m_y_axis.RealDataSpread<=0 || double.IsInfinity(m_y_axis.RealDataSpread))
			{
				m_y_axis.ShownDataMin = 0;
				m_y_axis.ShownDataMax = 100;
			}
			else
			{
				// Example: real range 10..20 with padding factor 0.05 gives a shown range of
				// 9.5..20.5.
				m_y_axis.ShownDataMin = m_y_axis.RealDataMin - m_y_axis.RealDataSpread*m_y_axis.DummySpaceOnSidesInPercents;
				m_y_axis.ShownDataMax = m_y_axis.RealDataMax + m_y_axis.RealDataSpread*m_y_axis.DummySpaceOnSidesInPercents;
			}
		}
		/// <summary>
		/// Same as the Y version, but the padding is cut to whole ticks with a long cast and
		/// OnShownPeriodChanged is raised.
		/// </summary>
		public void SetAll_X_DataVisible()
		{
			if (m_x_axis.RealDataSpread<=0 || double.IsInfinity(m_x_axis.RealDataSpread))
			{
				m_x_axis.ShownDataMin = 0;
				m_x_axis.ShownDataMax = 100;
			}
			else
			{
				m_x_axis.ShownDataMin = m_x_axis.RealDataMin - (long)(m_x_axis.RealDataSpread*m_x_axis.DummySpaceOnSidesInPercents);
				m_x_axis.ShownDataMax = m_x_axis.RealDataMax + (long)(m_x_axis.RealDataSpread*m_x_axis.DummySpaceOnSidesInPercents);
			}
			if(OnShownPeriodChanged!=null)
				OnShownPeriodChanged();
		}
		/// <summary>
		/// Uses the real extents already stored on the axes, then recounts values and pixels, then
		/// redraws.
		/// </summary>
		public void ShowAllData()
		{
			SetAllDataVisible();
			RecountAxes();
			Redraw();
		}
		#endregion
		#region drawing
		/// <summary>
		/// Paints the full graph into m_bitmap from the current axis state.
		/// </summary>
		public void Draw()
		{
			DrawBackground();
			// With no lines, the grid and axes are still drawn, with the no-data box over them;
			// OnDraw is not raised and the mask flag is left as it was.
			if(LinesBuffer.IsEmpty())
			{
				DrawNoData();
				return;
			}

			// Unselected lines go first so selected ones are drawn over them.
			DrawLines();
			DrawHighlitedLines();

			m_legend.DrawLegend(m_graphics, this.LinesArea);

			// The lines may have changed, so the info-box mask is marked stale.
			m_is_background_for_info_box_redraw_needed = true;

			if(OnDraw!=null)
				OnDraw(this);
		}
		/// <summary>
		/// Draws in layers, each painting over the one before it.
		/// </summary>
		private void DrawBackground()
		{
			// The legend color fills the whole bitmap, and the grid color then covers only the
			// lines area.
			m_graphics.FillRectangle(m_back_legend_brush, 0, 0, m_width, m_height);
			m_graphics.FillRectangle(m_back_grid_brush, this.LinesArea);
			DrawXAxes();
			DrawYAxes();
			DrawEvents();
			DrawExactBeginEndTimes();
			DrawFrostboundsIndicators();
			// The frame is drawn last so grid lines and indicators do not cover its edge.
			m_graphics.DrawRectangle(m_grid_pen, this.LinesArea);
		}
		/// <summary>
		/// Draws vertical day and hour lines with labels: day labels above the lines area, hour
		/// labels below it.
		/// </summary>
		private void DrawXAxes()
		{
			// pomocne pole - na kazdem radku bud den, nebo hodin - neopakuji information
			bool[] occupied_hours_when_days_are_present = new bool[m_width+1];
			for(int i = 0; i < m_width; i++) occupied_hours_when_days_are_present[i] = false;

			// x a y osy
			SizeF letter_size;
			ArrayList legends_list;
			if(m_show_days_legend)
			{
				legends_list = m_x_axis.GetDayLegendsValuesAndPositionsArraylist(m_graphics);
				foreach(LegendPlacement lp in legends_list)
				{
					m_graphics.DrawLine(lp.Pen, lp.Position, m_y_axis.PixelMin, lp.Position, m_y_axis.PixelMax);
					// Column 0 and positions at or beyond the width are not marked, which keeps
					// the index inside the array.
					if(((int)lp.Position)>0 && ((int)lp.Position)<m_width)
						occupied_hours_when_days_are_present[(int)lp.Position] = true;

					if(!lp.TextFits) continue;

					letter_size = m_graphics.MeasureString(lp.Text, m_x_axis.Font);
					using(SolidBrush sb = new SolidBrush(lp.Pen.Color))
					{
						// The label is centered on the line and sits in the reserved row just
						// above the lines area.
						m_graphics.DrawString(lp.Text, m_x_axis.Font, sb, 
							lp.Position - letter_size.Width/2f, 
							m_y_axis.PixelMin + m_pixels_used_for_margins - letter_size.Height);
					}
				}
			}
			// Hour lines are drawn after day lines so the occupied columns are already marked.
			if(m_show_hours_legend)
			{
				legends_list = m_x_axis.GetHourLegendsValuesAndPositionsArraylist(m_graphics);
				foreach(LegendPlacement lp in legends_list)
				{
					// An hour line is skipped when a day line is in the same column, but its label
					// is still drawn if it fits.
					if(((int)lp.Position)>0 && ((int)lp.Position)<m_width && !occupied_hours_when_days_are_present[(int)lp.Position])
						m_graphics.DrawLine(lp.Pen, lp.Position, m_y_axis.PixelMin, lp.Position, m_y_axis.PixelMax);

					if(!lp.TextFits) continue;

					using(SolidBrush sb = new SolidBrush(lp.Pen.Color))
					{
						m_graphics.DrawString(lp.Text, m_x_axis.Font, sb, lp.Position 
							- m_graphics.MeasureString(lp.Text, m_x_axis.Font).Width/2, 
							m_y_axis.PixelMax + m_pixels_used_for_margins);
					}
				}
			}
		}
		/// <summary>
		/// Draws horizontal grid lines for the value axis, with labels at the left margin.
		/// </summary>
		private void DrawYAxes()
		{
			using(Pen big_grid_line = new Pen(Color.LightGray))
			{
				big_grid_line.DashStyle = DashStyle.Dash;
				using(Pen zero_line = new Pen(Color.Black))
				{
					zero_line.DashStyle = DashStyle.Dash;
					zero_line.Width = 1.5F;

					ArrayList legends_list = m_y_axis.GetLegendsValuesAndPositionsArraylist(m_graphics);
					foreach(LegendPlacement lp in legends_list)
					{
						// When AdvancedRound of the label value, with a tenth of SmallestValue as
						// its first argument, gives zero, the line is drawn bold black instead of
						// light gray.
						m_graphics.DrawLine(BaseFunctions.AdvancedRound(m_y_axis.SmallestValue/10,(double)lp.Value)==0 ? zero_line : big_grid_line, // zeru zdurazni linii
							m_x_axis.PixelMin, lp.Position, 
							m_x_axis.PixelMax, lp.Position);

						if(!lp.TextFits) continue;
						// The label is centered vertically on its grid line.
						m_graphics.DrawString(lp.Text, m_y_axis.Font, Brushes.Black, m_pixels_used_for_margins,
							lp.Position - m_graphics.MeasureString(lp.Text, m_y_axis.Font).Height/2);
					}
				}
			}
		}
		/// <summary>
		/// Draws the no-data text in a bordered box centered in the lines area.
		/// </summary>
		private void DrawNoData()
		{
			using(Font f = new Font("Arial",10))
			{
				string text = m_no_data_string;
				SizeF size = m_graphics.MeasureString(text, f);

				// The box is exactly the measured size of the text, centered on the midpoint of
				// both axes' pixel ranges.
				RectangleF rectangle_f = new RectangleF(
					(m_x_axis.PixelMin + m_x_axis.PixelMax)/2 - size.Width/2,
					(m_y_axis.PixelMin + m_y_axis.PixelMax)/2 - size.Height/2,
					size.Width,
					size.Height);
				m_graphics.FillRectangle(Brushes.WhiteSmoke, rectangle_f);
				m_graphics.DrawRectangle(Pens.DarkRed, Rectangle.Round(rectangle_f));
				m_graphics.DrawString(text, f, Brushes.Black, rectangle_f);
			}
		}
		private void DrawEvents()
		{
		}

		private void DrawFrostboundsIndicators()
		{
			if(m_show_frostbound_indicators)
				foreach(FrostboundIndicator fi in m_frostbound_indicators)
					fi.Draw(m_graphics);
		}

		/// <summary>
		/// Labels the corners of the lines area with the first and last shown times: dates on top
		/// when day labels are shown, hours at the bottom when hour labels are shown.
		/// </summary>
		private void DrawExactBeginEndTimes()
		{
			string text;
			SizeF size;
			// Grid color with alpha 200, so the label backing hides most of the grid lines under
			// it without fully covering them.
			SolidBrush sb = new SolidBrush(Color.FromArgb(200, m_back_grid_color));
			try
			{
				if(m_show_days_legend)
				{
					// Shown values are cast to long ticks; "<" marks the start and ">" the end of
					// the shown period.
					text = "<" + m_x_axis.MakeDayString((long)m_x_axis.ShownDataMin);
					size = m_graphics.MeasureString(text, m_x_axis.Font);
					m_graphics.FillRectangle(
						sb,
						m_x_axis.PixelMin, 
						m_y_axis.PixelMin, 
						size.Width, 
						size.Height);
					m_graphics.DrawString(text, m_x_axis.Font, Brushes.Black, m_x_axis.PixelMin, m_y_axis.PixelMin-1);
					text = m_x_axis.MakeDayString((long)m_x_axis.ShownDataMax) + ">";
					size = m_graphics.MeasureString(text, m_x_axis.Font);
					m_graphics.FillRectangle(
						sb,
						m_x_axis.PixelMax - size.Width, 
						m_y_axis.PixelMin, 
						size.Width, 
						size.Height);
					m_graphics.DrawString(text, m_x_axis.Font, Brushes.Black, m_x_axis.PixelMax - size.Width, m_y_axis.PixelMin-1);
				}
				if(m_show_hours_legend)
				{
					// Hour labels are placed against the bottom edge of the lines area, inside it.
					text = "<" + m_x_axis.MakeHourString((long)m_x_axis.ShownDataMin);
					size = m_graphics.MeasureString(text, m_x_axis.Font);
					m_graphics.FillRectangle(
						sb,
						m_x_axis.PixelMin, 
						m_y_axis.PixelMax - size.Height, 
						size.Width, 
						size.Height);
					m_graphics.DrawString(text, m_x_axis.Font, Brushes.Black, m_x_axis.PixelMin, m_y_axis.PixelMax - size.Height);
					text = m_x_axis.MakeHourString((long)m_x_axis.ShownDataMax) + ">";
					size = m_graphics.MeasureString(text, m_x_axis.Font);
					m_graphics.FillRectangle(
						sb,
						m_x_axis.PixelMax - size.Width, 
						m_y_axis.PixelMax - size.Height, 
						size.Width, 
						size.Height);
					m_graphics.DrawString(text, m_x_axis.Font, Brushes.Black, m_x_axis.PixelMax - size.Width, m_y_axis.PixelMax - size.Height);
				}
			}
			finally { sb.Dispose(); }
		}
		/// <summary>
		/// Nakresli pruhlednou informacni bublinu k mysi
		/// </summary>
		public void DrawInfoAtTheEndOfMouseCross(Graphics g, float x, float y)
		{
			// Converts the cursor pixel to axis values with the current mapping, so the axes must
			// match the drawn bitmap.
			double y_value = m_y_axis.PixelPosition2Value(y);
			long x_value = (long) m_x_axis.PixelPosition2Value(x);

			RectangleF linesArea = new RectangleF(
				m_x_axis.PixelMin, 
				m_y_axis.PixelMin, 
				m_x_axis.PixelSpread, 
				m_y_axis.PixelSpread);

			// napis ktery jednotlive legendy nemuseji zobrazit
			PointF point = new PointF(m_x_axis.PixelMin, y);
			// The value is written at the left edge of the lines area, at the cursor's height.
			BaseFunctions.DrawTextOnGraphWithsSemiTrasparentBackground(
				m_y_axis.MakeString(y_value), point, g, m_x_axis.Font, 
				linesArea);

			// bublina
			if(m_show_days_legend)
			{
				// The date goes just left of the cursor, at the bottom of the lines area, and the
				// hour just right of it, so the two do not overlap.
				point = new PointF(x - g.MeasureString(m_x_axis.MakeDayString(x_value), m_x_axis.Font).Width-1, m_y_axis.PixelMax);
				BaseFunctions.DrawTextOnGraphWithsSemiTrasparentBackground(m_x_axis.MakeDayString(x_value), point, 
					g, m_x_axis.Font, linesArea);
			}
			if(m_show_hours_legend)
			{
				BaseFunctions.DrawTextOnGraphWithsSemiTrasparentBackground(m_x_axis.MakeHourString(x_value), new PointF(x+1, m_y_axis.PixelMax), 
					g, m_x_axis.Font, linesArea);
			}
		}


		/// <summary>
		/// Nakreslí čáry do plochy m_bitmap, který se musí předtím definovat = nastavit grafiku
		/// </summary>
		private void DrawLines()
		{
			// Unselected lines only; selected ones are drawn by DrawHighlitedLines.
			foreach(GraphLine gl in m_lines)
				if(!gl.Selected)
					gl.DrawLine(m_graphics);
		}

		/// <summary>
		/// Nakreslí zvýrazněné čáry nakonec, aby překryly ostatní
		/// </summary>
		private void DrawHighlitedLines()
		{
			// Draws every selected line in highlighted style after the others, so it stays on top.
			foreach(GraphLine gl in m_lines)
				if(gl.Selected)
					gl.DrawLineHighlited(m_graphics, GraphLine.HighlitStyle.SelectedLine);
		}
		#endregion

		/// <summary>
		/// Vrátí nebo nakreslí a vrátí obrázek pro umístění informační bubliny
		/// </summary>
		public Bitmap DrawBackgroundForInfoBox() 
		{
			// Rebuilds only when Resize or Draw has marked the mask stale; otherwise the cached
			// bitmap is returned.
			if(m_is_background_for_info_box_redraw_needed)
			{
				// Mask colors: green outside the lines area, black inside it, and green again
				// along every line.
				m_graphics_for_info_box_placement.FillRectangle(Brushes.Green, 0, 0, m_width, m_height);
				m_graphics_for_info_box_placement.FillRectangle(Brushes.Black, this.LinesArea);
				// A 100-pixel pen paints a band about 50 pixels wide on each side of every line,
				// so black is left only in parts of the lines area away from the lines.
				using(Pen p = new Pen(Color.Green, 100))
				{
					foreach(GraphLine gl in m_lines)
						gl.DrawLine(m_graphics_for_info_box_placement, p);
				}
				m_is_background_for_info_box_redraw_needed = false;
			}
			return m_bitmap_for_info_box_placement;
		}
		
		/// <summary>
		/// Vrací true, pokud je aspoň jeden bod grafu zobrazen, false jinak
		/// </summary>
		public bool IsAtLeastOnePointVisible()
		{
			// Uses raw X and Y, with no time shift or transform, and bounds that are excluded, so
			// a point exactly on the edge does not count.
			foreach(GraphLine gl in m_lines)
				foreach(GraphValue gv in gl.DataBuffer)
					if(gv.X > m_x_axis.ShownDataMin && gv.X < m_x_axis.ShownDataMax &&
						gv.Y > m_y_axis.ShownDataMin && gv.Y < m_y_axis.ShownDataMax)
						return true;
			return false;
		}
		/// <summary>
		/// Nastaví viditelnou oblast grafu. Použito pro zoom
		/// </summary>
		public void SetVisibleArea(Rectangle zoom_rectangle)
		{
			// Left and Right give the time range, while Top and Bottom give the value range.
			SetVisibleArea(
				(float)zoom_rectangle.Left, (float)zoom_rectangle.Top, (float)zoom_rectangle.Right, (float)zoom_rectangle.Bottom);
		}
		/// <summary>
		/// Nastaví viditelnou oblast grafu. Použito pro zoom
		/// </summary>
		public void SetVisibleArea(float x1, float y1, float x2, float y2)
		{
			// The left pixel is converted before ShownDataMax is assigned, so both corners use the
			// mapping that was shown before the zoom.
			double xred_min = m_x_axis.PixelPosition2Value(x1);
			m_x_axis.ShownDataMax = m_x_axis.PixelPosition2Value(x2);
			m_x_axis.ShownDataMin = xred_min;

			// Pixel Y grows downward while values grow upward, so the bottom pixel y2 gives the
			// new minimum and the top pixel y1 the maximum.
			double yred_min = m_y_axis.PixelPosition2Value(y2);
			m_y_axis.ShownDataMax = m_y_axis.PixelPosition2Value(y1);
			m_y_axis.ShownDataMin = yred_min;

			// Recounts the axes but does not redraw; the caller still has to call Redraw.
			RecountAxes();
			if(OnShownPeriodChanged!=null)
				OnShownPeriodChanged();
		}

		#region find nearest data point
		/// <summary>
		/// The overloads differ only in which out values they give back; all of them call the
		/// four-argument form.
		/// </summary>
		public GraphValue GetNearestDataPointValue(float x, float y) 
		{
			GraphLine line;
			float distance;
			return GetNearestDataPointValue(x,y, out line, out distance);
		}		
		public GraphValue GetNearestDataPointValue(float x, float y, out float nearest_distance) 
		{
			GraphLine line;
			return GetNearestDataPointValue(x,y, out line, out nearest_distance);
		}
		public GraphValue GetNearestDataPointValue(float x, float y, out GraphLine nearest_line) 
		{
			float distance;
			return GetNearestDataPointValue(x,y, out nearest_line, out distance);
		}
		/// <summary>
		/// vrací zobrazený bod, který je nejblíže zadané pozici
		/// </summary>
		public GraphValue GetNearestDataPointValue(float x, float y, out GraphLine nearest_line, out float nearest_distance) 
		{
			// When no point qualifies, the result is null, with a null line and distance
			// float.MaxValue.
			nearest_line = null;
			nearest_distance = float.MaxValue;
			if(m_lines==null) return null;
			float x_tmp, y_tmp;

			GraphValue nearest = null;
			// Only points whose pixel lies inside the lines area count, so points scrolled out of
			// view are never returned.
			RectangleF linesArea = this.LinesArea;
			foreach(GraphLine gl in m_lines)
			{
				foreach(GraphValue gv in gl.DataBuffer)
				{
					// Each point is placed where it is drawn: X moved by the line's time shift in
					// ticks and Y passed through the line's transform.
					x_tmp = m_x_axis.Value2PixelPosition(gv.X + gl.TimeShift.Ticks);
					y_tmp = m_y_axis.Value2PixelPosition(gl.Transform.TransformPoint(gv.Y));
					// A strict less-than keeps the first point found when two points are the same
					// distance away.
					if(linesArea.Contains(x_tmp,y_tmp) && BaseFunctions.MeasurePointsDistance(x_tmp,y_tmp,x,y) < (double)nearest_distance)
					{
						nearest_distance = (float)BaseFunctions.MeasurePointsDistance(x_tmp,y_tmp,x,y);
						nearest = gv;
						nearest_line = gl;
					}
				}
			}
			return nearest;
		}
	
		/// <summary>
		/// Vrací řetězec, který reprezentuje okýnko zobrazující cenu a čas při pohybu myší.
		/// </summary>
		public string GetInfoBoxString(double x, double y, GraphLine line)
		{
			// With no line, an empty string is returned, so a caller can pass the line from
			// GetNearestDataPointValue directly.
			if(line==null) return "";
			string line_text = line.Name;
			// Example: a line named A that is transformed, flipped and time shifted becomes "A
			// (transformed, flipped, time shifted)".
			if(line.Transform.IsApplicated || line.TimeShift!=TimeSpan.Zero)
			{
				line_text += " (";
				if(line.Transform.IsApplicated) line_text += "transformed";
				if(line.Transform.IsLineFlipped) line_text += ", flipped";
				if(line.TimeShift!=TimeSpan.Zero) 
				{
					if(line.Transform.IsApplicated) line_text += ", ";
					line_text += "time shifted";
				}
				line_text += ")";
			}
			// Second row holds the value, third row the date and/or time; X is moved by the line's
			// time shift to match where the point is drawn.
			line_text += "\n" + m_y_axis.MakeString(y) + "\n";
			if(m_show_days_legend)
				line_text += m_x_axis.MakeDayString((long)x + line.TimeShift.Ticks) + " ";
			if(m_show_hours_legend)
				line_text += m_x_axis.MakeHourString((long)x + line.TimeShift.Ticks);
			return line_text;
		}
		#endregion

		#region practical methods
		/// <summary>
		/// An index outside the buffer returns null instead of throwing.
		/// </summary>
		public ArrayList GetLineValues(long begin, long end, int line_index)
		{
			if(line_index<0 || line_index>=m_lines.Count)
				return null;
			return GetLineValues(begin, end, m_lines[line_index]);
		}
		public ArrayList GetLineValues(long begin, long end, GraphLine line)
		{
			// Keeps points with begin < X < end, so points at either bound are left out; the list
			// keeps buffer order.
			if(line==null || line.DataBuffer==null) return null;
			ArrayList real_values = new ArrayList();
			GraphDataBuffer line_buffer = line.DataBuffer;
			for(int i=0; i<line_buffer.Count; i++)
				if(line_buffer[i].X>begin && line_buffer[i].X<end)
					real_values.Add(line_buffer[i]);
			return real_values;
		}
		/// <summary>
		/// Resamples a line onto a fixed time step taken from GetBasePeriod, giving one value for
		/// each step from the first point to the last.
		/// </summary>
		public double[] GetLineEquidistantYValuesArray(long begin, long end, int line_index)
		{
			if(line_index<0 || line_index>=m_lines.Count)
				return null;
			ArrayList real_values = GetLineValues(begin, end, m_lines[line_index]);
			// A period of zero or less gives null, as does a span shorter than one period.
			long period = BaseFunctions.GetBasePeriod(real_values);
			if(period<=0) return null;
			long begin_time = (long) (real_values[0] as GraphValue).X;
			long end_time = (long) (real_values[real_values.Count-1] as GraphValue).X;
			// Example: points from 0 to 100 ticks with period 10 give 10 slots; the last point's
			// time falls outside them.
			long new_values_count = (end_time - begin_time)/period;
			if(new_values_count<1) return null;
			double[] new_double = new double[new_values_count];
			int i = 0;
			// Slot i takes the Y of the first point at or after i periods from the start, so with
			// points at 0 (a) and 30 (b) and period 10, the slots are a, b, b, b.
			foreach(GraphValue gv in real_values)
			{
				// Assumes points in ascending X order, since the slot index only moves forward.
				while((i*period) <= (gv.X-begin_time) && i<new_values_count)
					new_double[i++] = gv.Y;
				if(i==new_values_count) break;
			}
			return new_double;
		}
		/// <summary>
		/// Unselects every line first, so an index outside range leaves none selected.
		/// </summary>
		public void SelectOneLine(GraphLine gl)
		{
			SelectOneLine(m_lines.GetLineIndex(gl));
		}
		public void SelectOneLine(int index)
		{
			UnSelectAllLines();
			SelectLine(index);
		}
		public void SelectLine(int index)
		{
			// Ignores an index outside range and null entries.
			if(index<0 || index>=m_lines.Count || m_lines[index]==null)
				return;
			m_lines[index].Selected = true;
		}
		public void UnSelectLine(int index)
		{
			if(index<0 || index>=m_lines.Count || m_lines[index]==null)
				return;
			m_lines[index].Selected = false;
		}
		public void UnSelectAllLines()
		{
			foreach(GraphLine gl in m_lines)
				gl.Selected = false;
		}
		#endregion

		#region actualize methods
		public void ActualizeEvents(ArrayList events_list)
		{
		}
		#endregion
		#region practical methods
		public TimeSpan GetRequestedDataValuesPeriod()
		{
			// Ticks of shown time for each pixel column; example: one day (864,000,000,000 ticks)
			// over 1000 pixels gives 864,000,000 ticks, which is 86.4 seconds.
			return new TimeSpan((long)m_x_axis.ShownDataSpread/m_width);
		}
		public void SaveDataToFile(string fileName)
		{
			try 
			{
				// Merges all lines into one table with a row for each distinct X and a column for
				// each line, ordered by X.
				ArrayList export_lines = new ArrayList();
				int position;
				int i = 0;
				foreach(GraphLine gl in m_lines)
				{
					// The scan restarts for each line but only moves forward within it, so each
					// line's points are expected in ascending X.
					position = 0;
					foreach(GraphValue gv in gl.DataBuffer)
					{
						for(;position<export_lines.Count && ((FileExportLine)export_lines[position]).Date<gv.X; position++)
						{
							;
						}
						// A new row is inserted when the scan reaches the end, or when the next
						// row's date is later than the point; the value then goes into this line's
						// column.
						if(position==export_lines.Count)
						{
							export_lines.Insert(position,new FileExportLine(gv.X, m_lines.Count));
						}
						else if(export_lines[position]!=null 
							&& ((FileExportLine)export_lines[position]).Date>gv.X)
						{
							// Rows are boxed structs, but Values is an array reference, so writing
							// through the unboxed copy changes the stored row.
							export_lines.Insert(position,new FileExportLine(gv.X, m_lines.Count));
						}
						((FileExportLine)export_lines[position]).Values[i] = gv.Y;
					}
					i++;
				}

				// File layout: a numbered name line and a blank line for each line, then one
				// tab-separated row for each date.
				using (StreamWriter sw = File.CreateText(fileName))
				{
					// first insert columns names
					int column_no = 0;
					foreach(GraphLine gl in m_lines)
					{
						sw.WriteLine("{0}. {1}", column_no++, gl.Name);
						sw.WriteLine();
					}
					// write all data
					foreach(FileExportLine l in export_lines)
					{
						sw.WriteLine(l.ToString());
					}
					sw.Close();
				}
			}
			catch
			{}
		}
		public void ExportToPng(string fileName)
		{
			try 
			{
				// Saves the bitmap as last drawn; nothing is redrawn first.
				m_bitmap.Save(fileName, ImageFormat.Png);
			} catch(Exception)
			{
			}
		}
		/// <summary>
		/// One exported row: a time in ticks and one value for each line.
		/// </summary>
		struct FileExportLine
		{
			public double Date;
			public double [] Values;
			public FileExportLine(double date, int valuesCount)
			{
				Date = date;
				// NaN marks a line with no point at this time and is written as an empty cell.
				Values = new double[valuesCount];
				for(int i=0; i<Values.Length; i++) 
					Values[i] = double.NaN;
			}
			public override string ToString()
			{
				// The date is read as DateTime ticks and written with the current culture's
				// default format.
				string result = (new DateTime((long)Date)).ToString();
				for(int i=0; i<Values.Length; i++)
					result += "\t" + (double.IsNaN(Values[i]) ? "" : Values[i].ToString());
				return result;
			}
		}
		#endregion
	}
}
