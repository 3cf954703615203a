using System;
using System.Drawing;
using System.Collections;

namespace RALROVO.Graphs.Implementation.Base
{

	/// <summary>
	/// One data series: drawing style, colour, time shift, value transform, selection state and
	/// marked intervals for a single curve.
	/// </summary>
	public class GraphLine
	{
		#region Members

		/// <summary>
		/// Datovy vyrovnavaci pamet jednotlivych grafovych krivek
		/// </summary>
		private GraphDataBuffer m_data_buffer;

		// Horizontalni a vertikalni osa pro danou graf
		private Axis m_x_axis;
		private Axis m_y_axis;

		// pero, ktere bute kreslit
		private Pen m_pen;

		// Stetce v barve cary s ruznou pruhlednosti
		private SolidBrush m_color_brush_255;
		private SolidBrush m_color_brush_150;
		private SolidBrush m_color_brush_80;

		// Popis prislusne krivky
		private string m_name;

		// Styl krivky
		private GraphLineDrawingStyle m_drawing_style;
		private float m_spline_tension;

		// Minimalni vzdalenost mezi vykreslovanymi body
		private float m_min_highlighted_points_distance;

		// Zda se vypisuji krivky namerenych hodnot
		private bool m_show_measured_points;

		// Transformace hodnot grafu
		private LineTransformDefinition m_transform;
		// Casovy posun grafu
		private TimeSpan m_time_shift;

		// Indikuje zda je graf vybrany a ma se vykreslovat zvyraznene
		private bool m_is_selected;

		// Identifikator grafu, aby slo lupat po grafech se stejnym ID
		private Guid m_ID;

		// Jesti se ma zobrazit v legende
		private bool m_show_in_legend;

		// Nejake nabindovane tag
		private object m_tag;

		/// <summary>Zde se uloží umístění jednotlivých highlightovaných intervalů</summary>
		private ArrayList m_MarkedIntervals;

		/// <summary>Zde se uloží identifikace dat k tomuto grafu</summary>
		private string m_DataIdentification;
		#endregion

		#region Public Properties


		public string DataIdentification
		{
			get
			{
				return this.m_DataIdentification;
			}
			
			set
			{
				this.m_DataIdentification = value;
			}
		}

		public ArrayList MarkedIntervals
		{
			get
			{
				return m_MarkedIntervals;
			}

			set
			{
				m_MarkedIntervals = value;
			}
		}

		/// <summary>
		/// Specifikuje, zda se ma tento graf zobrazit v legende.
		/// </summary>
		public bool ShowInLegend
		{
			get
			{
				return m_show_in_legend;
			}
			set
			{
				m_show_in_legend = value;
			}
		}

		/// <summary>
		/// Identifikator k jednoznacne identifikaci grafu
		/// </summary>
		public Guid ID
		{
			get
			{
				return m_ID;
			}

			set
			{
				m_ID = value;
			}
		}

		/// <summary>
		/// Indikuje zda se kvuli nemu ma vypisovat tabulka a prislusne grafy jsou highlighted/
		/// </summary>
		public bool Selected
		{
			get
			{
				return m_is_selected;
			}

			set
			{
				m_is_selected = value;
			}
		}
		
		/// <summary>
		/// Casovy posun grafu
		/// </summary>
		public TimeSpan TimeShift
		{
			get
			{
				return m_time_shift;
			}
			set
			{
				m_time_shift = value;
			}
		}

		/// <summary>
		/// Pomocna promenna na zjisteni
		/// </summary>
		public int _AddValue_DelVelue_and_others_are_in_DataBuffer
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Parametry transformace z jedne roviny do druhe
		/// </summary>
		public LineTransformDefinition Transform
		{
			get
			{
				return m_transform;
			}
			set
			{
				m_transform = value;
			}
		}

		/// <summary>
		/// Muze obsahovat tlacitko, ktere je vazane na tuto carku v legende.
		/// </summary>
		public object Tag
		{
			get
			{
				return m_tag;
			}
			set
			{
				m_tag = value;
			}
		}

		/// <summary>
		/// Smallest visible X value on the line
		/// </summary>
		public double XMin
		{
			get
			{
				// Time shift is applied in ticks, so X limits are in the same unit as the shifted
				// data.
				return m_data_buffer.XMin + m_time_shift.Ticks;
			}
		}

