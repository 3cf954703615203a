using System;
using System.Drawing;
using System.Xml;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// One variable on a ladder: its name (and address when shown) with its terminal on the
	/// schema side of the ladder.
	/// </summary>
	public class PLCVisualVariableField : PLCVisualGroupBase
	{
		private PLCVisualVarList m_list;
		private PLCVisualVariableTerminal m_terminal;

		public PLCVisualVariableField(PLCVisualVarList p_list, Guid p_variable)
		{
			m_list = p_list;
			Selectable = true;
			PickableBackground = true;
			m_terminal = new PLCVisualVariableTerminal(this, p_variable);
			Add(m_terminal);
		}

		public PLCVisualVariableTerminal VariableTerminal { get { return m_terminal; } }

		public PLCVisualVarList ParentList { get { return m_list; } }

		protected override RectangleF ComputeBounds()
		{
			return Bounds;
		}

		protected override void MoveChildren(RectangleF prevRect)
		{
			RectangleF b = Bounds;
			float size = b.Height / 2;
			float x = m_list.ListSide == Side.LEFT ? b.Right : b.Left - size;
			m_terminal.Bounds = new RectangleF(x, b.Top + b.Height / 2 - size / 2, size, size);
		}

		public override void Paint(Graphics g, GoView view)
		{
			RectangleF b = Bounds;
			g.FillRectangle(Brushes.LightYellow, b);
			g.DrawRectangle(Pens.Gray, b.X, b.Y, b.Width, b.Height);
			using (StringFormat format = new StringFormat())
			{
				format.LineAlignment = StringAlignment.Center;
				format.Alignment = m_list.ListSide == Side.LEFT ? StringAlignment.Far : StringAlignment.Near;
				g.DrawString(m_terminal.VariableText, SystemFonts.DefaultFont, Brushes.Black, b, format);
			}
			base.Paint(g, view);
		}

		public override void SaveToXML(XmlWriter p_xml_writer) { }

		public override void LoadFromXML(XmlReader reader, double fileVersion) { }
	}
}
