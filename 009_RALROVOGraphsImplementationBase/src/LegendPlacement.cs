/*
 * Holds one legend label: its value, text, position, pen and whether the text fits. The pen starts
 * out gray.
 */
using System.Drawing;

namespace RALROVO.Graphs.Implementation.Base
{
	public class LegendPlacement
	{
		public decimal Value;
		public string Text;
		public float Position;
		public Pen Pen;
        public bool TextFits;

		public LegendPlacement(string text, decimal v, float p, bool tf)
		{
			Value = v;
			Text = text;
			Position = p;
            TextFits = tf;
			Pen = new Pen(Color.Gray);
		}
	}
}
