using System.Collections;
using System.Drawing;

namespace RALROVO.Graphs.Implementation.Base
{
	/// <summary>
	/// Buffer ke grafum
	/// </summary>
	public class GraphLinesBuffer
	{
		// Predefinovane barvy pro grafy
		static Color[] m_default_colors;
		/// <summary>
		/// Static constructor fills the shared colour palette once, before any buffer is used.
		/// </summary>
		static GraphLinesBuffer()
		{
			SetDefaultColors();
		}

		// Buffer s cary vykreslenymi v grafu
		private ArrayList m_lines;

		// Horizontalni osa Grafu
		private Axis m_x_axis;
		// Vertikalni osa Grafu
		private Axis m_y_axis;

		private GraphLine.GraphLineDrawingStyle m_default_line_draswing_style;
		private bool m_default_show_measured_points;

		public int LinesCount
		{
			get
			{
				return m_lines.Count;
			}
		}

		public GraphLine.GraphLineDrawingStyle DefaultLineDrawingStyle
		{
			get
			{
				return m_default_line_draswing_style;
			} 
			set
			{
				m_default_line_draswing_style = value;
			}
		}

		public bool DefaultShowMeasuredValues
		{
			get
			{
				return m_default_show_measured_points;
			}
			set
			{
				m_default_show_measured_points = value;
			}
		}

		public int Count
		{
			get { return m_lines.Count; }
		}
		
		public static Color[] DefaultColors
		{
			get
			{
				return m_default_colors;
			}
		}

		/// <summary>
		/// Konstruktor grafoveho bufferu
		/// </summary>
		/// <param name="x_axis">Horizontalni osa grafu</param>
		/// <param name="y_axis">Vertikalni osa grafu</param>
		public GraphLinesBuffer(Axis x_axis, Axis y_axis)
		{
			m_lines = new ArrayList();
			m_x_axis = x_axis;
			m_y_axis = y_axis;

			m_default_line_draswing_style = GraphLine.GraphLineDrawingStyle.Spline;
			m_default_show_measured_points = true;
		}
		
		/// <summary>
		/// Indexer grafoveho bufferu - vraci GraphLine na danem indexu
		/// </summary>
		public GraphLine this[int index]
		{
			get
			{
				// Only the upper bound is checked, so a negative index reaches ArrayList and
				// throws.
				if (index < m_lines.Count)
					return m_lines[index] as GraphLine;
				else
					return null;
			}
			set
			{
				// Writes past the end are ignored silently rather than appending.
				if (index < m_lines.Count)
					m_lines[index] = value;
			}
		}

		/// <summary>
		/// Prida dalsi graf (GraphLine) do grafoveho bufferu.
		/// Barva linky je vybrana ze seznamu default_colors
		/// </summary>
		/// <returns>Vraci prave zalozeny graf.</returns>
		public GraphLine AddLine()
		{
			GraphLine new_line = new GraphLine(m_x_axis, m_y_axis);
			return AddLine(new_line);
		}

		/// <summary>
		/// Prida dalsi graf (GraphLine) do grafoveho bufferu.
		/// Barva linky je vybrana ze seznamu default_colors
		/// </summary>
		/// <returns>Vraci prave zalozeny graf.</returns>
		public GraphLine AddLine(GraphLine gl)
		{
			// Every added line gets the buffer's default colour and point setting, overwriting
			// whatever the caller set on it.
			gl.ShowMeasuredValues = m_default_show_measured_points;
			gl.Color = GetFirstUnusedDefaultColor();
			m_lines.Add(gl);

			return gl;
		}
		
		/// <summary>
		/// Smaze graf z bufferu
		/// </summary>
		/// <param name="gl">Graf k vymazani.</param>
		public void DeleteLine(GraphLine gl)
		{
			// ArrayList.Remove does nothing when the line is not in the list.
			if (gl != null)
				m_lines.Remove(gl);
		}
		
		/// <summary>
		/// Smaze graf z bufferu
		/// </summary>
		/// <param name="index">Index grafu k vymazani.</param>
		public void DeleteLine(int index)
		{
			// Out-of-range indexes are ignored instead of throwing.
			if (index >= 0 && index < m_lines.Count)
				m_lines.RemoveAt(index);
		}

		/// <summary>
		/// Smaze vsechny grafy
		/// </summary>
		public void ClearAllLines()
		{
			m_lines.Clear();
		}
		
		/// <summary>
		/// Vraci index daneho grafu
		/// </summary>
		/// <param name="gl">Graf</param>
		/// <returns>Vraci index zadaneho grafu.</returns>
		public int GetLineIndex(GraphLine gl)
		{
			if (gl == null)
				return -1;
			return m_lines.IndexOf(gl);
		}
		
		/// <summary>
		/// Zkontroluje zda graf neobsahije data
		/// </summary>
		/// <returns>Vraci true nebo false podle toho zda jsou v grafu nejaka data</returns>
		public bool IsEmpty()
		{
			foreach (GraphLine gl in m_lines)
			{
				// Null entries are skipped. The buffer counts as empty unless some line holds at
				// least one value.
				if (gl != null && gl.DataBuffer.Count > 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Naplni predefinovane barvy
		/// </summary>
		private static void SetDefaultColors()
		{
			m_default_colors = new Color[16];
			m_default_colors[0] = Color.Blue;
			m_default_colors[1] = Color.Red;
			m_default_colors[2] = Color.Green;
			m_default_colors[3] = Color.Magenta;
			m_default_colors[4] = Color.DarkOrange;
			m_default_colors[5] = Color.CadetBlue;
			m_default_colors[6] = Color.MidnightBlue;
			m_default_colors[7] = Color.DarkGoldenrod;
			m_default_colors[8] = Color.Firebrick;
			m_default_colors[9] = Color.DimGray;
			m_default_colors[10] = Color.DarkGreen;
			m_default_colors[11] = Color.Brown;
			m_default_colors[12] = Color.BurlyWood;
			m_default_colors[13] = Color.ForestGreen;
			m_default_colors[14] = Color.Gray;
			m_default_colors[15] = Color.Turquoise;
		}

		/// <summary>
		/// Vybere prvni barvu ze seznamu m_default_colors, kterou dosud nikdo nepouzil
		/// </summary>
		/// <returns>Vraci prvni volnou predefinovanou barvu, pokud taková neexistuje pak je vracena cerna.</returns>
		private Color GetFirstUnusedDefaultColor()
		{
			// Colours are tried in palette order, so a freed colour is reused before later ones.
			// Each check scans all lines, which is O(16*n).
			for (int i = 0; i < m_default_colors.Length; i++)
			{
				bool first_use = true;
				foreach (GraphLine gl in m_lines)
				{
					if (gl.Color == m_default_colors[i])
						first_use = false;
				}
				if (first_use)
					return m_default_colors[i];
				}
			// Once all 16 palette colours are in use, every further line gets black.
			return Color.Black; // kdyby zadna nevyhovovala tak vratim cernou
		}

		/// <summary>
		/// Vraci enumerator nad indexovanym polem m_lines, ktery obsauje grafy, ktere jsou v grafu.
		/// </summary>
		/// <returns>Vraci enumerator nad indexovanym polem m_lines, ktery obsauje grafy, ktere jsou v grafu.</returns>
		public IEnumerator GetEnumerator()
		{
			// Enables foreach over the lines, as the legend does; entries are GraphLine objects.
			return m_lines.GetEnumerator();
		}
	}
}
