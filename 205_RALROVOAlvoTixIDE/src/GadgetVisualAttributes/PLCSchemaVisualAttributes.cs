using System.Drawing;
using System.Xml.Serialization;

namespace RALROVO.AlvoTix.IDE.GadgetVisualAttributes
{
	/// <summary>
	/// Sizes and colours of a FUPLA schema (a colour scheme: saved as XML in the settings folder's
	/// *.colors files and the built-in default.colors). Sizes are in document units; printing margins
	/// in inches, for landscape (L) and portrait (P) pages. Pens and brushes are made from the
	/// colours by UpdatePens/UpdateBrushes after loading.
	/// </summary>
	public class PLCSchemaVisualAttributes
	{
		public PointF SchemaGridOrigin = new PointF(0, 0);
		public float SchemaGridCellSize = 10f;

		public float SchemaInicialWidth = 800f;
		public float MinSchemaWidth = 200f;
		public float MaxSchemaWidth = 10000f;

		public float varListInicialSize = 120f;
		public float varListMinWidth = 60f;
		public float varListMaxWidth = 400f;
		public float varListLineWidth = 1f;
		public float variableHeight = 20f;
		public float variableTerminalLineLength = 20f;
		public float terminalIconSize = 6f;
		public float JunctionPortSize = 4f;

		public float PrintingInchToLogUnitRatio = 100f;
		public float PrintingTopDecorsMarginL = 0.5f;
		public float PrintingBottomDecorsMarginL = 0.5f;
		public float PrintingLeftDecorsMarginL = 0.5f;
		public float PrintingRightDecorsMarginL = 0.5f;
		public float PrintingTopDecorsMarginP = 0.5f;
		public float PrintingBottomDecorsMarginP = 0.5f;
		public float PrintingLeftDecorsMarginP = 0.5f;
		public float PrintingRightDecorsMarginP = 0.5f;

		/// <summary>Colours as ARGB, as they are saved.</summary>
		public int JunctionPortColor = Color.Black.ToArgb();
		public int TempPortColor = Color.Red.ToArgb();

		[XmlIgnore] public Pen JunctionPortPen;
		[XmlIgnore] public Pen TempPortPen;
		[XmlIgnore] public Brush JunctionPortBrush;
		[XmlIgnore] public Brush TempPortBrush;

		/// <summary>The move handle's icon (its image didn't ship: a blank placeholder).</summary>
		[XmlIgnore] public Image objectMoveIcon = new Bitmap(16, 16);

		public PLCSchemaVisualAttributes()
		{
			UpdatePens();
			UpdateBrushes();
		}

		public void UpdatePens()
		{
			JunctionPortPen = new Pen(Color.FromArgb(JunctionPortColor));
			TempPortPen = new Pen(Color.FromArgb(TempPortColor));
		}

		public void UpdateBrushes()
		{
			JunctionPortBrush = new SolidBrush(Color.FromArgb(JunctionPortColor));
			TempPortBrush = new SolidBrush(Color.FromArgb(TempPortColor));
		}
	}
}
