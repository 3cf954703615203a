using System;
using System.Drawing;
using System.Xml;
using Northwoods.Go;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// One row of a ladder: the variable's name in the list body and a line to its terminal on
	/// the schema side. An empty row has no variable and shows its line only.
	/// </summary>
	public class PLCVisualVariableField : PLCVisualGroupBase, IJanusContextMenuProvider, IJanusContextMenuHandler
	{
		private PLCVisualVarList m_list;
		private PLCVisualVariableTerminal m_terminal;

		public PLCVisualVariableField(PLCVisualVarList p_list)
		{
			m_list = p_list;
			Selectable = true;
			PickableBackground = true;
			m_terminal = new PLCVisualVariableTerminal(this, Guid.Empty);
			Add(m_terminal);
		}

		public PLCVisualVariableTerminal VariableTerminal { get { return m_terminal; } }

		public PLCVisualVarList ParentList { get { return m_list; } }

		private JanusContextMenuAdapter m_adapter;

		// a row holding a variable offers the variable's menu, an empty row its own
		public JanusContextMenuAdapter Adapter
		{
			get { return m_terminal.VariableGuId != Guid.Empty ? m_terminal.Adapter : m_adapter ?? (m_adapter = new JanusContextMenuAdapter(this)); }
		}

		public void OnMenuPopUp(object sender, EventArgs e) { }

		// a new variable placed at this row (the schema's window asks for it); "create variable" is
		// the window's own command
		public void OnMenuCommand(object sender, string e)
		{
			PLCVisualSchema schema = sender as PLCVisualSchema;
			if (e == "PlaceVariable" && schema != null && !schema.SchemaLocked)
				schema.RaiseUserAction(m_terminal.UserAction(PLCUserActionType.CONTEXT_COMMAND_CREATE_VARIABLE));
		}

		protected override RectangleF ComputeBounds()
		{
			return Bounds;
		}

		// the terminal sits at the schema end of the row's line
		protected override void MoveChildren(RectangleF prevRect)
		{
			RectangleF b = Bounds;
			float size = ActualSchemaVisualAttributes.terminalIconSize;
			float x = m_list.ListSide == Side.LEFT ? b.Right - size : b.Left;
			m_terminal.Bounds = new RectangleF(x, b.Top + (b.Height - size) / 2, size, size);
			m_terminal.LayoutPort();
		}

		public override void Paint(Graphics g, GoView view)
		{
			RectangleF b = Bounds, body = m_list.VarListBodyRectangle;
			body = new RectangleF(body.X, b.Y, body.Width, b.Height);
			float y = b.Top + b.Height / 2;
			g.DrawRectangle(Pens.LightGray, body.X, body.Y, body.Width, body.Height);
			if (m_terminal.VariableGuId != Guid.Empty)
			{
				g.DrawLine(Pens.Black, m_list.ListSide == Side.LEFT ? body.Right : b.Left, y, m_list.ListSide == Side.LEFT ? b.Right : body.Left, y);
				using (StringFormat format = new StringFormat())
				{
					format.LineAlignment = StringAlignment.Center;
					format.Alignment = m_list.ListSide == Side.LEFT ? StringAlignment.Far : StringAlignment.Near;
					format.Trimming = StringTrimming.EllipsisCharacter;
					g.DrawString(m_terminal.VariableText, SystemFonts.DefaultFont, Brushes.Black, body, format);
				}
				base.Paint(g, view);
			}
		}

		public override void SaveToXML(XmlWriter p_xml_writer) { }

		public override void LoadFromXML(XmlReader reader, double fileVersion) { }
	}
}