		/// <summary>
		/// Biggest visible X value on the line
		/// </summary>
		public double XMax
		{
			get
			{
				return m_data_buffer.XMax + m_time_shift.Ticks;
			}
		}
		/// <summary>
		/// Biggest visible Y value on the line
		/// </summary>
		public double YMax
		{
			get
			{
				// A negative multiplier flips the line, so the transformed minimum becomes the
				// largest visible value.
				if (!m_transform.IsLineFlipped)
					return m_transform.TransformPoint(m_data_buffer.YMax);
				else 
					return m_transform.TransformPoint(m_data_buffer.YMin);
			}
		}
		/// <summary>
		/// Smallest visible Y value on the line
		/// </summary>
		public double YMin
		{
			get
			{
				if (!m_transform.IsLineFlipped)
					return m_transform.TransformPoint(m_data_buffer.YMin);			
				else
					return m_transform.TransformPoint(m_data_buffer.YMax);				
			}
		}
		/// <summary>
		/// X Axis of the Graph teh line belongs to
		/// </summary>
		public Axis XAxis
		{
			get
			{
				return m_x_axis;
			}
		}
		/// <summary>
		/// Y Axis of the Graph teh line belongs to
		/// </summary>
		public Axis YAxis
		{
			get
			{
				return m_y_axis;
			}
		}
		/// <summary>
		/// Name of the Line
		/// </summary>
		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}
		/// <summary>
		/// Number of points on the line
		/// </summary>
		public int ValuesCount
		{
			get
			{
				return m_data_buffer.Count;
			}
		}
		/// <summary>
		/// Gets or sets GraphDataBuffer of the line
		/// </summary>
		public GraphDataBuffer DataBuffer
		{
			get
			{
				return m_data_buffer;
			}
			set
			{
				m_data_buffer = value;
			}
		}
		/// <summary>
		/// Gets or sets drawing style of the line
		/// </summary>
		public GraphLineDrawingStyle DrawingStyle
		{
			get
			{
				return m_drawing_style;
			}
			set
			{
				m_drawing_style = value;
			}
		}
		/// <summary>
		/// Define if the line should draw measured points
		/// </summary>
		public bool ShowMeasuredValues
		{
			get
			{
				return m_show_measured_points;
			}
			set
			{
				m_show_measured_points = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the line
		/// </summary>
		public Color Color
		{
			get
			{
				return m_pen.Color;
			}
			set
			{
				// All three brushes are rebuilt so points and highlights follow the new colour.
				m_pen.Color = value;
				m_color_brush_255 = new SolidBrush(value);
				m_color_brush_150 = new SolidBrush(Color.FromArgb(150, value));
				m_color_brush_80 = new SolidBrush(Color.FromArgb(80, value));
			}
		}
		/// <summary>
		/// Gets or sets the width of the line
		/// </summary>
		public float Width
		{
			get
			{
				return m_pen.Width;
			}
			set
			{
				m_pen.Width = value;
			}
		}

		#endregion

		#region Public types

		/// <summary>
		/// Styl vykreslovani rovnice
		/// </summary>
		public enum GraphLineDrawingStyle
		{
			None = 0,
			Linear,
			Spline,
			Stairs,
			Bars,
			Integral,
			AreaSetByLine,
			// Names the touchscreen (211) uses.
			LineOnly = Linear, Step = Stairs,
			// Names the IDE's history graph (205) uses: lines (with dots where the measured values are shown), a boolean's steps.
			Lines = Linear,
			LinesAndDots = Linear,
			Line_Bool = Stairs
		}

		/// <summary>
		/// Jak se bude carka vykreslovat, kdyz je vybrana
		/// </summary>
		public enum HighlitStyle
		{
			SelectedLine,
			NearestToMouse
		}

		/// <summary>
		/// Transformace hodnot grafu.
		/// fx=(Shift + (y - m_parent_line.DataBuffer.YMid) * m_multiplication + m_parent_line.DataBuffer.YMid)
		/// </summary>
		public class LineTransformDefinition
		{
			/// <summary>
			/// Needs the parent line because it scales around the line's current YMid.
			/// </summary>
			private GraphLine m_parent_line;
			private double m_multiplication;

			public double Multiplication
			{ 
				get
				{
					return m_multiplication;
				}
				set
				{
					// Zero is ignored so the transform always stays invertible.
					if (value != 0)
						m_multiplication = value;
				}
			}

			public double Shift;

			public bool IsApplicated
			{
				get
				{
					// True when the transform differs from the identity (multiplier 1, shift 0).
					return this.Multiplication != 1 || Shift != 0;
				}
			}

			public bool IsLineFlipped
			{
				get
				{
					return Multiplication < 0;
				}
			}

			public LineTransformDefinition(GraphLine parent_line)
			{
				m_parent_line = parent_line;
				m_multiplication = 1.0f;
				Shift = 0.0f;
			}

			/// <summary>
			/// Provede transformaci bodu podle transformacni tabulky
			/// </summary>
			/// <param name="origin_value">Hodnota, kterou chceme transformovat</param>
			/// <returns>Vraci Transformovanou hodnotu, kterou dostaneme vypoctem podle transformacni matice</returns>
			public double TransformPoint(double origin_value)
			{
				double y_mid = m_parent_line.DataBuffer.YMid;
				// Scales around the buffer midpoint and then shifts. For example, with YMid 10,
				// multiplier 2 and shift 1, the value 12 maps to 1 + 2*2 + 10 = 15.
				return Shift + (origin_value - y_mid) * Multiplication + y_mid;
			}

			/// <summary>
			/// Provede inverzni transformaci bodu podle transformacni tabulky
			/// </summary>
			/// <param name="transformed_value">Hodnota, kterou chceme transformovatpred touto transformaci</param>
			/// <returns>Vraci inverzne Transformovanou hodnotu, kterou dostaneme vypoctem podle transformacni matice</returns>
			public double InverseTransformPoint(double transformed_value)
			{
				if (Multiplication != 0)
				{
					double y_mid = m_parent_line.DataBuffer.YMid;
					// Inverse of TransformPoint: (15 - 1 - 10)/2 + 10 = 12 for the example above.
					return (transformed_value - Shift - y_mid) / Multiplication + y_mid;
				}
				else 
					return 0;
			}

			/// <summary>
			/// Nastavi nove parametry transformace tak, aby se hodnoty before1
			/// a before2 zobrazily na hodnoty after1 a after2
			/// </summary>
			/// <param name="before1">Before hodnota prestransformaci.</param>
			/// <param name="before2">Before hodnota prestransformaci.</param>
			/// <param name="after1">After hodnota transformaci.</param>
			/// <param name="after2">After hodnota transformaci.</param>
			public void ScaleAccordingToPoints(double before1, double before2, double after1, double after2)
			{
				// Equal points on either side would give division by zero or a zero multiplier, so
				// the transform is then left unchanged.
				if (before1 != before2 && after1 != after2)
				{
					// Writes the field directly and bypasses the setter's zero check; the
					// condition above already excludes zero.
					m_multiplication = (after2 - after1) / (before2 - before1);
					// The shift is chosen so before1 maps exactly onto after1. For example, points
					// 0..10 mapped to 0..20 with YMid 5 give multiplier 2 and shift -5.
					Shift = after1 - m_multiplication * (before1 - m_parent_line.DataBuffer.YMid) - m_parent_line.DataBuffer.YMid;
				}
			}
		}
		#endregion

		#region Public Functions / Operators

		public void ReleaseData()
		{
			m_data_buffer.Clear();
		}

		/// <summary>
		/// Provaci vykresleni grafu (spoji teckopbodovou data grafu cary, ktere jsou samostatne ulozeny v ramci datoveho bufferu)
		/// </summary>
		/// <param name="g">Graphics prostředek, do kterého má být graf vykreslován</param>
		public void DrawLine(Graphics g)
		{
			// Intervals are drawn first so the line and the points are painted on top of their
			// markers.
			DrawMarkedIntervals(g);
			DrawLine(g, m_pen);
			if (m_show_measured_points)
			{
				DrawPoints(g, m_pen);
			}
		}

		/// <summary>
		/// Provaci vykresleni grafu (spoji teckopbodovou data grafu cary, ktere jsou samostatne ulozeny v ramci datoveho bufferu)
		/// </summary>
		/// <param name="g">Graphics prostředek, do kterého má být graf vykreslován</param>
		/// <param name="line_pen">Pero kterým má být graf kreslen</param>
		public void DrawLine(Graphics g, Pen line_pen)
		{
			if (m_data_buffer == null || m_data_buffer.Count <= 0)
				return;

			// Drawing is clipped to the plot area; the caller's clip is restored at the end.
			Region saved_clip = g.Clip;
			g.Clip = new Region(new Rectangle((int)m_x_axis.PixelMin, (int)m_y_axis.PixelMin, (int)m_x_axis.PixelSpread, (int)m_y_axis.PixelSpread));

			if (m_data_buffer.Count == 1)
			{
				// A single value cannot form a curve, so it is drawn as a small circle when it
				// falls inside the axes.
				float x = m_x_axis.Value2PixelPosition(m_data_buffer[0].X + m_time_shift.Ticks);
				float y = m_y_axis.Value2PixelPosition(m_transform.TransformPoint(m_data_buffer[0].Y));
				if (m_x_axis.PixelMin <= x && m_x_axis.PixelMax >= x &&
					m_transform.TransformPoint(m_y_axis.PixelMin) <= y && m_transform.TransformPoint(m_y_axis.PixelMax) >= y)
					g.DrawEllipse(line_pen, x - 1, y - 1, 2, 2);
			}
			else
			{
				PointF[] points = null;
				try
				{
					switch (m_drawing_style)
					{
						case GraphLineDrawingStyle.Linear:
							points = CreatePointsArray();
							if (points != null)
								g.DrawCurve(line_pen, points, 0);
							break;
						case GraphLineDrawingStyle.Spline:
							points = CreatePointsArray();
							if (points != null)
								g.DrawCurve(line_pen, points, m_spline_tension);
							break;
						case GraphLineDrawingStyle.Stairs:
							DrawStairsLine(g, line_pen);
							break;
						case GraphLineDrawingStyle.Bars:
							DrawBarsLine(g, line_pen);
							break;
						case GraphLineDrawingStyle.Integral:
							DrawIntegralLine(g, line_pen);
							break;
						case GraphLineDrawingStyle.AreaSetByLine:
							DrawAreaSetByLine(g, line_pen);
							break;
						case GraphLineDrawingStyle.None:
							break;
					}
				}
				catch (System.OutOfMemoryException)
				{
					// Chyba pri vykreslovani se ignoruje
				}
			}
			g.Clip = saved_clip;
		}

		/// <summary>
		/// Vykresli carku tak, jak je highlighted (napriklad nejbliz kursoru)
		/// </summary>
		/// <param name="g">Graphics kde je carka vykreslena.</param>
		/// <param name="style">To, jak se ma carka vykreslovat (highlight)</param>
		public void DrawLineHighlited(Graphics g, HighlitStyle style)
		{
			Pen line_pen = null;
			try
			{
				switch (style)
				{
					case HighlitStyle.NearestToMouse:
						// Wide translucent pen, five times the line width, for the line nearest
						// the mouse.
						line_pen = new Pen(m_color_brush_80, m_pen.Width * 5);
						DrawLine(g, line_pen);						
						break;

					case HighlitStyle.SelectedLine:
						// The selected line gets a black outline seven times wide, a pale band
						// five times wide, and then the normal line on top.
						using (line_pen = new Pen(new SolidBrush(Color.Black), m_pen.Width * 7))
						{
							DrawLine(g, line_pen);							
						}
						// Each colour channel is squeezed into 200..251, giving a light tint of
						// the line colour.
						using (line_pen = new Pen(new SolidBrush(Color.FromArgb(250, Color.FromArgb(200 + m_pen.Color.R / 5, 200 + m_pen.Color.G / 5, 200 + m_pen.Color.B / 5))), m_pen.Width * 5))
						{
							DrawLine(g, line_pen);
							DrawLine(g);
						}
						break;

					default:
						line_pen = new Pen(m_color_brush_150, m_pen.Width * 3);
						DrawLine(g, line_pen);
						break;
				}
			}
			catch (System.OutOfMemoryException)
			{
				// Chyba pri vykreslovani se ignoruje
			}
		}

		/// <summary>
		/// Vykresli graf jako schodky, tak, jakoby hodnota na jakemkoli miste x se rovnala hodnote, ktere teckopbodovy graf prochazi vlevo
		/// </summary>
		/// <param name="g">Graphics do ktereho se bude kreslit.</param>
		/// <param name="line_pen">Pero.</param>
		public void DrawStairsLine(Graphics g, Pen line_pen)
		{
			PointF[] points = CreatePointsArray();
			if (points == null || points.Length < 1)
				return;
			PointF old = points[0];

			try
			{
				foreach (PointF point in points)
				{
					// Holds the previous Y until the next X and then steps vertically. The first
					// pass draws zero-length segments at points[0].
					g.DrawLine(line_pen, old.X, old.Y, point.X, old.Y);
					g.DrawLine(line_pen, point.X, old.Y, point.X, point.Y);

					old = point;
				}
			}
			catch (System.OutOfMemoryException)
			{
				// Chyba pri vykreslovani se ignoruje
			}
		}

		/// <summary>
		/// Vykresli graf jako sloupky od nulove hodnoty
		/// </summary>
		/// <param name="g">Graphics, do ktereho se bude kreslit.</param>
		/// <param name="line_pen">Pero.</param>
		public void DrawBarsLine(Graphics g, Pen line_pen)
		{
			PointF[] points = CreatePointsArray();
			if (points == null || points.Length < 1)
				return;

			SolidBrush br = new SolidBrush(Color.FromArgb(100, line_pen.Color));
			PointF old = points[0];
			// Bars start at the raw value 0 without the line transform, unlike DrawIntegralLine.
			float y = m_y_axis.Value2PixelPosition(0);

			foreach (PointF point in points)
			{
				// Each bar spans from the previous point to the current one, minus one pixel to
				// leave a gap. Its height is the previous value.
				g.FillRectangle(br, old.X, Math.Min(old.Y, y), point.X - old.X - 1, Math.Abs(old.Y - y));
				old = point;
			}
		}

		/// <summary>
		/// Vykresli plochu mezi grafem a nulovou hodnotou
		/// </summary>
		/// <param name="g">Graphics, do ktereho se bude kreslit.</param>
		/// <param name="line_pen">Pero, jakym se to nakresli.</param>
		public void DrawIntegralLine(Graphics g, Pen line_pen)
		{
			PointF[] points = CreatePointsArray();
			if (points == null || points.Length < 1)
				return;

			PointF[] areas = new PointF[points.Length + 2];
			// The polygon is closed down to the transformed zero level at the first and last X, so
			// the area between the curve and zero is filled.
			areas[0] = new PointF(points[0].X, m_y_axis.Value2PixelPosition(m_transform.TransformPoint(0)));
			areas[points.Length + 1] = new PointF(points[points.Length - 1].X, m_y_axis.Value2PixelPosition(m_transform.TransformPoint(0)));
			for (int i = 0; i < points.Length; i++)
				areas[i + 1] = points[i];

			g.FillPolygon(new SolidBrush(Color.FromArgb(100, line_pen.Color)), areas);
		}

		/// <summary>
		/// Vykresli plochu ohranicenou krivkou grafu
		/// </summary>
		/// <param name="g">Graphics, do ktereho se bude kreslit.</param>
		/// <param name="line_pen">Pero, jakym se to nakresli.</param>
		public void DrawAreaSetByLine(Graphics g, Pen line_pen)
		{
			PointF[] points = CreatePointsArray();
			if (points == null || points.Length < 1)
				return;

			g.FillClosedCurve(new SolidBrush(Color.FromArgb(100, line_pen.Color)), points);
		}

		/// <summary>
		/// Vykresluje graficke znaceni namerenych bodu
		/// </summary>
		/// <param name="g">Graphics, do ktereho se kresli.</param>
		/// <param name="line_pen">Pero v jakem se vykresluje</param>
		public void DrawPoints(Graphics g, Pen line_pen)
		{
			if (m_data_buffer == null || m_data_buffer.Count <= 0)
				return;
			Region saved_clip = g.Clip;

			// A NaN start point means no marker was drawn yet, so the first point is always
			// drawn as alone.
			PointF last_screen_point = new PointF(float.NaN, float.NaN);
			bool alone = true;
			g.Clip = new Region(new Rectangle((int)m_x_axis.PixelMin, (int)m_y_axis.PixelMin, (int)m_x_axis.PixelSpread, (int)m_y_axis.PixelSpread));

			PointF[] points = CreatePointsArray();
			if (points != null)
			{
				foreach (PointF point in points)
				{
					// Points closer than m_min_highlighted_points_distance to the last drawn
					// marker are skipped. The next drawn one is then painted fainter, as crowded.
					if (float.IsNaN(last_screen_point.X) || BaseFunctions.MeasurePointsDistance(point, last_screen_point) > m_min_highlighted_points_distance)
					{
						DrawGraphPoint(g, line_pen, point, alone);
						last_screen_point = point;
						alone = true;
					}
					else
						alone = false;
				}
			}
			g.Clip = saved_clip;
		}

		/// <summary>
		/// Vykresluje graficke znaceni zvyraznenych intervalu
		/// </summary>
		/// <param name="g">Graphics, do ktereho se kresli</param>
		public void DrawMarkedIntervals(Graphics g)
		{
			if (m_data_buffer == null || m_data_buffer.Count <= 0 || MarkedIntervals == null)
				return;

			int RadiusOfMarker = 6;

			double x;
			foreach (GraphValue gv in m_data_buffer)
			{
				x = gv.X + m_time_shift.Ticks;

				// Only values strictly inside the shown range get markers. Interval lookup uses
				// the unshifted X, while visibility uses the shifted X.
				if (x > m_x_axis.ShownDataMin && x < m_x_axis.ShownDataMax)
				{
					ArrayList intervals = GetAllMarkedIntervals((long)gv.X);

					// One filled circle per matching interval. Overlapping intervals stack their
					// alpha-50 brushes.
					for (int i = 0; i < intervals.Count; i++)
					{
						MarkedInterval mi = intervals[i] as MarkedInterval;
						PointF point = CreateScreenPoint(gv);
						g.FillEllipse(mi.Brush, point.X - RadiusOfMarker, point.Y - RadiusOfMarker, 2 * RadiusOfMarker, 2 * RadiusOfMarker);
					}
				}
			}
		}
		private ArrayList GetAllMarkedIntervals( long time)
		{
			ArrayList ret = new ArrayList();

			// Callers check that m_MarkedIntervals is not null, since foreach would throw on it.
			foreach (MarkedInterval mi in m_MarkedIntervals)
				if (mi.IsInsideInterval(time))
					ret.Add( mi);

			return ret;
		}

		public string GetAllMarkedIntervalsTexts(long time)
		{
			if (MarkedIntervals == null)
				return string.Empty;

			string ret = string.Empty;
			ArrayList tmp = GetAllMarkedIntervals((long)time);
			foreach (MarkedInterval mi in tmp)
				ret += "\n" + mi.Text;
			return ret;
		}

		#endregion

		#region Private Functions

		/// <summary>
		/// Vykresluje jeden namereny bod grafu
		/// </summary>
		/// <param name="g">Graphics, do ktereho se kresli.</param>
		/// <param name="line_pen">Pero v jakem se vykresluje</param>
		/// <param name="p">Graficky bod k vykresleni</param>
		/// <param name="is_alone">Zda bod nema v blizkosti dalsi nevykresleny bod</param>
		private void DrawGraphPoint(Graphics g, Pen line_pen, PointF p, bool is_alone)
		{
			// Points outside the current clip bounds are skipped.
			if (g.ClipBounds.Contains(p))
			{
				g.FillEllipse(is_alone ? m_color_brush_150 : m_color_brush_80, p.X - (float)(line_pen.Width * 2.5), p.Y - (float)(line_pen.Width * 2.5), line_pen.Width * 5, line_pen.Width * 5);
			}
		}

		/// <summary>
		/// Vytvori body ktere se budou vykreslovat
		/// </summary>
		private PointF[] CreatePointsArray()
		{
			float pixelResolution = 1.0f;														// Hustota vykreslovanych bodu
			float pixel = m_x_axis.PixelMin;													// Pixel, na posledni pixel v grafu
			System.Collections.ArrayList points = new System.Collections.ArrayList();			// pole bodu k vykresleni
			double tp1 = m_x_axis.ShownDataMin;													// horni a dolni hodnota timestampu , ktery se shodoval s orezem
			double tp2 = m_x_axis.ShownDataMax;															// tj do promene points se dostaly ty datove body, ktere jsou ber orizlute vlevo a vpravo ale tasuke prvni timestamp vlevo a posledni vpravo
			GraphValue old_value = null; // Posledni vykreslena hodnota.

			// Values at or before the shown minimum are remembered and only the last one is kept.
			// It is added as the first point so the curve enters from the left edge.
			foreach (GraphValue value in m_data_buffer)
			{
				if (value.X + m_time_shift.Ticks <= tp1)
				{
					old_value = value;
				}
				else 
				{
					if (old_value != null)
					{
						points.Add(CreateScreenPoint(old_value));
						old_value = null;
					}

					// The first value past the shown maximum is added and the loop stops, so the
					// curve leaves through the right edge.
					if (value.X + m_time_shift.Ticks > tp2)
					{
						points.Add(CreateScreenPoint(value));
						break;
					}

					float newPix = m_x_axis.Value2PixelPosition(value.X + m_time_shift.Ticks);

					// At most one point per pixel column keeps dense data cheap to draw. The pixel
					// counter advances by one per added point, not to newPix.
					if (newPix > pixel) // pokud je shodna pixelova souradnice s predchozim, tak ke stejnemu pixelu nebude prirazovat dva body
					{
						points.Add(CreateScreenPoint(value));
						pixel += pixelResolution;
					}
				}
			}

			// Fewer than two points cannot form a curve, so null is returned and each drawer skips
			// drawing.
			if (points.Count > 1)
				return points.ToArray(typeof(PointF)) as PointF[];
			else
				return null;
		}

		private PointF CreateScreenPoint(GraphValue gv)
		{
			float x = m_x_axis.Value2PixelPosition(gv.X + m_time_shift.Ticks);
			float y = m_y_axis.Value2PixelPosition(m_transform.TransformPoint(gv.Y));
			// Coordinates beyond one million pixels become (0,0), keeping GDI+ from overflow on
			// extreme values.
			if (Math.Abs(x) < 1000000 && Math.Abs(y) < 1000000)
				return new PointF(x, y);
			else
				return PointF.Empty;
		}
		#endregion

		#region Constructors / Destructors

		/// <summary>
		/// Konstruktor carky k grafu
		/// </summary>
		/// <param name="x_axis">Horizontalni osa, ke ktere se bude graf vztahovat</param>
		/// <param name="y_axis">Vertikalni osa, ke ktere se bude graf vztahovat</param>
		public GraphLine(Axis x_axis, Axis y_axis)
		{
			m_data_buffer = new GraphDataBuffer();
			m_x_axis = x_axis;
			m_y_axis = y_axis;

			m_pen = new Pen(Brushes.Black);
			m_color_brush_255 = new SolidBrush(m_pen.Color);
			m_color_brush_150 = new SolidBrush(Color.FromArgb(150, m_pen.Color));
			m_color_brush_80 = new SolidBrush(Color.FromArgb(80, m_pen.Color));

			// Brushes above were built from black; setting the pen colour directly does not update
			// them, so points start black.
			m_pen.Color = Color.Blue;

			// Definice pro vykreslovani grafu
			m_spline_tension = 0.3f;
			m_min_highlighted_points_distance = 6;

			m_show_measured_points = true;
			m_transform = new LineTransformDefinition(this);
			m_time_shift = TimeSpan.Zero;

			m_drawing_style = GraphLineDrawingStyle.Spline;
			m_is_selected = false;
			m_ID = Guid.Empty;
			m_show_in_legend = true;


			this.m_MarkedIntervals = new ArrayList();
		}

		/// <summary>
		/// Konstruktor k vytvareni kopie dane graf
		/// </summary>
		/// <param name="origin"></param>
		public GraphLine(GraphLine origin)
		{
			// A null origin leaves every field unset. Otherwise only the axes, pen and style are
			// copied; data, transform settings and name are not, and m_transform starts as identity.
			if (origin != null)
			{
				m_data_buffer = new GraphDataBuffer();
				m_x_axis = origin.XAxis;
				m_y_axis = origin.YAxis;

				m_pen = new Pen(origin.Color, origin.Width);
				m_color_brush_255 = new SolidBrush(m_pen.Color);
				m_color_brush_150 = new SolidBrush(Color.FromArgb(150, m_pen.Color));
				m_color_brush_80 = new SolidBrush(Color.FromArgb(80, m_pen.Color));
				m_transform = new LineTransformDefinition(this);
				m_show_measured_points = origin.ShowMeasuredValues;
				m_drawing_style = origin.DrawingStyle;

				this.m_MarkedIntervals = new ArrayList();
			}
		}
		#endregion
	}
}
