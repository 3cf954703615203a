/*
 * Describes a labelled time span, kept as DateTime tick counts, with a color; setting Color also
 * rebuilds Brush as that color at alpha 50, so the brush always follows the last color set.
 */
using System;
using System.Drawing;

namespace RALROVO.Graphs.Implementation.Base
{
	public class MarkedInterval
	{
		private long m_begin;
		private long m_end;
		private string m_text;
		private Color m_color;
		private SolidBrush m_Brush;

		public string Text
		{
			get
			{
				return this.m_text;
			}

			set
			{
				this.m_text = value;
			}
		}

		public long Begin
		{
			get
			{
				return this.m_begin;
			}

			set
			{
				this.m_begin = value;
			}
		}

		public long End
		{
			get
			{
				return this.m_end;
			}

			set
			{
				this.m_end = value;
			}
		}

		public Color Color
		{
			get
			{
				return this.m_color;
			}

			set
			{
				this.m_color = value;
				this.m_Brush = new SolidBrush(Color.FromArgb(50,value));
			}
		}

		public Brush Brush
		{
			get
			{
				return this.m_Brush;
			}
		}

		public MarkedInterval(string text, DateTime begin, DateTime end, Color color)
		{
			this.m_begin = begin.Ticks;
			this.m_end = end.Ticks;
			this.m_text = text;
			Color = color;
		}

		public bool IsInsideInterval( long time )
		{
			// Both ends are inclusive: with begin 10 and end 20, times 10 and 20 match and 21 does
			// not; a begin above the end matches nothing.
			return !( this.m_begin > time || this.m_end < time );
		}
	}
}
