/*
 * Draws a numeric axis whose grid lines fall on a 1-2-5 sequence of steps. The step starts from
 * m_smallest_value and is the first that spans at least m_min_pixels_between_lines pixels.
 * GetLegendsValuesAndPositionsArraylist walks from the rounded first line to the rounded last
 * line, producing label placements that share a pixel-usage array for overlap checks.
 * GetLongestLegendInPixels uses that list to size the space needed for labels.
 */
using System;
using System.Collections;
using System.Drawing;

namespace RALROVO.Graphs.Implementation.Base
{
	public class ValueAxis: Axis
	{
		public	enum AxisOrientation
		{
			Vertical, //y
			Horizontal //x
		}

		protected	AxisOrientation m_orientation;

		private bool m_show_units;

		public	bool ShowUnits
		{
			get	{return m_show_units;}
			set {m_show_units = value;}
		}

		public	string	Unit
		{
			get	{return "<?>";}
		}

		public	AxisOrientation	Orientation
		{
			get	{return m_orientation;}
			set {m_orientation = value;}
		}

		public	override float MinPixelsBetweenLines
		{
			get {return m_min_pixels_between_lines;}
			set	{m_min_pixels_between_lines = value;}
		}

		public	double SmallestValue
		{
			get {return m_smallest_value;}
		}

		/// <summary>
		/// Static, so it is shared by all ValueAxis instances, and every constructor resets it to
		/// 0.0001.
		/// </summary>
		protected	static double m_smallest_value = 0.0001;

		public	ValueAxis()
		{
			m_smallest_value = 0.0001;
			m_pixels_orientation_is_same_as_values_orientation = true;
			m_show_units = true;
		}

		/// <summary>
		/// Only values whose pixel lies strictly between m_pixel_min and m_pixel_max get a
		/// placement. Horizontal axes reserve label width plus a gap and vertical axes the label
		/// height; half that spread goes to FitTextIntoLegend.
		/// </summary>
		protected	LegendPlacement CreateLegendPlacement(Graphics g, double val, PixelUsage[] is_pixel_used)
		{
			float p = Value2PixelPosition(val);
			if (p > m_pixel_min && p < m_pixel_max)
			{
				float pixel_spread;
				SizeF ms;
				String str = MakeString(val);
				ms = g.MeasureString(str, m_font);
				if (m_orientation == AxisOrientation.Horizontal)
					pixel_spread = ms.Width + m_min_pixels_between_texts;
				else
					pixel_spread = ms.Height;
				//try to fit this measure
				bool fits = FitTextIntoLegend(p, pixel_spread/2, is_pixel_used);
				// Values beyond the range of decimal are replaced by 0, because the decimal cast
				// below would otherwise throw an OverflowException.
				if (val < -7.922816251426434E+28 || val > 7.922816251426434E+28)
					val = 0;
				return new LegendPlacement(str, (decimal)val, p, fits);
			}
			return null;
		}

		public override string MakeString(double val)
		{
			val = BaseFunctions.AdvancedRound(m_smallest_value, val);
			return val.ToString();
		}

		/// <summary>
		/// Returns the widest width among labels that fit, and the Unit text, so a value of 0 means
		/// no fitting label and an empty unit.
		/// </summary>
		public float GetLongestLegendInPixels(Graphics g)
		{
			ArrayList a = GetLegendsValuesAndPositionsArraylist(g);
			float result = 0;
			float new_spread;
			foreach (LegendPlacement item in a)
			{
				if (item.TextFits)
				{
					SizeF ms = g.MeasureString(item.Text, m_font);
					new_spread = ms.Width;
					if (new_spread > result)
						result = new_spread;
				}
			}
			new_spread = g.MeasureString(Unit, m_font).Width;
			if (new_spread > result)
				result = new_spread;
			return result;
		}

		/// <summary>
		/// Tries steps m_smallest_value × 1, 2, 5, then ×10 and repeats until one spans enough
		/// pixels. Example from 0.0001: 0.0001, 0.0002, 0.0005, 0.001, 0.002. Returns
		/// double.MaxValue when the pixel size comes back negative, int.MaxValue or infinite.
		/// </summary>
		double GetValueOfMinStepBetweenLines()
		{
			double step_bet_lines = m_smallest_value;
			int mul = 1;
			double a;
			bool exit = false;
			while (!exit)
			{
				a = Value2Pixels(step_bet_lines*mul);
				if (a < 0 ||
					a == int.MaxValue ||
					double.IsInfinity(a))
					return double.MaxValue;//couldn't find it

				if (a < m_min_pixels_between_lines)
				{
					switch (mul)
					{
						case 1:
							mul = 2;
							break;
						case 2:
							mul = 5;
							break;
						case 5:
							mul = 1;
							step_bet_lines *= 10;
							break;
					}
				}
				else
					exit = true;
			}
			return step_bet_lines * mul;
		}

		double GetValueOfNearestLine(double val)
		{
			double m = GetValueOfMinStepBetweenLines();
			return BaseFunctions.AdvancedRound(m, val);
		}

		double GetValueOfFirstLine()
		{
			return GetValueOfNearestLine(m_shown_data_min);
		}

		double GetValueOfLastLine()
		{
			return GetValueOfNearestLine(m_shown_data_max);
		}

		/// <summary>
		/// The array gets at least one slot even when PixelMax is below 0. Each value is re-rounded
		/// to the step before use so added floating-point error does not build up across
		/// iterations.
		/// </summary>
		public ArrayList GetLegendsValuesAndPositionsArraylist(Graphics g)
		{
			ArrayList result = new ArrayList();

			int size = Math.Max((int)PixelMax + 1, 1);
			PixelUsage[] is_pixel_used = new PixelUsage[size];
			InicalizePixelUsage(is_pixel_used);
			double min_dist = GetValueOfMinStepBetweenLines();
			double val = GetValueOfFirstLine();
			while (val <= GetValueOfLastLine())
			{
				val = BaseFunctions.AdvancedRound(min_dist, val);
				LegendPlacement item = CreateLegendPlacement(g, val, is_pixel_used);
				if (item != null)
					result.Add(item);
				val += min_dist;
			}
			return result;
		}

		/// <summary>
		/// Measures the Unit text and, when pixel and value orientations agree, starts its reserved
		/// span that many pixels before m_pixel_spread, otherwise at 0.
		/// </summary>
		void FitUnitsIntoLegend(Graphics g, PixelUsage[] is_pixel_used)
		{
			SizeF ms = g.MeasureString(Unit, m_font);
			float pixel_spread;
			if (m_orientation == AxisOrientation.Horizontal)
				pixel_spread = ms.Width + m_min_pixels_between_texts;
			else
				pixel_spread = ms.Height + m_min_pixels_between_texts/2;//really 2x
			int start;
			if (m_pixels_orientation_is_same_as_values_orientation)
				start = (int)(m_pixel_spread - pixel_spread);
			else
				start = 0;
			for (int i = start; (i < pixel_spread + start) && (i > 0); ++i)
				is_pixel_used.SetValue(true, i);
		}
	}

}
