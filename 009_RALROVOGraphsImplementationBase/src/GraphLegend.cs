using System.Drawing;

namespace RALROVO.Graphs.Implementation.Base
{
	/// <summary>
	/// Vykresluje legendu ke grafu
	/// </summary>
	public class GraphLegend
	{
		/// <summary>
		/// Selects the corner of the drawable area where the legend box is anchored.
		/// </summary>
		public enum Placement
		{
			LeftTop = 0,
			RightTop = 1,
			RightBottom = 2,
			LeftBottom = 3,
			/// <summary>No legend (the touchscreen's graphs).</summary>
			None = -1,
			// the IDE's (205) name
			Disabled = None
		}

		// Velikost naposledy vykreslene legendy
		private Size m_last_legend_size;

		private GraphLinesBuffer m_lines_buff;

		// Parametry legendy
		private bool m_is_enabled;
		private Placement m_placemen;
		private int m_border_distance;
		private int m_lines_distance;
		private int m_dummy_space_on_sides;
		private int m_color_rect_size;

		private Font m_font;
		private Font m_font_bold;

		private Color m_back_color;

		public Size LastLegendSize
		{
			get
			{
				return m_last_legend_size;
			}
		}

		public Placement LegendPlacement
		{
			get
			{
				return m_placemen;
			}
			set
			{
				m_placemen = value;
			}
		}

