/*
 * Shows one schema document in an editable view and connects the gadgets store to that document.
 * The constructor builds the document and installs the custom mouse tools. The store then calls
 * the box, variable and connection methods with gadget and variable guids, which are resolved to
 * boxes, terminals and ladder fields before links are made or removed. SaveToXML writes the
 * variables, box places, ports and links inside one VisualSchema element, and LoadFromXML reads
 * them back in file order. View settings, selection, undo and the Edit/Locked mode either act on
 * the view or pass through to the document.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.GadgetVisualAttributes;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The view of one FBD schema: shows its PLCSchemaDocument, runs the editing tools and
	/// passes the gadgets store's requests on to the document. Saved as a VisualSchema element
	/// holding the boxes' places, the junction/temp ports, the links and the ladder variables.
	/// </summary>
	public class PLCVisualSchema : GoView, IPLCVisualSchema
	{
		/// <summary>
		/// The modes offered to the user; CurrentMode treats only "Edit" as editable.
		/// </summary>
		private static readonly string[] s_modes = { "Edit", "Locked" };

		private GadgetsStore m_store;
		private PLCVisualAttributes m_attributes;
		private string m_mode = "Edit";
		private string m_tool = "";
		/// <summary>
		/// Reported through CurrentToolInEffectModifiers; GetModeToolModifiers always offers none.
		/// </summary>
		private string[] m_tool_modifiers = new string[0];
		private bool m_balloon_help = true;
		private bool m_link_values_visible;
		private bool m_only_mid_labels;
		private bool m_box_bottom_values = true;
		private bool m_box_texts_editable = true;
		private bool m_show_page_borders;
		/// <summary>
		/// Set by StartZoomingTool and cleared by StopZoomingTool; read only by DoWheel.
		/// </summary>
		private bool m_zooming;

		public event SchemaUserActionDelegate UserActionEvent;

		public PLCVisualSchema(GadgetsStore p_store, PLCVisualAttributes p_attributes)
		{
			m_store = p_store;
			m_attributes = p_attributes;
			Document = new PLCSchemaDocument(p_store);
			// Created right after the document so the view's own handle layer exists before any
			// tool uses it.
			SchemaManipulatorLayer = Layers.CreateNewLayerAfter(null);
			toolContextClick = new PLCToolContextClick(this);
			// a right click picks the context menu of the object under the mouse
			MouseDownTools[MouseDownTools.IndexOf(MouseDownTools.OfType<GoToolContext>().First())] = toolContextClick;
			toolLinkModify = new PLCToolLinkModify(this);
			toolDragging = new GoToolDragging(this);
			toolRelinking = new GoToolRelinking(this);
			// Inserted at the front in this order, so link modifying, variable handling and view
			// moving take priority over the view's built-in move tools.
			MouseMoveTools.Insert(0, toolLinkModify);
			MouseMoveTools.Insert(1, new PLCToolVariableManipulations(this));
			MouseMoveTools.Insert(2, new PLCToolMoveView(this));
			DefaultTool = new PLCToolStandart(this);
			// The grid cell is taken from the document's attributes, so the document must be
			// assigned before this line.
			GridCellSize = new SizeF(SchemaDocument.ActualSchemaVisualAttributes.SchemaGridCellSize, SchemaDocument.ActualSchemaVisualAttributes.SchemaGridCellSize);
			// boxes are dragged from grid point to grid point
			Grid.SnapDrag = GoViewSnapStyle.Jump;
		}

		public PLCToolContextClick toolContextClick;
		public PLCToolLinkModify toolLinkModify;
		public GoToolDragging toolDragging;
		public GoToolRelinking toolRelinking;

		// the view's own layer for the schema resizing handles
		public GoLayer SchemaManipulatorLayer { get; private set; }

		public PLCSchemaVisualAttributes ActualSchemaVisualAttributes { get { return SchemaDocument.ActualSchemaVisualAttributes; } }

		public GoLayer BoxLayer { get { return SchemaDocument.BoxLayer; } }

		public PLCVisualVarList LeftVarList { get { return SchemaDocument.LeftVars; } }

		public PLCVisualVarList RightVarList { get { return SchemaDocument.RightVars; } }

		public RectangleF SchemaBoxesBounds { get { return SchemaDocument.SchemaBoxesBounds; } }

		public RectangleF SchemaVariablesBounds { get { return SchemaDocument.SchemaVariablesBounds; } }

		public bool SchemaLocked { get { return m_mode == "Locked"; } }

		private JanusContextMenuAdapter m_context_adapter;
		private Janus.Windows.UI.CommandBars.UIContextMenu m_context_menu;

		// the context menu of the object under the mouse (none on empty space); its commands go to
		// the object's handler
		public void SetContextMenu(IJanusContextMenuProvider p_provider)
		{
			m_context_adapter = p_provider != null ? p_provider.Adapter : null;
			Janus.Windows.UI.CommandBars.UIContextMenu menu = m_context_adapter != null ? m_context_adapter.GetActualContextMenu(this) : null;
			// With no provider or no menu, the view shows no context menu at all.
			if (menu != null && menu.CommandManager != null)
			{
				// CommandClick is subscribed only when the command manager differs from the
				// previous menu's, so a shared manager does not call OnContextCommand twice.
				if (m_context_menu == null || m_context_menu.CommandManager != menu.CommandManager)
					menu.CommandManager.CommandClick += OnContextCommand;
				// Removing before adding keeps exactly one subscription, however often this is
				// called with the same adapter.
				m_context_adapter.ContextCommandHandled -= OnContextCommandHandled;
				m_context_adapter.ContextCommandHandled += OnContextCommandHandled;
				m_context_menu = menu;
				menu.CommandManager.SetContextMenu(this, menu);
			}
			else
				ContextMenuStrip = null;
		}

		private void OnContextCommand(object sender, Janus.Windows.UI.CommandBars.CommandEventArgs e)
		{
			// Only commands belonging to the menu currently shown are forwarded, because a shared
			// command manager also reports clicks from other menus.
			if (ContextMenuStrip != null && m_context_adapter != null && m_context_menu.Commands[e.Command.Key] != null)
				m_context_adapter.OnMenuCommand(this, e.Command.Key);
		}

		private void OnContextCommandHandled(object sender, EventArgs e)
		{
			Invalidate();
		}

		public void RaiseUserActionEvent(PLCUserActionsEventArgs e)
		{
			RaiseUserAction(e);
		}

		// a print view draws without the editing decorations
		public bool IsPrinting { get; set; }

		public GadgetsStore ParentGadgetsStore { get { return m_store; } }

		public PLCSchemaDocument SchemaDocument { get { return Document as PLCSchemaDocument; } }

		private PLCSchemaPrintDocument m_print_document;

		/// <summary>
		/// Created on first use and then reused for every print request of this view.
		/// </summary>
		public ISchemaPrintDocument PrintDocument { get { return m_print_document ?? (m_print_document = new PLCSchemaPrintDocument(SchemaDocument)); } }

		public void RaiseUserAction(PLCUserActionsEventArgs e)
		{
			if (UserActionEvent != null)
				UserActionEvent(this, e);
		}

		#region boxes

		// a new box goes right of the boxes there are, at the top of the schema
		public IPLCVisualBox CreateBox(Gadget p_gadget, PLCBoxDescriptor p_descriptor)
		{
			// Example: with a cell of 10 and boxes ending at x=250, the new box goes to (280,20)
			// before grid snapping; in an empty schema the count is taken from the schema's left
			// edge.
			float cell = SchemaDocument.ActualSchemaVisualAttributes.SchemaGridCellSize;
			float x = SchemaDocument.BoxLayer.Count > 0 ? SchemaDocument.SchemaBoxesBounds.Right : SchemaDocument.SchemaBounds.Left;
			PLCVisualBox box = SchemaDocument.CreateEmptyBox(p_descriptor);
			box.ParentGadget = p_gadget;
			box.Position = SchemaDocument.AlignPointWithGrid(new PointF(x + 3 * cell, 2 * cell));
			return box;
		}

		public IPLCVisualBox CreateBox(PLCBoxDescriptor p_descriptor)
		{
			return SchemaDocument.CreateBoxAttached(p_descriptor);
		}

		public IPLCVisualBox CreateBox(Guid gadget_guid, PLCBoxDescriptor p_descriptor)
		{
			return SchemaDocument.CreateBoxAttached(gadget_guid, p_descriptor);
		}

		// a box dragged from the library panel is placed where it is dropped
		protected override void OnDragOver(System.Windows.Forms.DragEventArgs e)
		{
			// Copy is allowed only while the schema is unlocked and the dragged data carries a box
			// description; otherwise the drop is refused.
			e.Effect = !SchemaLocked && DroppedDescription(e.Data) != null ? System.Windows.Forms.DragDropEffects.Copy : System.Windows.Forms.DragDropEffects.None;
			base.OnDragOver(e);
		}

		// the library panel drags the box's description under the name of its own type, a subclass of FBDDescription
		private static RALROVO.EvaluationEngine.FBD.FBDDescription DroppedDescription(System.Windows.Forms.IDataObject data)
		{
			// Every format is checked because the format name is the description's own subclass,
			// so no single fixed name would find it.
			foreach (string format in data.GetFormats())
				if (data.GetData(format) is RALROVO.EvaluationEngine.FBD.FBDDescription description)
					return description;
			return null;
		}

		protected override void OnDragDrop(System.Windows.Forms.DragEventArgs e)
		{
			RALROVO.EvaluationEngine.FBD.FBDDescription description = DroppedDescription(e.Data);
			if (description != null && !SchemaLocked)
			{
				// The engine node and its gadget are created first; the box is placed only if the
				// gadget comes back with a PLCVisualBox.
				Gadget gadget = m_store.CreateNodeGadget(m_store.CreateEngineNode(description), true, description);
				PLCVisualBox box = gadget != null ? gadget.VisualBox as PLCVisualBox : null;
				if (box != null)
					box.Position = SchemaDocument.AlignPointWithGrid(ConvertViewToDoc(PointToClient(new Point(e.X, e.Y))));
			}
			base.OnDragDrop(e);
		}

		public void AttachBoxToEngine(IPLCVisualBox box, Guid gadget_guid)
		{
			// An unknown guid leaves the box with no parent gadget.
			Gadget gadget = m_store.GetNodeGadget(gadget_guid);
			box.ParentGadget = gadget;
			if (gadget != null)
				gadget.VisualBox = box;
		}

		public bool RemoveBox(Guid p_node_guid)
		{
			PLCVisualBox box = SchemaDocument.GetBoxByGuid(p_node_guid);
			if (box == null)
				return false;
			SchemaDocument.RemoveBox(box);
			return true;
		}

		#endregion

		#region ladder variables

		public void CreateVariables(ArrayList p_variables, Side S)
		{
			foreach (Guid guid in p_variables)
				CreateVariable(guid, S);
		}

		public void CreateVariable(Guid p_variable, Side S)
		{
			// Without an index the variable takes the list's first empty field.
			CreateVariable(VarList(S).FirstEmptyIndex(), p_variable, S);
		}

		public void CreateVariable(int p_index, Guid p_variable, Side S)
		{
			VarList(S).InsertVariable(p_index, p_variable);
		}

		public void ChangeVariable(Guid p_variable, Side S)
		{
			PLCVisualVariableTerminal term = VariableTerminal(p_variable, S);
			if (term != null)
				term.UpdatePortText();
		}

		public void RemoveVariable(int p_index, Side S)
		{
			VarList(S).RemoveVariable(p_index);
		}

		private PLCVisualVariableTerminal VariableTerminal(Guid p_variable, Side S)
		{
			PLCVisualVariableField field = VarList(S).GetVariableField(p_variable);
			return field != null ? field.VariableTerminal : null;
		}

		private PLCVisualVarList VarList(Side S)
		{
			return S == Side.LEFT ? SchemaDocument.LeftVars : SchemaDocument.RightVars;
		}

		public List<Guid> GetVariablesInSchema(bool includeLeftLadder, bool includeRightLadder)
		{
			List<Guid> result = new List<Guid>();
			if (includeLeftLadder)
				result.AddRange(SchemaDocument.LeftVars.VariableGuids);
			if (includeRightLadder)
				result.AddRange(SchemaDocument.RightVars.VariableGuids);
			return result;
		}

		public void DecrementAllVariablesCount() { }

		public void IncrementAllVariablesCount() { }

		public void ShowVariablesAddress(bool showAddress)
		{
			// ShowAddress is static, so this changes the variable labels in every schema view, not
			// only this one.
			PLCVisualVariableTerminal.ShowAddress = showAddress;
			Invalidate();
		}

		#endregion

		#region connections

		private PLCVisualPortBase TerminalPort(Guid p_gadget, string p_terminal)
		{
			PLCVisualBox box = SchemaDocument.GetBoxByGuid(p_gadget);
			// A missing box or terminal yields null, which makes Connect and Disconnect do
			// nothing.
			return box != null ? box.getTerminalById(p_terminal) : null;
		}

		private PLCVisualPortBase VariablePort(Guid p_variable, Side S)
		{
			return VariableTerminal(p_variable, S);
		}

		private void Connect(PLCVisualPortBase p1, PLCVisualPortBase p2)
		{
			// A link already present between the two ports is not created a second time.
			if (p1 != null && p2 != null && SchemaDocument.LinkManager.GetLink(p1, p2) == null)
				SchemaDocument.CreateLink(p1, p2);
		}

		private void Disconnect(PLCVisualPortBase p1, PLCVisualPortBase p2)
		{
			if (p1 != null && p2 != null)
				SchemaDocument.RemoveLink(p1, p2);
		}

		public void CreateConnection(Guid p_gadget1, string p_terminal1, Guid p_gadget2, string p_terminal2)
		{
			Connect(TerminalPort(p_gadget1, p_terminal1), TerminalPort(p_gadget2, p_terminal2));
		}

		public void CreateConnection(Guid p_gadget, string p_terminal, Guid p_variable_guid)
		{
			// Wires always run left to right: left-ladder variables are sources, box terminals sit
			// in between, and right-ladder variables are targets, so each overload picks the side
			// that matches its end.
			Connect(TerminalPort(p_gadget, p_terminal), VariablePort(p_variable_guid, Side.RIGHT));
		}

		public void CreateConnection(Guid p_variable_guid, Guid p_gadget, string p_terminal)
		{
			Connect(VariablePort(p_variable_guid, Side.LEFT), TerminalPort(p_gadget, p_terminal));
		}

		public void CreateConnection(Guid p_variable_guid1, Guid p_variable_guid2)
		{
			Connect(VariablePort(p_variable_guid1, Side.LEFT), VariablePort(p_variable_guid2, Side.RIGHT));
		}

		public void RemoveConnection(Guid p_node_guid1, string p_terminal1, Guid p_node_guid2, string p_terminal2)
		{
			Disconnect(TerminalPort(p_node_guid1, p_terminal1), TerminalPort(p_node_guid2, p_terminal2));
		}

		public void RemoveConnection(Guid p_node_guid, string p_terminal, Guid p_variable_guid)
		{
			Disconnect(TerminalPort(p_node_guid, p_terminal), VariablePort(p_variable_guid, Side.RIGHT));
		}

		public void RemoveConnection(Guid p_variable_guid, Guid p_node_guid, string p_terminal)
		{
			Disconnect(VariablePort(p_variable_guid, Side.LEFT), TerminalPort(p_node_guid, p_terminal));
		}

		public void RemoveConnection(Guid p_variable_guid1, Guid p_variable_guid2)
		{
			Disconnect(VariablePort(p_variable_guid1, Side.LEFT), VariablePort(p_variable_guid2, Side.RIGHT));
		}

		public void ClearSchema()
		{
			SchemaDocument.Clear();
		}

		public void UpdateSchemaValues()
		{
			// Each box recomputes its own values; the single Invalidate after the loop repaints
			// them all at once.
			foreach (GoObject obj in SchemaDocument.BoxLayer)
			{
				PLCVisualBox box = obj as PLCVisualBox;
				if (box != null)
					box.UpdateValues();
			}
			Invalidate();
		}

		/// <summary>
		/// Each variable is looked up on both ladders; p_value is not used, and the terminal
		/// refreshes its value itself.
		/// </summary>
		public void ShowLinkValue(Guid p_variable_guid, string p_value)
		{
			foreach (Side s in new Side[] { Side.LEFT, Side.RIGHT })
			{
				PLCVisualVariableTerminal term = VariableTerminal(p_variable_guid, s);
				if (term != null)
					term.UpdatePortValue();
			}
		}

		public void ShowLinkValue(IPLCVisualBox p_gadget, string p_terminal_name, string p_value)
		{
			PLCVisualBox box = p_gadget as PLCVisualBox;
			PLCVisualPort port = box != null ? box.getTerminalById(p_terminal_name) as PLCVisualPort : null;
			if (port != null)
				port.UpdatePortValue();
		}

		#endregion

		#region file system

		public void SaveToXML(XmlTextWriter p_xml_writer)
		{
			// The parts are written in this order, and LoadFromXML handles elements in file order,
			// so variables and boxes are loaded before the ports and links.
			p_xml_writer.WriteStartElement("VisualSchema");
			p_xml_writer.WriteAttributeString("width", XmlConvert.ToString(SchemaWidth));
			p_xml_writer.WriteAttributeString("height", XmlConvert.ToString(SchemaHeight));
			SaveVariablesToXML(p_xml_writer);
			p_xml_writer.WriteStartElement("SchemaBoxes");
			foreach (GoObject obj in SchemaDocument.BoxLayer)
			{
				PLCVisualBox box = obj as PLCVisualBox;
				if (box != null)
					box.SaveToXML((XmlWriter)p_xml_writer);
			}
			p_xml_writer.WriteEndElement();
			SavePortsToXML(p_xml_writer);
			SaveLinksToXML(p_xml_writer);
			p_xml_writer.WriteEndElement();
		}

		public void SavePortsToXML(XmlTextWriter p_xml_writer)
		{
			SchemaDocument.SavePortsToXML(p_xml_writer);
		}

		public void SaveLinksToXML(XmlTextWriter p_xml_writer)
		{
			p_xml_writer.WriteStartElement("SchemaLinks");
			foreach (IPLCVisualLinkBase link in SchemaDocument.LinksLayer)
				SchemaDocument.SaveLinkToXML(link, p_xml_writer);
			p_xml_writer.WriteEndElement();
		}

		public void SaveVariablesToXML(XmlTextWriter p_xml_writer)
		{
			p_xml_writer.WriteStartElement("SchemaVariables");
			SchemaDocument.LeftVars.SaveToXML((XmlWriter)p_xml_writer);
			SchemaDocument.RightVars.SaveToXML((XmlWriter)p_xml_writer);
			p_xml_writer.WriteEndElement();
		}

		// The boxes of the store's gadgets get their saved places; the variables, ports and links
		// follow from their own elements.
		public void LoadFromXML(XmlReader reader, double fileVersion)
		{
			// The reader may be positioned before the element; when no VisualSchema follows,
			// nothing is loaded.
			if (!reader.IsStartElement("VisualSchema") && !reader.ReadToFollowing("VisualSchema"))
				return;

			// The subtree reader keeps every read within VisualSchema, so the outer reader is not
			// moved past the end of the element.
			XmlReader sub = reader.ReadSubtree();
			sub.Read();
			do
			{
				// The size is taken only from a VisualSchema element that has a width; height is
				// then expected to be present as well.
				if (sub.IsStartElement("VisualSchema") && sub.GetAttribute("width") != null)
				{
					SchemaWidth = XmlConvert.ToInt32(sub.GetAttribute("width"));
					SchemaHeight = XmlConvert.ToInt32(sub.GetAttribute("height"));
				}
				else if (sub.IsStartElement("SchemaVariables"))
					LoadVariablesFromXML(sub);
				else if (sub.IsStartElement("box"))
					LoadBoxFromXML(sub, fileVersion);
				else if (sub.IsStartElement("tport") || sub.IsStartElement("jport"))
					SchemaDocument.LoadPortFromXML(sub);
				else if (sub.IsStartElement("link"))
					SchemaDocument.LoadLinkFromXML(sub, fileVersion);
			}
			while (sub.Read());
		}

		private void LoadBoxFromXML(XmlReader reader, double fileVersion)
		{
			// The saved guid is mapped through the store first, and a box whose gadget is not
			// found is skipped.
			Guid guid = m_store.GetCurrentGuid(XmlConvert.ToGuid(reader.GetAttribute("guid")));
			Gadget gadget = m_store.GetNodeGadget(guid);
			if (gadget == null)
				return;
			PLCVisualBox box = SchemaDocument.GetBoxByGuid(guid);
			// A gadget that has no box yet gets one, which is attached to the gadget before the
			// saved place is applied.
			if (box == null)
			{
				box = (PLCVisualBox)CreateBox(gadget, gadget.FillPLCDescriptor(gadget.NodeDescription));
				gadget.VisualBox = box;
			}
			box.LoadFromXML(reader, fileVersion);
		}

		public bool LoadPortsFromXML(XmlReader reader)
		{
			return SchemaDocument.LoadPortsFromXML(reader);
		}

		public bool LoadLinksFromXML(XmlReader reader, double fileVersion)
		{
			if (!reader.IsStartElement("SchemaLinks") && !reader.ReadToFollowing("SchemaLinks"))
				return false;
			XmlReader sub = reader.ReadSubtree();
			while (sub.Read())
			{
				if (sub.IsStartElement("link"))
					SchemaDocument.LoadLinkFromXML(sub, fileVersion);
			}
			return true;
		}

		public bool LoadVariablesFromXML(XmlReader reader)
		{
			if (!reader.IsStartElement("SchemaVariables") && !reader.ReadToFollowing("SchemaVariables"))
				return false;
			XmlReader sub = reader.ReadSubtree();
			while (sub.Read())
			{
				if (sub.IsStartElement("vars"))
					(sub.GetAttribute("side") == "LEFT" ? SchemaDocument.LeftVars : SchemaDocument.RightVars).LoadFromXML(sub, 0);
			}
			return true;
		}

		// A schema without a drawing: its boxes without a place go in a column, and the links the
		// engine holds between them are drawn.
		public void AutoLayout()
		{
			// Unplaced boxes are stacked in a column three cells right of the left ladder,
			// starting two cells down.
			float x = SchemaDocument.LeftVars.Bounds.Right + 3 * SchemaDocument.ActualSchemaVisualAttributes.SchemaGridCellSize, y = 2 * SchemaDocument.ActualSchemaVisualAttributes.SchemaGridCellSize;
			foreach (GoObject obj in SchemaDocument.BoxLayer)
			{
				PLCVisualBox box = obj as PLCVisualBox;
				// A box still at (0,0) counts as unplaced. Example: with a cell of 10, boxes 40
				// and 60 high start at y=20 and y=80.
				if (box != null && box.Position == PointF.Empty)
				{
					box.Position = SchemaDocument.AlignPointWithGrid(new PointF(x, y));
					y += box.Height + 2 * SchemaDocument.ActualSchemaVisualAttributes.SchemaGridCellSize;
				}
			}
			// Both later loops go over this copy, so objects that connecting adds to the layer are
			// not visited in this pass.
			List<GoObject> boxes = new List<GoObject>(SchemaDocument.BoxLayer);
			foreach (GoObject obj in boxes)
			{
				PLCVisualBox box = obj as PLCVisualBox;
				if (box != null && box.ParentGadget != null)
					box.ParentGadget.ConnectPorts(false, false, false);
			}
			foreach (GoObject obj in boxes)
			{
				PLCVisualBox box = obj as PLCVisualBox;
				foreach (PLCVisualTerminal term in box != null ? box.Ports : new ArrayList())
				{
					if (term.IOPort != null)
						term.IOPort.ShowLinks();
				}
			}
			// the outputs feeding right ladder variables
			for (int i = 0; i < m_store.GetVariableGadgetsSize(); i++)
			{
				VariableGadget variable = m_store.GetVariableGadget(i);
				// The sources are copied to an array so the loop keeps working even if creating a
				// connection changes the list.
				foreach (GadgetIOPort.GadgetIOPortSource source in ((VariableGadgetIOPort)variable.Port).PortSources.ToArray())
				{
					if (source.Port is GadgetIOPort)
						CreateConnection(source.Port.GetParentGuid(), source.Port.GetTerminalName(), variable.Variable.GUID);
				}
			}
		}

		public bool SchemaChanged { get { return SchemaDocument.SchemaChanged; } }

		// a tool other than the standard one runs (a drag, a link being drawn)
		public bool SchemaInteracts { get { return Tool != null && Tool != DefaultTool; } }

		public void ClearSchemaChangedFlag()
		{
			SchemaDocument.ClearSchemaChangedFlag();
		}

		public void Undo()
		{
			PLCVisualUndoManager undo = SchemaDocument.UndoManager as PLCVisualUndoManager;
			if (undo != null)
				undo.Undo();
		}

		public void Redo()
		{
			PLCVisualUndoManager undo = SchemaDocument.UndoManager as PLCVisualUndoManager;
			if (undo != null)
				undo.Redo();
		}

		public void ResetUndoManager()
		{
			PLCVisualUndoManager undo = SchemaDocument.UndoManager as PLCVisualUndoManager;
			if (undo != null)
				undo.Clear();
		}

		#endregion

		#region selection

		public void MarkBox(Guid box)
		{
			PLCVisualBox visual = SchemaDocument.GetBoxByGuid(box);
			if (visual != null)
			{
				Selection.Clear();
				Selection.Add(visual);
				// The view scrolls so the box sits a quarter of the window in from the top-left;
				// e.g. an 800-pixel width at scale 2 puts the box 100 document units from the left
				// edge.
				DocPosition = new PointF(visual.Left - ClientSize.Width / DocScale / 4, visual.Top - ClientSize.Height / DocScale / 4);
			}
		}

		public void MarkVariable(Guid variable)
		{
			// The left ladder is searched first, so a variable on both ladders is selected on the
			// left.
			PLCVisualVariableTerminal term = VariableTerminal(variable, Side.LEFT) ?? VariableTerminal(variable, Side.RIGHT);
			if (term != null)
			{
				Selection.Clear();
				Selection.Add(term);
			}
		}

		public void UnmarkAll()
		{
			Selection.Clear();
		}

		public void DeselectAll()
		{
			Selection.Clear();
		}

		#endregion

		#region view settings

		public float SchemaScale
		{
			get { return DocScale; }
			set
			{
				DocScale = value;
				// Every change of scale is reported, including those made by DoWheel and
				// FitSchemaToWindow.
				RaiseUserAction(new PLCUserActionsEventArgs(PLCUserActionType.CHANGED_SCALE, null, null));
			}
		}

		// the right edge of the right ladder
		public int SchemaWidth
		{
			get { return (int)SchemaDocument.RightVars.Right; }
			// Moves the right ladder so that its right edge lands on value; e.g. a width of 80 and
			// a value of 1000 give Left=920.
			set { SchemaDocument.RightVars.Left = value - SchemaDocument.RightVars.Width; }
		}

		// a whole number of variable rows on both ladders
		public int SchemaHeight
		{
			get { return (int)SchemaDocument.SchemaVariablesBounds.Height; }
			set
			{
				// The integer cast rounds down, e.g. 205 with a row height of 20 gives 10 rows on
				// each ladder.
				int rows = (int)(value / SchemaDocument.ActualSchemaVisualAttributes.variableHeight);
				foreach (PLCVisualVarList list in new PLCVisualVarList[] { SchemaDocument.LeftVars, SchemaDocument.RightVars })
				{
					// The list is asked to drop up to Count−rows fields, and any shortfall below
					// rows is filled with empty fields.
					list.TrimToUsedVariablesFields(list.Count - rows);
					if (list.Count < rows)
						list.AddEmptyVariablesFields(rows - list.Count);
				}
			}
		}

		public bool ScrollBarsVisible
		{
			set
			{
				ShowHorizontalScrollBar = ShowVerticalScrollBar = value ? GoViewScrollBarVisibility.Show : GoViewScrollBarVisibility.Hide;
			}
		}

		public bool BalloonHelpAllowed { get { return m_balloon_help; } set { m_balloon_help = value; } }

		public bool LinkValuesVisible
		{
			get { return m_link_values_visible; }
			// PortValuesVisible is static, so this shows or hides port values in every schema
			// view.
			set { m_link_values_visible = PLCVisualPort.PortValuesVisible = value; Invalidate(); }
		}

		public bool ShowOnlyLinksMidLabels { get { return m_only_mid_labels; } set { m_only_mid_labels = value; Invalidate(); } }

		public bool BoxBottomValuesVisible { get { return m_box_bottom_values; } set { m_box_bottom_values = value; Invalidate(); } }

		public bool BoxTextsEditable { get { return m_box_texts_editable; } set { m_box_texts_editable = value; } }

		public bool ShowPageBorders { get { return m_show_page_borders; } set { m_show_page_borders = value; Invalidate(); } }

		public void StartZoomingTool() { m_zooming = true; }

		public void StopZoomingTool() { m_zooming = false; }

		// with the zooming tool on, the wheel zooms while Ctrl is held
		public override void DoWheel(GoInputEventArgs evt)
		{
			if (m_zooming && evt.Control)
				SchemaScale = evt.Delta > 0 ? SchemaScale * 1.25f : SchemaScale / 1.25f;
			else
				base.DoWheel(evt);
		}

		public void FitSchemaToWindow()
		{
			RectangleF bounds = SchemaDocument.SchemaExtendedBounds;
			// The scale is left unchanged when the schema or the window has no size, which avoids
			// dividing by zero. Example: 1600×800 in an 800×600 window gives min(0.5,0.75)=0.5.
			if (bounds.Width > 0 && bounds.Height > 0 && ClientSize.Width > 0 && ClientSize.Height > 0)
				SchemaScale = Math.Min(ClientSize.Width / bounds.Width, ClientSize.Height / bounds.Height);
			DocPosition = bounds.Location;
		}

		public void AlignSchemaWithView()
		{
			DocPosition = SchemaDocument.SchemaExtendedBounds.Location;
		}

		public object ObjectUnderCursor
		{
			get { return PickObject(true, false, LastInput.DocPoint, false); }
		}

		#endregion

		#region modes and tools

		public string[] SchemaModes { get { return s_modes; } }

		public string[] GetModeTools(string mode)
		{
			// The empty string stands for the plain pointer tool; a locked schema offers only that
			// tool.
			return mode == "Edit" ? new string[] { "", "UnfoldTextCreatingTool", "JunctionPortCreatingTool" } : new string[] { "" };
		}

		public string[] GetModeToolModifiers(string mode, string tool)
		{
			return new string[0];
		}

		// Locked shows the schema only: nothing can be moved, linked or deleted.
		public string CurrentMode
		{
			get { return m_mode; }
			set
			{
				m_mode = value;
				bool edit = value == "Edit";
				// Any value but "Edit" turns off every editing permission, and switching modes
				// always drops back to the plain tool.
				AllowMove = AllowLink = AllowDelete = AllowInsert = AllowReshape = AllowResize = AllowEdit = AllowCopy = edit;
				m_tool = "";
			}
		}

		public string CurrentTool { get { return m_tool; } set { m_tool = value; } }

		public string CurrentToolInEffect { get { return m_tool; } }

		public string[] CurrentToolInEffectModifiers { get { return m_tool_modifiers; } set { m_tool_modifiers = value; } }

		#endregion
	}
}
