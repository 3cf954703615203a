/*
 * Draws a gadget's box and lays out its terminals on the schema grid, with every size a multiple
 * of the grid cell. The body rectangle, derived from the count of visible terminals, drives
 * layout, bounds, painting, hit-testing and the obstacle shape given to line routing. ParentGadget
 * binds the box to its gadget, giving each terminal its IO port and notifying registered
 * listeners. A double click and the context menu edit the gadget, and XML holds only the box GUID
 * and position.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Xml;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The box of a gadget on the schema: a rectangle with the node's name and one terminal per
	/// node terminal, inputs and parameters on its left side, outputs on its right.
	/// </summary>
	public class PLCVisualBox : PLCVisualNodeBase, IPLCVisualBox, IObstacle, IJanusContextMenuProvider, IJanusContextMenuHandler
	{
		private Gadget m_parent_gadget;
		private PLCBoxDescriptor m_descriptor;
		private Gadget.EventDelegate m_event;
		private ArrayList m_terminals = new ArrayList();

		public PLCVisualBox(Gadget p_gadget, PLCBoxDescriptor p_descriptor)
		{
			m_descriptor = p_descriptor;
			Selectable = true;
			// Terminals are added while Initializing is set. Only afterwards does ParentGadget
			// give them their IO ports, and the layout comes last, once ports and visibility are
			// known.
			Initializing = true;
			if (p_descriptor.terminals != null)
			{
				foreach (PLCTerminalDescriptor td in p_descriptor.terminals)
				{
					PLCVisualTerminal term = new PLCVisualTerminal(td);
					m_terminals.Add(term);
					Add(term);
				}
			}
			Initializing = false;
			ParentGadget = p_gadget;
			LayoutTerminals();
		}

		/// <summary>
		/// Returns Guid.Empty while no gadget is attached.
		/// </summary>
		public Guid BoxGUID { get { return m_parent_gadget != null ? m_parent_gadget.GetParentGuid() : Guid.Empty; } }

		public PLCBoxDescriptor Descriptor { get { return m_descriptor; } }

		public ICollection Ports { get { return m_terminals; } }

		/// <summary>
		/// Falls back to the descriptor's box type name when there is no gadget.
		/// </summary>
		public string BoxName { get { return m_parent_gadget != null ? m_parent_gadget.NodeName : m_descriptor.BoxTypeName; } }

		public PLCVisualPortBase getTerminalById(string id)
		{
			foreach (PLCVisualTerminal term in m_terminals)
			{
				if (term.TerminalId == id)
					return term;
			}
			return null;
		}

		private float Cell { get { return ActualSchemaVisualAttributes.SchemaGridCellSize; } }

		private int SideCount(Side side)
		{
			int n = 0;
			foreach (PLCVisualTerminal term in m_terminals)
				if (term.Side == side && term.Visible) n++;
			return n;
		}

		// the body spans a grid cell per terminal row plus a head row for the name
		public RectangleF BodyRect
		{
			get
			{
				// Example with a cell of 10: three visible left and two right terminals give 4
				// rows, so the body is 80 high unless minHeight is larger, and at least 80 wide.
				// It starts one cell right of Position, leaving that column for the left
				// terminals.
				float rows = Math.Max(Math.Max(SideCount(Side.LEFT), SideCount(Side.RIGHT)), 1) + 1;
				float width = Math.Max(m_descriptor.minWidth, 8 * Cell);
				return new RectangleF(Position.X + Cell, Position.Y, width, Math.Max(m_descriptor.minHeight, rows * 2 * Cell));
			}
		}

		public void LayoutTerminals()
		{
			RectangleF body = BodyRect;
			int left = 0, right = 0;
			// a hidden terminal (a terminal not in use) takes no row
			foreach (PLCVisualTerminal term in m_terminals)
			{
				if (!term.Visible)
					continue;
				// Rows count from 1 on each side, because row 0 is the name head. A terminal's
				// centre sits (2·row + 1) cells below the top, so the first is 3 cells down and
				// the last of n is 2n + 1 cells down, inside the 2(n + 1)-cell body.
				int row = term.Side == Side.LEFT ? ++left : ++right;
				float y = body.Top + (row * 2 + 1) * Cell;
				// Left terminals fill the cell just outside the left edge, and right ones the cell
				// just outside the right edge.
				term.Bounds = term.Side == Side.LEFT ? new RectangleF(body.Left - Cell, y - Cell / 2, Cell, Cell) : new RectangleF(body.Right, y - Cell / 2, Cell, Cell);
				term.LayoutPort();
			}
		}

		protected override RectangleF ComputeBounds()
		{
			RectangleF body = BodyRect;
			// One cell on each side takes in the terminal cells.
			body.Inflate(Cell, 0);
			return body;
		}

		public override void Paint(Graphics g, GoView view)
		{
			RectangleF body = BodyRect;
			g.FillRectangle(Brushes.White, body);
			g.DrawRectangle(Pens.Black, body.X, body.Y, body.Width, body.Height);
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				g.DrawString(BoxName, SystemFonts.DefaultFont, Brushes.Black, new RectangleF(body.X, body.Y + Cell / 2, body.Width, 2 * Cell), format);
			}
			// The base paints the terminals after the body, so they appear on top of it.
			base.Paint(g, view);
		}

		public override GoObject Pick(PointF p, bool selectableOnly)
		{
			// Terminals get the first chance; the body catches hits that miss them.
			GoObject hit = base.Pick(p, selectableOnly);
			if (hit == null && BodyRect.Contains(p))
				hit = this;
			return hit;
		}

		// A double click edits the box's parameters: the dialog of its editor plug-in, or the
		// terminal editor. An accepted edit may show or hide terminals.
		public override bool OnDoubleClick(GoInputEventArgs evt, GoView view)
		{
			PLCVisualSchema schema = view as PLCVisualSchema;
			if (m_parent_gadget == null || schema == null || schema.SchemaLocked)
				return false;
			// Only a non-null result from the node editor refreshes the terminals and marks the
			// schema changed. The double click still counts as handled; with no gadget or a locked
			// schema it is passed on.
			if (m_parent_gadget.ParentGadgetsStore.InvokeNodeEditor(m_parent_gadget) != null)
			{
				foreach (PLCVisualTerminal term in m_terminals)
				{
					// Visibility follows the engine terminal's status; terminals without an IO
					// port keep their own.
					if (term.IOPort != null)
						term.Visible = term.IOPort.Terminal.Status == RALROVO.EvaluationEngine.FBD.Terminals.TerminalStatus.Visible;
				}
				LayoutTerminals();
				ParentSchemaDocument.SchemaChanged = true;
			}
			return true;
		}

		#region context menu: the box's name

		private JanusContextMenuAdapter m_adapter;

		public JanusContextMenuAdapter Adapter
		{
			get { return m_adapter ?? (m_adapter = new JanusContextMenuAdapter(this)); }
		}

		public void OnMenuPopUp(object sender, EventArgs e) { }

		public void OnMenuCommand(object sender, string e)
		{
			PLCVisualSchema schema = sender as PLCVisualSchema;
			// Only the SetFUPLABoxName command is handled, and only on an unlocked schema.
			if (e != "SetFUPLABoxName" || m_parent_gadget == null || schema == null || schema.SchemaLocked)
				return;
			using (InputBoxForm dlg = new InputBoxForm("Box name", BoxName))
			{
				// The name is trimmed; a blank entry or a cancel leaves the name unchanged.
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && dlg.tbInput.Text.Trim() != "")
				{
					m_parent_gadget.NodeName = dlg.tbInput.Text.Trim();
					ParentSchemaDocument.SchemaChanged = true;
				}
			}
		}

		#endregion

		public void UpdateValues()
		{
			foreach (PLCVisualTerminal term in m_terminals)
				term.UpdatePortValue();
		}

		#region IPLCVisualBox

		public Gadget ParentGadget
		{
			get { return m_parent_gadget; }
			set
			{
				m_parent_gadget = value;
				// Each terminal is rebound by its id, and a null gadget clears every port.
				// Listeners are told of the new gadget, null included.
				foreach (PLCVisualTerminal term in m_terminals)
					term.IOPort = value != null ? value.GetIOPort(term.TerminalId) : null;
				if (m_event != null)
					m_event(value);
			}
		}

		public void RegisterEvent(Gadget.EventDelegate p_function)
		{
			m_event += p_function;
		}

		public void SaveToXML(XmlTextWriter p_xml_writer)
		{
			SaveToXML((XmlWriter)p_xml_writer);
		}

		public override void SaveToXML(XmlWriter p_xml_writer)
		{
			p_xml_writer.WriteStartElement("box");
			// Only the GUID and position are written; LoadFromXML reads back just x and y.
			p_xml_writer.WriteAttributeString("guid", XmlConvert.ToString(BoxGUID));
			p_xml_writer.WriteAttributeString("x", XmlConvert.ToString(Position.X));
			p_xml_writer.WriteAttributeString("y", XmlConvert.ToString(Position.Y));
			p_xml_writer.WriteEndElement();
		}

		public override void LoadFromXML(XmlReader reader, double fileVersion)
		{
			Position = new PointF(XmlConvert.ToSingle(reader.GetAttribute("x")), XmlConvert.ToSingle(reader.GetAttribute("y")));
		}

		#endregion

		#region IObstacle

		public OrthoOrientation[] GetObstacleShapeOrientation()
		{
			return new OrthoOrientation[] { OrthoOrientation.HORIZONTAL_VERTICAL };
		}

		public RectangleF[] GetObstacleShape()
		{
			// Only the body blocks routing, so the terminal cells on either side stay outside the
			// obstacle.
			return new RectangleF[] { BodyRect };
		}

		#endregion
	}
}
