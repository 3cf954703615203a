/*
 * Draws one terminal of a visual box as a port whose side comes from its descriptor. A left
 * terminal is an input and a right one an output, and links attach at its outer end. The
 * descriptor's name is drawn inside the box. Whenever the variable's state changes, a value read
 * from the attached IOPort's connected variable is cached in m_value. That value is drawn outside
 * the box only while port values are shown. The terminal has no decorations, and its font and
 * color are fixed.
 */
using System;
using System.Drawing;
using System.Xml;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// A terminal of a visual box: the port of one node terminal, with its name inside the box
	/// and its value (when values are shown) outside.
	/// </summary>
	public class PLCVisualTerminal : PLCVisualPort
	{
		private PLCTerminalDescriptor m_descriptor;
		private Side m_side;
		private bool m_probed;
		/// <summary>
		/// Cached text of the port value. It is empty when there is no IOPort or no connected
		/// variable, and an empty value is never drawn.
		/// </summary>
		private string m_value = "";

		public PLCVisualTerminal(PLCTerminalDescriptor p_descriptor)
		{
			m_descriptor = p_descriptor;
			m_side = p_descriptor.side;
			portTextString = p_descriptor.text;
			Visible = p_descriptor.initialTerminalVisibility;
		}

		public PLCVisualBox parentBox { get { return Parent as PLCVisualBox; } }

		public string TerminalId { get { return m_descriptor.t_id; } }

		// the gadget port of the node terminal
		public GadgetIOPort IOPort { get; set; }

		public override TerminalLogicalDirection LogicalDirection
		{
			get { return m_side == Side.LEFT ? TerminalLogicalDirection.IN : TerminalLogicalDirection.OUT; }
		}

		public override object GetPortValue()
		{
			// Without an IOPort the terminal has no value, so PaintText draws only the name.
			return IOPort != null ? IOPort.GetConnectedVariable() : null;
		}

		public override Font PortTextFont { get { return SystemFonts.DefaultFont; } }

		public override float PortTextSize { get { return PortTextFont.Size; } }

		public override Color PortTextColor { get { return Color.Black; } }

		public override Side Side { get { return m_side; } set { m_side = value; } }

		public override GoObject[] DecorationsObjects { get { return new GoObject[0]; } }

		public override PointF[] DecorationsSpots { get { return new PointF[0]; } }

		public override bool IsProbed { get { return m_probed; } set { m_probed = value; } }

		public override void VariableStateChanged(IVariableAccessor variable_accessor)
		{
			UpdatePortValue();
		}

		// links end at the terminal's outer end
		protected override void layoutPort()
		{
			// A left terminal's links meet its left edge (x = 0) and a right one's meet its right
			// edge (x = Width), both halfway down.
			endPointSpot = new PointF(m_side == Side.LEFT ? 0 : Width, Height / 2);
		}

		protected override void layoutDecorations() { }

		protected override void updateDecorationsAppearance() { }

		protected override void updatePortValue()
		{
			object value = GetPortValue();
			m_value = value != null ? value.ToString() : "";
		}

		protected override void updatePortText() { }

		// the name inside the box beside the port, the value (when shown) outside it
		protected override void PaintText(Graphics g, GoView view)
		{
			RectangleF b = Bounds;
			g.DrawLine(Pens.Black, b.Left, b.Top + b.Height / 2, b.Right, b.Top + b.Height / 2);
			using (StringFormat format = new StringFormat())
			{
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = m_side == Side.LEFT ? StringAlignment.Near : StringAlignment.Far;
				// The name box is six terminal widths wide and three heights tall, two units past
				// the terminal's inner end, and centred on the terminal's line. With Bounds (0, 0,
				// 10, 8) on the left side it is (12, -8, 60, 24), whose middle is y = 4, the
				// height of the line.
				RectangleF inside = m_side == Side.LEFT ? new RectangleF(b.Right + 2, b.Top - b.Height, 6 * b.Width, 3 * b.Height) : new RectangleF(b.Left - 6 * b.Width - 2, b.Top - b.Height, 6 * b.Width, 3 * b.Height);
				g.DrawString(portTextString, PortTextFont, Brushes.Black, inside, format);
				if (PortValuesVisible && m_value != "")
				{
					format.Alignment = m_side == Side.LEFT ? StringAlignment.Far : StringAlignment.Near;
					// The value box is eight widths wide and one height tall and ends at the
					// terminal's top. For Bounds (0, 0, 10, 8) on the left side it is (-80, -8,
					// 80, 8), so the value sits just above the line, right-aligned against the
					// terminal.
					RectangleF outside = m_side == Side.LEFT ? new RectangleF(b.Left - 8 * b.Width, b.Top - b.Height, 8 * b.Width, b.Height) : new RectangleF(b.Right, b.Top - b.Height, 8 * b.Width, b.Height);
					g.DrawString(m_value, PortTextFont, Brushes.Blue, outside, format);
				}
			}
		}
	}
}