		/// <summary>
		/// Indikuje zda se bude vykreslovat legenda grafu
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return m_is_enabled;
			}
			set
			{
				m_is_enabled = value;
			}
		}

		public GraphLegend(GraphLinesBuffer lines_buff)
		{
			m_lines_buff = lines_buff;

			m_is_enabled = true;
			m_placemen = Placement.RightTop;
			m_border_distance = 8;
			m_lines_distance = 2;
			m_dummy_space_on_sides = 5;
			m_color_rect_size = 12;

			m_font = new Font("Arial", 10);
			m_font_bold = new Font("Arial", 10, FontStyle.Bold);

			m_back_color = Color.FromArgb(200, Color.White);

			m_last_legend_size = Size.Empty;
		}

		/// <summary>
		/// Vykresluje celou legendu
		/// </summary>
		/// <param name="g">Graphics objekt grafu</param>
		/// <param name="drawable_area">Oblast ve ktere se kresli</param>
		public void DrawLegend(Graphics g, Rectangle drawable_area)
		{
			// Nothing is drawn when disabled, placed nowhere, with no Graphics, with an empty area
			// or with no lines.
			if (!m_is_enabled || g == null || drawable_area.IsEmpty || m_lines_buff.LinesCount == 0 || m_placemen == Placement.None)
			{
				return;
			}

			// The size must be computed before GetLegendArea, which positions the box from
			// m_last_legend_size.
			CountLegendSize(g);
			Rectangle legend_area = GetLegendArea(g, drawable_area);

			// Vykresleni background a ramecku legendy
			g.FillRectangle(new SolidBrush(m_back_color), legend_area);
			g.DrawRectangle(Pens.Black, legend_area);

			// Vykresleni jednotlivych rovnic
			int y = legend_area.Top + m_dummy_space_on_sides;
			// Lines hidden from the legend take no row, matching the way CountLegendSize skips
			// them.
			foreach (GraphLine line in m_lines_buff)
			{
				if (line.ShowInLegend)
				{
					y += DrawLineLegend(g, line, y, legend_area);
				}
			}
		}

		/// <summary>
		/// Vraci oblast, ve ktere se vykresluje legenda
		/// </summary>
		/// <param name="g">Graphics objekt grafu</param>
		/// <param name="drawable_area">Oblast ve ktere se kresli</param>
		/// <returns>Oblast, ve ktere lze Legendu vykreslit</returns>
		public Rectangle GetLegendArea(Graphics g, Rectangle drawable_area)
		{
			// Uses the size from the last CountLegendSize; before the first draw this is
			// Size.Empty, giving a zero-sized box at the corner.
			Rectangle area = new Rectangle(new Point(0, 0), m_last_legend_size);

			switch (m_placemen)
			{
				case Placement.LeftTop:
					area.Location = new Point(drawable_area.Left + m_border_distance, drawable_area.Top + m_border_distance);
					break;

				case Placement.RightTop:
					area.Location = new Point(drawable_area.Right - m_border_distance - m_last_legend_size.Width, drawable_area.Top + m_border_distance);
					break;

				case Placement.RightBottom:
					area.Location = new Point(drawable_area.Right - m_border_distance - m_last_legend_size.Width,
											  drawable_area.Bottom - m_border_distance - m_last_legend_size.Height);
					break;

				case Placement.LeftBottom:
					area.Location = new Point(drawable_area.Left + m_border_distance, drawable_area.Bottom - m_border_distance - m_last_legend_size.Height);
					break;
			}

			return area;
		}

		/// <summary>
		/// Spočítá rozměry, jaké bude zabírat legenda
		/// </summary>
		/// <param name="g">Graphics objekt grafu</param>
		private void CountLegendSize(Graphics g)
		{
			// Each row is as tall as the taller of its text and the colour square, plus the line
			// gap. Width is the widest square, gap and text.
			m_last_legend_size = Size.Empty;
			SizeF sizef = SizeF.Empty;

			foreach (GraphLine line in m_lines_buff) // Zjistí velikost každé čáry zvlášť
			{
				if (line.ShowInLegend)
				{
					if (line.Selected)
					{
						sizef = g.MeasureString(line.Name, m_font_bold);
					}
					else
					{
						sizef = g.MeasureString(line.Name, m_font);
					}

					m_last_legend_size.Height += System.Math.Max((int)sizef.Height, m_color_rect_size) + m_lines_distance;
					m_last_legend_size.Width = System.Math.Max(m_last_legend_size.Width, m_color_rect_size + m_dummy_space_on_sides + (int)sizef.Width);
				}
			}

			// Adds padding above and below and drops the gap after the last row. For example, two
			// 16 px rows give 2*(16+2) + 10 - 2 = 44.
			m_last_legend_size.Height += 2 * m_dummy_space_on_sides - m_lines_distance;
			m_last_legend_size.Width += 2 * m_dummy_space_on_sides;
		}

		/// <summary>
		/// Zjistí v jaké řadě se nachází bod v parametru
		/// </summary>
		/// <param name="g">Graphics objekt grafu</param>
		/// <param name="drawable_area">Oblast ve ktere se kresli</param>
		/// <param name="position">bod, v jaké se má hledat čára ktera je v něm zanesená</param>
		/// <returns>Čára, která se nachází na daném bodě.</returns>
		public GraphLine GetLineAtPos(Graphics g, Rectangle drawable_area, Point position)
		{
			// Y is made relative to the top of the first row so it can be compared with the running row
			// offsets.
			position.Y = position.Y - GetLegendArea(g, drawable_area).Top - m_dummy_space_on_sides;

			SizeF sizef = SizeF.Empty;
			int top = 0;
			int height = 0;
			foreach (GraphLine line in m_lines_buff)
			{
				if (line.ShowInLegend)
				{
					if (line.Selected)
					{
						sizef = g.MeasureString(line.Name, m_font_bold);
					}
					else
					{
						sizef = g.MeasureString(line.Name, m_font);
					}
					// Row heights are measured the same way as in CountLegendSize, so hit testing
					// lines up with the computed size.
					height = System.Math.Max((int)sizef.Height, m_color_rect_size) + m_lines_distance;

					// The row's lower edge is inclusive and its upper edge exclusive. X is not
					// checked, so any point in a row's band returns that line.
					if (top < position.Y && top + height >= position.Y)
					{
						return line;
					}

					top += height;
				}
			}

			return null;
		}

		/// <summary>
		/// Vykresleni jedne rovnice v legende
		/// </summary>
		/// <param name="g">Graphics objekt</param>
		/// <param name="line">Vykreslovana rovnice</param>
		/// <param name="top">Top, kam se bude vypisovat</param>
		/// <param name="draw_rect">Oblast, ve ktere se vykresluje</param>
		/// <returns>Vyska, kterou vykreslena rovnice zabrala</returns>
		private int DrawLineLegend(Graphics g, GraphLine line, int top, Rectangle draw_rect)
		{
			// The selected line gets a more opaque square (alpha 200) and bold text. Other lines
			// use alpha 100 and regular text.
			if (line.Selected) // Vybrana rovnice se vykresli tucne
			{
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(200, line.Color)))
				{
					g.FillRectangle(brush, draw_rect.Left + m_dummy_space_on_sides, top, m_color_rect_size, m_color_rect_size);
				}
				using (Pen pen = new Pen(line.Color))
				{
					g.DrawRectangle(pen, draw_rect.Left + m_dummy_space_on_sides, top, m_color_rect_size, m_color_rect_size);
				}
				// Text is shifted up by the line gap, relative to the square.
				g.DrawString(line.Name, m_font_bold, Brushes.Black, draw_rect.Left + 2 * m_dummy_space_on_sides + m_color_rect_size, top - m_lines_distance);
			}
			else // Ostatni rovnice se vykresli pruhledneji
			{
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(100, line.Color)))
				{
					g.FillRectangle(brush, draw_rect.Left + m_dummy_space_on_sides, top, m_color_rect_size, m_color_rect_size);
				}
				using (Pen pen = new Pen(line.Color))
				{
					g.DrawRectangle(pen, draw_rect.Left + m_dummy_space_on_sides, top, m_color_rect_size, m_color_rect_size);
				}
				g.DrawString(line.Name, m_font, Brushes.Black, draw_rect.Left + 2 * m_dummy_space_on_sides + m_color_rect_size, top - m_lines_distance);
			}

			// The height is always measured with the regular font, while CountLegendSize uses the
			// bold font for a selected line.
			return System.Math.Max((int)g.MeasureString(line.Name, m_font).Height, m_color_rect_size) + m_lines_distance;
		}
	}
}
