/*
 * Keeps the editor-side model of one function-block schema, tied to that schema's own expression
 * list inside the Evaluation engine. The model holds node gadgets that wrap engine FunctionNodes,
 * variable gadgets for free variables, and variable accessors for ladder variables. New nodes are
 * registered in the engine through CreateEngineNode and then wrapped by CreateNodeGadget. Loading
 * runs the other way: FillGadgets scans the expression list and the nodes feeding it to rebuild
 * gadgets, and FillEngine writes gadgets back as expressions. The recursive scans share the
 * m_checked_nodes visited set, so a scan started inside another one must save and restore it.
 * GUIDs changed by an import are translated through an old-to-new map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.AlvoTix.IDE.Gadgets;
using RALROVO.AlvoTix.IDE.Automation;
using RALROVO.AlvoTix.IDE.FUPLA;
using RALROVO.JalmeDor.SCADA.Runtime.Shared;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	// the runtime's Auxiliary (XML and type helpers), not the IDE's Auxiliary namespace
	using Auxiliary = RALROVO.JalmeDor.SCADA.Runtime.Shared.Auxiliary;
	/// <summary>
	/// Implements Gadgets storing feature.
	/// </summary>
	public class GadgetsStore : IEnumerable
	{
		/// <summary>
		/// Node gadgets in insertion order; GetNodeGadget(int) and the enumerator expose these
		/// indices, and RemoveNodeGadgets(true) keeps removing index 0.
		/// </summary>
		private ArrayList m_node_gadgets;
		/// <summary>
		/// Gadgets for variables not owned by a node gadget, such as binding targets found while
		/// scanning; entries whose engine variable is gone are dropped by CleanVariables.
		/// </summary>
		private ArrayList m_variable_gadgets;
		/// <summary>
		/// Variable accessors for ladder variables, unique by GUID, since AddVariableAccessor
		/// refuses duplicates and Guid.Empty.
		/// </summary>
		private ArrayList m_variable_accessors;

		private IIDEAutomation m_ide_automation;
		
		private IPLCVisualSchema m_visual_document;
		
		private Evaluation m_engine;

		private FUPLASchema m_parent_schema;

		/// <summary>
		/// When true, removal, connect, disconnect and node-editor calls return without doing
		/// anything.
		/// </summary>
		private bool m_ignore_user_actions;
		/// <summary>
		/// Default for the p_force argument of the short overloads; it also decides whether new
		/// gadgets call SetInEnginePresence and whether removal drops the node's expression item.
		/// </summary>
		private bool m_force_mode;

		/// <summary>
		/// Visited set shared by the recursive scans; each top-level scan clears it first, so a
		/// scan nested in another must save and restore it.
		/// </summary>
		private ArrayList m_checked_nodes;

		private ArrayList m_clipboard;
		
		/// <summary>
		/// Maps an imported (old) GUID to its current GUID; GetCurrentGuid reads it forward and
		/// GetFormerGuid backward.
		/// </summary>
		private Hashtable m_guids;

		/// <summary>
		/// Set by structural edits; FillEngine wipes and regenerates the expression list only when
		/// this is true and a visual document exists.
		/// </summary>
		private bool m_changed;

		/// <summary>
		/// GUIDs of node gadgets removed since the last ClearDeletedNodesCache; scans skip these
		/// nodes so stale engine links do not turn a deleted node back into a gadget.
		/// </summary>
		private List<Guid> m_currently_deleted_nodes;
		
		/// <summary>
		/// Records node variables created or removed since the last SetChanged(false), so
		/// RestoreEngineChanges can restore them in the engine.
		/// </summary>
		private NodeVariablesManipulation m_node_variables_manipulation;

		public IIDEAutomation IDEAutomation
		{
			get
			{
				return m_ide_automation;
			}
			set
			{
				// Goes through SetIDEAutomation so the parent editor gets the same automation
				// object.
				SetIDEAutomation(value);
			}
		}

		public IPLCVisualSchema VisualDocument
		{
			get
			{
				return m_visual_document;
			}
			set
			{
				m_visual_document = value;
			}
		}

		public Evaluation Engine
		{
			get
			{
				return m_engine;
			}
			set
			{
				m_engine = value;
			}
		}

		public FUPLASchema FUPLASchema
		{
			get
			{
				return m_parent_schema;
			}
		}

		public bool ForceMode
		{
			get
			{
				return m_force_mode;
			}
			set
			{
				m_force_mode = value;
			}
		}

		/// <summary>
		/// Creates empty gadget, accessor and GUID-map collections; the node-variable recorder is
		/// bound to the engine given here, and setting Engine later does not rebuild it.
		/// </summary>
		public GadgetsStore(FUPLASchema p_parent_schema, IIDEAutomation p_ide_automation, Evaluation p_evalution) : base()
		{
			m_ide_automation = p_ide_automation;
			m_visual_document = null;
			m_parent_schema = p_parent_schema;
			m_node_gadgets = new ArrayList();
			m_variable_gadgets = new ArrayList();
			m_variable_accessors = new ArrayList();
			
			m_force_mode = false;
			
			m_checked_nodes = new ArrayList();

			m_clipboard = new ArrayList();

			m_engine = p_evalution;

			m_guids = new Hashtable();

			m_changed = false;

			m_currently_deleted_nodes = new List<Guid>();
			
			m_node_variables_manipulation = new NodeVariablesManipulation(m_engine);
		}

		/// <summary>
		/// Leaves schema, automation and engine null; methods that dereference the schema or engine
		/// need those set first, and the schema cannot be set afterwards.
		/// </summary>
		public GadgetsStore() : this(null, null, null)
		{
		}

		/// <summary>
		/// Marking clean also forgets the recorded node-variable changes, after which
		/// RestoreEngineChanges has nothing to restore.
		/// </summary>
		internal void SetChanged(bool how)
		{
			m_changed = how;
			
			if(!how)
			{
				m_node_variables_manipulation.Clear();
			}
		}

		/// <summary>
		/// Also forwards the object to the parent editor when the schema has one.
		/// </summary>
		private void SetIDEAutomation(IIDEAutomation ide_automation)
		{
			m_ide_automation = ide_automation;

			if ((m_parent_schema != null) && (m_parent_schema.ParentEditor != null))
			{
				m_parent_schema.ParentEditor.IDEAutomation = m_ide_automation;
			}
		}

		/// <summary>
		/// Creates a fresh node from the description, with Guid.Empty passed to CreateInstance, and
		/// registers it under a name taken from the help keyword.
		/// </summary>
		public FunctionNode CreateEngineNode(FBDDescription p_description)
		{
			return CreateEngineNode(p_description, p_description.CreateInstance(Guid.Empty), true, true);
		}

		/// <summary>
		/// Registers a node in the engine in a fixed order: optional base name from HelpKeyword,
		/// uniqueness suffix, variable prefix from the schema path, variable registration, and a
		/// Created record for a later restore. Returns null and does nothing when the engine,
		/// description or node is missing.
		/// </summary>
		public FunctionNode CreateEngineNode(FBDDescription p_description, FunctionNode p_node, bool p_activate, bool p_change_name)
		{
			if ((m_engine != null) && (p_description != null) && (p_node != null))
			{
				FunctionNode new_node = p_node;

				if (p_change_name)
				{
					// The base name is the text after the last backslash, so keyword "Lib\Timer"
					// gives "Timer"; when there is no backslash (-1), it sits at position 0, or it
					// is the last character, the whole keyword is used.
					int last_pos = p_description.HelpKeyword.LastIndexOf('\\');

					new_node.NodeName = p_description.HelpKeyword.Substring((last_pos > 0) && (last_pos < p_description.HelpKeyword.Length - 1) ? last_pos + 1 : 0);
				}

				// Runs even when p_change_name is false, so pasted or cloned nodes also get a
				// suffix when their name is already taken.
				new_node.NodeName = GetOrderedNodeName(new_node);

				// Schema full name with dots trimmed from both ends, e.g. ".Main.Sub." becomes
				// "Main.Sub".
				new_node.VariableNamePrefix = m_parent_schema.PrefixFullName.Trim('.');

				m_engine.Variables.RegisterNodeVariables(new_node);

				m_node_variables_manipulation.StoreNodeVariables(p_node.GUID, NodeVariablesManipulation.NodeStatus.Created);

				return new_node;
			}

			return null;
		}

		/// <summary>
		/// Short form: records undo, uses the current force mode and marks the gadget as not
		/// indirect.
		/// </summary>
		public Gadget CreateNodeGadget(FunctionNode p_node, bool p_also_visual, FBDDescription p_description)
		{
			return CreateNodeGadget(p_node, p_also_visual, p_description, true, m_force_mode, false);
		}

		/// <summary>
		/// Wraps an engine node in a Gadget and stores it; binding nodes never get node gadgets,
		/// because scans represent them through a variable gadget for their dst variable.
		/// </summary>
		public Gadget CreateNodeGadget(FunctionNode p_node, bool p_also_visual, FBDDescription p_description, bool p_save_undo, bool p_force, bool got_indirectly)
		{
			if (p_node is VariableBindingNode)
			{
				return null;
			}

			if (p_node != null && p_node.GetType() != typeof(VariableBindingNode))
			{
				Gadget gadget = new Gadget(p_node, this, p_description, got_indirectly);

				AddNodeGadget(gadget);

				// The visual box is built only on request and only while a visual document is
				// attached; the terminal layout comes from FillPLCDescriptor.
				if (p_also_visual && (m_visual_document != null) && (gadget != null))
				{
					PLCBoxDescriptor box_descriptor = new PLCBoxDescriptor(p_description);
					
					FillPLCDescriptor(p_node, box_descriptor, p_description);				
					
					gadget.VisualBox = m_visual_document.CreateBox(gadget, box_descriptor);
				}

				// In force mode the gadget places itself in the engine right away.
				if (p_force && gadget != null)
				{
					gadget.SetInEnginePresence();
				}

				return gadget;
			}

			return null;
		}

		/// <summary>
		/// A gadget already in the list is refused with false; a successful add marks the store
		/// changed.
		/// </summary>
		public bool AddNodeGadget(Gadget p_gadget)
		{
			if (!m_node_gadgets.Contains(p_gadget))
			{
				m_node_gadgets.Add(p_gadget);

				SetChanged(true);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Removal through a gadget reference records undo; removal by GUID does not.
		/// </summary>
		public void RemoveNodeGadget(Gadget p_gadget)
		{
			RemoveNodeGadget(p_gadget, true);
		}

		public void RemoveNodeGadget(Guid node_guid)
		{
			// GetNodeGadget may rebuild a gadget from the engine before removing it; a null result
			// fails the Contains check and nothing happens.
			RemoveNodeGadget(GetNodeGadget(node_guid), false);
		}

		/// <summary>
		/// Removal runs in this order: expression removal in force mode, port disconnection,
		/// removal of every other gadget's links to this one, list removal, a Removed record,
		/// engine notification and the deleted mark. The deleted mark keeps later scans from
		/// recreating the gadget.
		/// </summary>
		public void RemoveNodeGadget(Gadget p_gadget, bool p_save_undo)
		{
			if (!m_ignore_user_actions)
			{
				if (m_node_gadgets.Contains(p_gadget))
				{
					if (!CanRemoveNodeGadget(p_gadget))
					{
						MessageBox.Show(string.Format("Cannot remove node gadget {0} [{1}]", p_gadget.NodeName, p_gadget.Node.GUID.ToString()));
					}
					
					if (m_force_mode)
					{
						RemoveExpressionItem(p_gadget.Node);
					}
					
					p_gadget.DisconnectPorts();
					
					RemoveGadgetConnections(p_gadget, m_force_mode, false, true);
					
					m_node_gadgets.Remove(p_gadget);

					m_node_variables_manipulation.StoreNodeVariables(p_gadget.Node.GUID, NodeVariablesManipulation.NodeStatus.Removed);

					m_engine.NodeDeleted(p_gadget.Node);

					m_currently_deleted_nodes.Add(p_gadget.Node.GUID);
					
					SetChanged(true);

					// Variables that went away with the node are also cleaned out of the project's
					// variables history window.
					MDIForms.VariablesEditor.CleanupVariablesInHistoryWindow(m_parent_schema.Project, m_ide_automation);
				}	
			}
		}

		/// <summary>
		/// Removal is allowed only when no access GUID of the node's variables is referenced
		/// elsewhere in the project; with no gadget or no engine the answer is true.
		/// </summary>
		public bool CanRemoveNodeGadget(Gadget gadget)
		{
			if ((gadget != null) && (m_engine != null))
			{
				Dictionary<Guid, int> item_variables = new Dictionary<Guid, int>();

				foreach (DictionaryEntry entry in m_engine.Variables)
				{
					VariableItem variable_item = entry.Value as VariableItem;

					if (variable_item.ParentNode == gadget.Node)
					{
						item_variables.Add(variable_item.AccessGUID, 0);
					}
				}

				// GetVariablesReferences returns a count, and any positive count blocks removal.
				if (m_parent_schema.Project.FUPLA.GetVariablesReferences(true, item_variables) > 0)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True only when every node gadget passes CanRemoveNodeGadget; an empty store gives true.
		/// </summary>
		public bool CanClearNodeGadgets()
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if (!CanRemoveNodeGadget(gadget))
				{
					return false;
				}
			}

			return true;
		}

		public Gadget CreateGadgetFromDescriptor(PLCBoxDescriptor p_descriptor)
		{
			return CreateGadgetCopy(p_descriptor, null);
		}

		/// <summary>
		/// With a source gadget, its node is cloned (Guid.Empty passed to VirtualClone) and keeps
		/// the source name and indirect flag, and no name is taken from the help keyword. Without
		/// one, a new node comes from the descriptor's description. Neither path builds a visual
		/// box.
		/// </summary>
		public Gadget CreateGadgetCopy(PLCBoxDescriptor p_descriptor, Gadget p_source_gadget)
		{
			if ((p_descriptor != null) && (p_descriptor.desc != null))
			{
				Gadget created_gadget = null;

				if ((p_source_gadget != null) && (p_source_gadget.Node != null))
				{
					FunctionNode node_clone = p_source_gadget.Node.VirtualClone(Guid.Empty);
					node_clone.NodeName = p_source_gadget.Node.NodeName;
					created_gadget = CreateNodeGadget(CreateEngineNode(p_descriptor.desc, node_clone, false, false), false, p_descriptor.desc, true, m_force_mode, p_source_gadget.IsIndirect);
				}
				else
				{
					created_gadget = CreateNodeGadget(CreateEngineNode(p_descriptor.desc), false, p_descriptor.desc, true, m_force_mode, false);
				}

				return created_gadget;
			}

			return null;
		}

		public Gadget GetNodeGadget(int p_index)
		{
			// An index past the end gives null.
			if (p_index < m_node_gadgets.Count)
			{
				return m_node_gadgets[p_index] as Gadget;
			}

			return null;
		}

		/// <summary>
		/// Plain lookup by node GUID in the gadget list, without the engine fallback of
		/// GetNodeGadget.
		/// </summary>
		internal Gadget GetNodeGadgetOnly(Guid p_guid)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if ((gadget.Node != null) && (gadget.Node.GUID == p_guid))
				{
					return gadget;
				}
			}

			return null;
		}

		public Gadget GetNodeGadget(string p_guid)
		{
			// new Guid(string) throws on text that is not in GUID form.
			return GetNodeGadget(new Guid(p_guid));
		}

		/// <summary>
		/// Lookup in three steps: the gadget list; then a rescan of this schema's expression list
		/// for that node only, with indirect links ignored; then a search of the engine variables
		/// for an owning node, which gets a gadget without a visual box. Guid.Empty gives null.
		/// </summary>
		public Gadget GetNodeGadget(Guid p_guid)
		{

			if (p_guid != Guid.Empty)
			{
				Gadget gadget = GetNodeGadgetOnly(p_guid);

				if (gadget == null)
				{
					RetreiveNodes(m_engine, false, false, true, p_guid);

					gadget = GetNodeGadgetOnly(p_guid);

					if (gadget == null)
					{
						FunctionNode node = FUPLA.NodesAccess.FunctionNodesAccess.GetNodeFromVariables(p_guid, m_engine);					

						if (node != null && m_ide_automation != null)
						{
							gadget = CreateNodeGadget(node, false, m_ide_automation.BoxPlugins.GetNodeDescription(node));
						}						
					}
				}

				return gadget;
			}

			return null;
		}

		/// <summary>
		/// With p_force each gadget goes through the full RemoveNodeGadget without undo, always
		/// taking index 0 as the list shrinks; without it the list is only emptied and the engine
		/// is left untouched.
		/// </summary>
		public void RemoveNodeGadgets(bool p_force)
		{
			if (p_force)
			{
				while (m_node_gadgets.Count > 0)
				{
					RemoveNodeGadget(m_node_gadgets[0] as Gadget, false);
				}
			}

			m_node_gadgets.Clear();
		}

		/// <summary>
		/// Empties the chosen lists without touching connections or the engine.
		/// </summary>
		public void ClearGadgets(bool node_gadgets, bool variable_gadgets)
		{
			if (node_gadgets)
			{
				m_node_gadgets.Clear();
			}

			if (variable_gadgets)
			{
				m_variable_gadgets.Clear();
			}
		}

		/// <summary>
		/// Appends the smallest free numeric suffix when the name is taken: with "Add" and "Add_1"
		/// present, j stops at 2 and the result is "Add_2". A null node gives an empty string.
		/// </summary>
		public string GetOrderedNodeName(FunctionNode node)
		{
			if (node != null)
			{
				if (NodeNameExists(node.NodeName))
				{
					int j = 1;

					for (; (j <= Int32.MaxValue) && (NodeNameExists(node.NodeName + "_" + j.ToString())); j++)
					{
					}

					return node.NodeName + "_" + j.ToString();
				}
				else
				{
					return node.NodeName;
				}
			}

			return "";
		}

		/// <summary>
		/// Exact, case-sensitive comparison over node gadgets only; variable gadgets and accessors
		/// are not checked.
		/// </summary>
		public bool NodeNameExists(string name)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if (gadget.Node.NodeName == name)
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Port of a node gadget's terminal, or null when no gadget has this node GUID; unlike
		/// GetNodeGadget it does not rebuild missing gadgets.
		/// </summary>
		public IGadgetIOPort GetPort(Guid p_guid, string p_term_name)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if ((gadget != null) && (gadget.Node != null) && (gadget.Node.GUID == p_guid))
				{
					return gadget.GetIOPort(p_term_name);
				}
			}

			return null;
		}

		/// <summary>
		/// Port of a variable gadget; an unknown GUID is translated through the import map and
		/// tried again, and GetVariableGadget may create the gadget on the spot.
		/// </summary>
		public IGadgetIOPort GetPort(Guid p_guid)
		{
			VariableGadget variable = GetVariableGadget(p_guid);

			if (variable == null)
			{
				variable = GetVariableGadget(GetCurrentGuid(p_guid));
			}
			
			if (variable != null)
			{
				return variable.Port;
			}

			return null;
		}

		/// <summary>
		/// Matches by node object, not by GUID.
		/// </summary>
		public IGadgetIOPort FindPort(FunctionNode p_node, Terminal p_terminal)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if ((gadget != null) && (gadget.Node == p_node))
				{
					return gadget.GetIOPort(p_terminal);
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the port feeding a terminal. For a variable owned by a node, it is the owning
		/// gadget's port connected to that variable; for a free variable, it is the variable
		/// gadget's port, but only when that port wraps the same variable object.
		/// </summary>
		public IGadgetIOPort FindTerminalSourcePort(Terminal p_terminal)
		{
			if ((p_terminal != null) && (p_terminal.AttachedVariable != null) && (p_terminal.AttachedVariable.ParentNode != null))
			{
				foreach (Gadget gadget in m_node_gadgets)
				{
					if ((gadget != null) && (gadget.Node == p_terminal.AttachedVariable.ParentNode))
					{
						return gadget.GetIOPortConnectedTo(p_terminal.AttachedVariable);
					}
				}
			}

			if ((p_terminal != null) && (p_terminal.AttachedVariable != null) && (p_terminal.AttachedVariable.ParentNode == null))
			{
				VariableGadget variable = GetVariableGadget(p_terminal.AttachedVariable.GUID);

				if ((variable != null) && (variable.Port.GetOwnVariable() == p_terminal.AttachedVariable))
				{
					return variable.Port;
				}
			}

			return null;
		}

		public bool IsAnythingConnectedTo(IGadgetIOPort p_port)
		{
			return IsAnythingConnectedTo(p_port, false, null);
		}

		/// <summary>
		/// With notToSelf, links from selfGadget are ignored; the exclusion applies to node gadgets
		/// only, so a variable gadget's link always counts.
		/// </summary>
		public bool IsAnythingConnectedTo(IGadgetIOPort p_port, bool notToSelf, Gadget selfGadget)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if ((gadget != null) && (gadget.IsPortConnected(p_port)))
				{
					if (!notToSelf || (notToSelf && (selfGadget != gadget)))
					{
						return true;
					}
				}
			}

			foreach (VariableGadget variable in m_variable_gadgets)
			{
				if ((variable != null) && (variable.IsPortConnected(p_port)))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True when the variable's port has outgoing links or any gadget links to it; an unknown
		/// variable gives false.
		/// </summary>
		public bool IsVariableConnected(Guid p_guid)
		{
			VariableGadget variable = GetVariableGadget(p_guid);

			if (variable != null)
			{
				if (variable.Port.IsAnythingConnected() || IsAnythingConnectedTo(variable.Port))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Searches stored variable gadgets only, without the on-demand creation done by
		/// GetVariableGadget.
		/// </summary>
		public IGadgetIOPort FindVariablePort(Guid p_variable_guid)
		{
			foreach (VariableGadget gadget in m_variable_gadgets)
			{
				if (gadget.Variable.GUID == p_variable_guid)
				{
					return gadget.Port;
				}
			}

			return null;
		}

		/// <summary>
		/// First binding node in this schema's expression list whose dst output is attached to this
		/// exact variable object, or null.
		/// </summary>
		public VariableBindingNode FindBindingNode(Evaluation p_engine, IVariable p_variable)
		{
			if (p_engine != null)
			{
				ExpressionItemsList list = GetExpressionList(p_engine, false);
				
				if (list != null)
				{
                    foreach (ExpressionItem exp in list)
					{
                        if (exp.Expression is VariableBindingNode && (exp.Expression as VariableBindingNode).Outputs["dst"].AttachedVariable == p_variable)
						{
                            return exp.Expression as VariableBindingNode;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Asks every node and variable gadget to drop its links to p_gadget; each gadget is called
		/// with save-undo false.
		/// </summary>
		public void RemoveGadgetConnections(Gadget p_gadget, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if (gadget != null)
				{
					gadget.RemoveGadgetConnections(p_gadget, p_force, p_also_visual, false);
				}
			}

			foreach (VariableGadget variable in m_variable_gadgets)
			{
				if (variable != null)
				{
					variable.RemoveGadgetConnections(p_gadget, p_force, p_also_visual, false);
				}
			}
		}

		/// <summary>
		/// Same sweep as RemoveGadgetConnections, but for links to one port.
		/// </summary>
		public void RemovePortConnections(IGadgetIOPort p_port, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if (gadget != null)
				{
					gadget.RemovePortConnections(p_port, p_force, p_also_visual, false);
				}
			}

			foreach (VariableGadget variable in m_variable_gadgets)
			{
				if (variable != null)
				{
					variable.RemovePortConnections(p_port, p_force, p_also_visual, false);
				}
			}
		}

		/// <summary>
		/// Stamps every node gadget's engine node with the same generation value.
		/// </summary>
		public void SetGeneration(uint p_generation)
		{
			foreach (Gadget gadget in m_node_gadgets)
			{
				if (gadget.Node != null)
				{
					gadget.Node.Generation = p_generation;
				}
			}
		}

		public void RemoveVariableConnections(VariableGadget p_variable_gadget, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			RemovePortConnections(p_variable_gadget.Port, p_force, p_also_visual, p_save_undo);
		}

		/// <summary>
		/// Builds a variable gadget tied to the binding node that targets the variable, if there is
		/// one; returns null when AddVariableGadget refuses it.
		/// </summary>
		public VariableGadget CreateVariableGadget(IVariable p_variable, Evaluation p_engine)
		{
			if (m_variable_gadgets != null)
			{
				VariableGadget gadget = new VariableGadget(p_variable, this, FindBindingNode(p_engine, p_variable));

				if (AddVariableGadget(gadget))
				{
					return gadget;
				}
			}

			return null;
		}

		public bool AddVariableGadget(VariableGadget p_vgadget)
		{
			if (m_variable_gadgets != null && !m_variable_gadgets.Contains(p_vgadget))
			{
				m_variable_gadgets.Add(p_vgadget);

				return true;
			}

			return false;
		}

		public VariableGadget GetVariableGadget(int p_index)
		{
			if (m_variable_gadgets != null && p_index < m_variable_gadgets.Count)
			{
				return m_variable_gadgets[p_index] as VariableGadget;
			}

			return null;
		}
		
		/// <summary>
		/// A stored gadget is returned only while its variable still exists in the engine,
		/// otherwise null. When none is stored but the engine knows the GUID, a new gadget is
		/// created and stored, so lookups can grow m_variable_gadgets.
		/// </summary>
		public VariableGadget GetVariableGadget(Guid p_guid)
		{
			foreach (VariableGadget gadget in m_variable_gadgets)
			{
				if (gadget.Variable.GUID == p_guid)
				{
					return m_engine.Variables.GetVariableItem(p_guid) != null ? gadget : null;
				}
			}
			if (m_engine.Variables.GetVariableItem(p_guid) != null)
				return CreateVariableGadget(m_engine.Variables.GetVariableItem(p_guid).EngineVariable,m_engine);
			return null;
		}

		public VariableGadget GetVariableGadget(string p_guid)
		{
			return GetVariableGadget(new Guid(p_guid));
		}

		public int GetVariableGadgetsSize()
		{
			return m_variable_gadgets.Count;
		}

		/// <summary>
		/// Formatted value with unit, or an empty string when there is no such variable.
		/// </summary>
		public string GetVariableValue(Guid guid)
		{
			VariableGadget gadget = GetVariableGadget(guid);

			if (gadget != null)
			{
				return GetStringRepresentation(gadget.Variable);
			}

			return "";
		}

		/// <summary>
		/// Disconnects each variable gadget from everything, then empties the list.
		/// </summary>
		public void ClearVariables(bool p_force, bool p_visual, bool p_save_undo)
		{
			foreach (VariableGadget gadget in m_variable_gadgets)
			{
				if (gadget != null)
				{
					RemoveVariableConnections(gadget, p_force, p_visual, p_save_undo);

					gadget.Disconnect();
				}
			}

			m_variable_gadgets.Clear();
		}

		/// <summary>
		/// Doubles are asked for with format "F2" and other types with no format; the unit always
		/// follows after one space. A null variable gives null.
		/// </summary>
		public static string GetStringRepresentation(IVariable variable)
		{
			string value_str = null;
			
			if (variable != null)
			{
				if (variable.UnderlyingType == typeof(double))
				{
					value_str = variable.GetStringValue("F2");
				}
				else
				{
					value_str = variable.GetStringValue(null);
				}

				value_str = value_str + " " + variable.Unit;
			}

			return value_str;
		}

		/// <summary>
		/// The short Connect and Disconnect overloads use the current force mode, no visual update
		/// and undo recording.
		/// </summary>
		public void Connect(Gadget p_gadget1, string p_term1_name, Gadget p_gadget2, string p_term2_name)
		{
			Connect(p_gadget1, p_term1_name, p_gadget2, p_term2_name, m_force_mode, false, true);
		}

		public void Connect(Gadget p_gadget1, string p_term1_name, Gadget p_gadget2, string p_term2_name, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			// Gadgets without an engine node are skipped without notice.
			if ((p_gadget1.Node != null) && (p_gadget2.Node != null))
			{
				Connect(p_gadget1.Node.GUID, p_term1_name, p_gadget2.Node.GUID, p_term2_name, p_force, p_also_visual, p_save_undo);
			}
		}

		public void Connect(Guid p_node1_guid, string p_term1_name, Guid p_node2_guid, string p_term2_name)
		{
			Connect(p_node1_guid, p_term1_name, p_node2_guid, p_term2_name, m_force_mode, false, true);
		}

		/// <summary>
		/// The link is made from the first node's port toward the second node's terminal, which is
		/// addressed by GUID; the gadget lookup runs before the ignore check and may rebuild a
		/// gadget.
		/// </summary>
		public void Connect(Guid p_node1_guid, string p_term1_name, Guid p_node2_guid, string p_term2_name, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			Gadget gadget = GetNodeGadget(p_node1_guid);

			if (!m_ignore_user_actions)
			{
				if ((gadget != null) && (gadget.GetIOPort(p_term1_name) != null))
				{
					gadget.GetIOPort(p_term1_name).Connect(p_node2_guid, p_term2_name, p_force, false, p_save_undo);

					SetChanged(true);
				}
			}
		}

		public void Connect(Gadget p_gadget, string p_term_name, Guid p_variable_guid)
		{
			Connect(p_gadget, p_term_name, p_variable_guid, m_force_mode, false, true);
		}

		public void Connect(Gadget p_gadget, string p_term_name, Guid p_variable_guid, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			if (!m_ignore_user_actions && (p_gadget != null) && (p_gadget.GetIOPort(p_term_name) != null))
			{
				p_gadget.GetIOPort(p_term_name).Connect(p_variable_guid, p_force, p_also_visual, p_save_undo);

				SetChanged(true);
			}
		}

		public void Connect(Guid p_node_guid, string p_term_name, Guid p_variable_guid)
		{
			Connect(p_node_guid, p_term_name, p_variable_guid, m_force_mode, false, true);
		}

		public void Connect(Guid p_node_guid, string p_term_name, Guid p_variable_guid, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			Gadget gadget = GetNodeGadget(p_node_guid);

			if (!m_ignore_user_actions && (gadget != null) && (gadget.GetIOPort(p_term_name) != null))
			{
				gadget.GetIOPort(p_term_name).Connect(p_variable_guid, p_force, p_also_visual, p_save_undo);

				SetChanged(true);
			}
		}

		public void Connect(Guid p_variable1_guid, Guid p_variable2_guid)
		{
			Connect(p_variable1_guid, p_variable2_guid, m_force_mode, false, true);
		}

		/// <summary>
		/// The link is created on the second variable's port and points at the first variable; the
		/// variable lookup may create a gadget on demand.
		/// </summary>
		public void Connect(Guid p_variable1_guid, Guid p_variable2_guid, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			if(!m_ignore_user_actions && GetVariableGadget(p_variable2_guid) != null)
			{
				GetVariableGadget(p_variable2_guid).Port.Connect(p_variable1_guid, p_force, p_also_visual, p_save_undo);

				SetChanged(true);
			}
		}

		public void Disconnect(Gadget p_gadget1, string p_term1_name, Gadget p_gadget2, string p_term2_name)
		{
			Disconnect(p_gadget1, p_term1_name, p_gadget2, p_term2_name, m_force_mode, false, true);
		}

		/// <summary>
		/// The link is removed from p_gadget1's port, addressed by p_gadget2's parent GUID.
		/// </summary>
		public void Disconnect(Gadget p_gadget1, string p_term1_name, Gadget p_gadget2, string p_term2_name, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			if (!m_ignore_user_actions && (p_gadget1 != null) && (p_gadget1.GetIOPort(p_term1_name) != null))
			{
				p_gadget1.GetIOPort(p_term1_name).Disconnect(p_gadget2.GetParentGuid(), p_term2_name, p_force, p_also_visual, p_save_undo);

				SetChanged(true);
			}
		}

		public void Disconnect(Gadget p_gadget, string p_term_name, Guid p_variable_guid)
		{
			Disconnect(p_gadget, p_term_name, p_variable_guid, m_force_mode, false, true);
		}

		public void Disconnect(Gadget p_gadget, string p_term_name, Guid p_variable_guid, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			if (!m_ignore_user_actions && (p_gadget != null) && (p_gadget.GetIOPort(p_term_name) != null))
			{
				p_gadget.GetIOPort(p_term_name).Disconnect(p_variable_guid, p_force, p_also_visual, p_save_undo);

				SetChanged(true);
			}
		}

		public void Disconnect(Guid p_variable1_guid, Guid p_variable2_guid)
		{
			Disconnect(p_variable1_guid, p_variable2_guid, m_force_mode, false, true);
		}

		/// <summary>
		/// Works on the first variable's port and addresses the second variable, the reverse of
		/// Connect(Guid, Guid), which works on the second variable's port.
		/// </summary>
		public void Disconnect(Guid p_variable1_guid, Guid p_variable2_guid, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			if (!m_ignore_user_actions && (GetVariableGadget(p_variable1_guid) != null))
			{
				GetVariableGadget(p_variable1_guid).Port.Disconnect(p_variable2_guid, p_force, p_also_visual, p_save_undo);

				SetChanged(true);
			}
		}

		public bool CanConnect(Gadget p_gadget1, string p_term1_name, Gadget p_gadget2, string p_term2_name)
		{
			return CanConnect(p_gadget1.GetParentGuid(), p_term1_name, p_gadget2.GetParentGuid(), p_term2_name);
		}

		/// <summary>
		/// An unknown first port counts as connectable; otherwise the first port decides whether it
		/// accepts the second, which may be null.
		/// </summary>
		public bool CanConnect(Guid p_node_guid1, string p_term1_name, Guid p_node_guid2, string p_term2_name)
		{
			return (GetPort(p_node_guid1, p_term1_name) == null) || (GetPort(p_node_guid1, p_term1_name).CanConnect(GetPort(p_node_guid2, p_term2_name)));
		}

		public bool CanConnect(Gadget p_gadget, string p_term_name, Guid p_variable_guid)
		{
			return CanConnect(p_gadget.GetParentGuid(), p_term_name, p_variable_guid);
		}

		public bool CanConnect(Guid p_node_guid, string p_term_name, Guid p_variable_guid)
		{
			return (GetPort(p_node_guid, p_term_name) == null) || (GetPort(p_node_guid, p_term_name).CanConnect(GetPort(p_variable_guid)));
		}

		public bool CanConnect(Guid p_variable1_guid, Guid p_variable2_guid)
		{
			// Asks the second variable's port, the same direction Connect(Guid, Guid) uses.
			return (GetPort(p_variable2_guid) == null) || (GetPort(p_variable2_guid).CanConnect(GetPort(p_variable1_guid)));
		}

		/// <summary>
		/// A link in either direction counts.
		/// </summary>
		public bool LinkExists(IGadgetIOPort p_port1, IGadgetIOPort p_port2)
		{
			if (p_port1.IsPortConnected(p_port2) || p_port2.IsPortConnected(p_port1))
			{
				return true;
			}

			return false;
		}

		public bool LinkExists(Guid p_node_guid1, string p_term1_name, Guid p_node_guid2, string p_term2_name)
		{
			return LinkExists(GetPort(p_node_guid1, p_term1_name), GetPort(p_node_guid2, p_term2_name));
		}

		public bool LinkExists(Guid p_node_guid, string p_term_name, Guid p_variable_guid)
		{
			return LinkExists(GetPort(p_node_guid, p_term_name), GetPort(p_variable_guid));
		}

		public bool LinkExists(Guid p_variable_guid1, Guid p_variable_guid2)
		{
			return LinkExists(GetPort(p_variable_guid1), GetPort(p_variable_guid2));
		}

		public bool CheckLink(Guid p_node_guid1, string p_term1_name, Guid p_node_guid2, string p_term2_name)
		{
			return true;
		}

		public bool CheckLink(Guid p_node_guid, string p_term_name, Guid p_variable_guid)
		{
			return true;
		}

		public bool CheckLink(Guid p_variable_guid1, Guid p_variable_guid2)
		{
			return true;
		}

		/// <summary>
		/// Renames through the gadget, which may be rebuilt from the engine; no uniqueness check is
		/// done here.
		/// </summary>
		public void SetNodeName(Guid p_node_guid, string p_node_name)
		{
			Gadget gadget = GetNodeGadget(p_node_guid);
			
			if (gadget != null)
			{
				gadget.NodeName = p_node_name;
			}
		}

		/// <summary>
		/// GP_UNKNOWN when the gadget or terminal is missing.
		/// </summary>
		public RALROVO.AlvoTix.IDE.Gadgets.GadgetIOPort.GadgetIOPortKind GetPortKind(Gadget p_gadget, string p_terminal_name)
		{
			if ((p_gadget != null) && (p_gadget.GetIOPort(p_terminal_name) != null))
			{
				return (p_gadget.GetIOPort(p_terminal_name) as GadgetIOPort).Kind;
			}

			return GadgetIOPort.GadgetIOPortKind.GP_UNKNOWN;
		}

		/// <summary>
		/// Returns the runtime type of the port's variable object itself, or typeof(void) when
		/// there is none.
		/// </summary>
		public Type GetVariableType(Guid p_guid)
		{
			IGadgetIOPort port = GetPort(p_guid);

			if((port != null) && (port.GetOwnVariable() != null))
			{
				return port.GetOwnVariable().GetType();
			}

			return typeof(void);
		}

		public Type GetTerminalType(Guid p_gadget_guid, string p_terminal_name)
		{
			IGadgetIOPort port = GetPort(p_gadget_guid, p_terminal_name);

			if ((port != null) && (port.GetOwnVariable() != null))
			{
				return port.GetOwnVariable().GetType();
			}

			return typeof(void);
		}

		/// <summary>
		/// Opens the gadget's preferences dialog and returns its undo record; null when user
		/// actions are ignored or the dialog gave no record.
		/// </summary>
		public NodeEditor.NodeUndoRedoRecord InvokeNodeEditor(Gadget p_gadget)
		{
			if (!m_ignore_user_actions && (p_gadget != null))
			{
				NodeEditor.NodeUndoRedoRecord item;
				
				p_gadget.ShowPreferencesDialog(out item);

				if (item != null)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Runs only without a visual document; each gadget connects its own ports, without undo.
		/// </summary>
		public void ConnectGadgetsPorts(bool p_force, bool p_visual, bool p_save_undo)
		{	
			if (m_visual_document == null)
			{
				foreach (Gadget gadget in m_node_gadgets)
				{
					if (gadget != null)
					{
						gadget.ConnectPorts(p_force, p_visual, false);
					}
				}

				foreach (VariableGadget variable in m_variable_gadgets)
				{
					if (variable != null)
					{
						variable.ConnectPorts(p_force, p_visual, false);
					}
				}
			}
		}

		public VariableBindingNode CreateVariableBindingNode(Guid p_target_variable_guid, Guid source_variable_guid, bool p_insert_into_evaluation)
		{
			return CreateVariableBindingNode(p_target_variable_guid, source_variable_guid, p_insert_into_evaluation, false);
		}
		
		/// <summary>
		/// Builds a binding node from the engine's source variable to the target gadget's own
		/// variable, under a new GUID. With p_insert_into_evaluation it goes at index 0 of this
		/// schema's list, which is created if needed. An empty GUID, a missing target port or no
		/// engine gives null.
		/// </summary>
		public VariableBindingNode CreateVariableBindingNode(Guid p_target_variable_guid, Guid source_variable_guid, bool p_insert_into_evaluation, bool markInputAttachedIndirectly)
		{
			if (p_target_variable_guid != Guid.Empty && source_variable_guid != Guid.Empty)
			{
				IGadgetIOPort port = GetPort(p_target_variable_guid);

				if (port != null && m_engine != null)
				{
					IVariable source_variable =  m_engine.Variables[source_variable_guid].EngineVariable;
                    IVariable target_variable =  port.GetOwnVariable();
					
                    if (source_variable != null && target_variable != null)
                    {
                        VariableBindingNode variable_binding_node = new VariableBindingNode(source_variable, target_variable, Guid.NewGuid());
						
						if (p_insert_into_evaluation)
						{
							ExpressionItemsList list = GetExpressionList(m_engine, true);

							if (list != null)
							{
								list.InsertExpression(variable_binding_node.GUID.ToString(), 0, variable_binding_node);
							}
						}

						// Marks the src input as attached indirectly, which
						// IsTerminalConnectedToLadder treats as a ladder link during scans.
						if (markInputAttachedIndirectly)
						{
							Terminal.SafeTypeCastToInputTerminal(variable_binding_node.Inputs["src"]).AttachedIndirectly = true;
						}

                        return variable_binding_node;
					}
				}
			}

			return null;
		}

		public bool RemoveVariableBindingNode(Guid p_target_variable_guid, bool p_force)
		{
			return RemoveVariableBindingNode(Guid.Empty, p_target_variable_guid, p_force, true);
		}

        public bool RemoveVariableBindingNode(Guid source_variable_guid, Guid p_target_variable_guid, bool p_force)
        {
			return RemoveVariableBindingNode(source_variable_guid, p_target_variable_guid, p_force, false);
		}

        /// <summary>
        /// Deletes each binding node in this schema's list whose dst is the target's own variable
        /// and whose src variable has source_variable_guid. Nothing happens unless p_force is true;
        /// returns whether anything was deleted.
        /// </summary>
        public bool RemoveVariableBindingNode(Guid source_variable_guid, Guid p_target_variable_guid, bool p_force, bool all_target_variable_binding)
		{
			bool result = false;

			IGadgetIOPort port = GetPort(p_target_variable_guid);

			if (port != null)
			{
				if (m_engine != null)
				{
					if (p_force)
					{
						ExpressionItemsList list = GetExpressionList(m_engine, false);

						ArrayList delete_list = new ArrayList();
						
						if (list != null)
						{
							int index = 0;

							foreach (ExpressionItem expression_item in list)
							{
								VariableBindingNode node = expression_item.Expression as VariableBindingNode;

								if (node != null && node.Outputs["dst"].AttachedVariable == port.GetOwnVariable() &&
									node.Inputs["src"].AttachedVariable != null && node.Inputs["src"].AttachedVariable.GUID == source_variable_guid)
								{
									delete_list.Add(index);
								}

								index ++;
							}

							// Indices are deleted from highest to lowest so the lower ones stay
							// valid: with matches at 1 and 4, index 4 is removed first, then index
							// 1.
							delete_list.Reverse(0, delete_list.Count);
							
							foreach (Int32 delete_index in delete_list)
							{
								list.DeleteExpression(delete_index);

								result = true;
							}
						}
					}
				}

				return result;
			}

			return result;
		}

		public VariableBindingNode[] GetVariableBindingNodes(Guid p_variable_guid, bool p_create)
		{
			return GetVariableBindingNodes(p_variable_guid, Guid.Empty, p_create, true);
		}

		/// <summary>
		/// First binding node from connected_var_guid into the variable, or null; with p_create a
		/// new one is appended, so it is returned only when no existing one matched.
		/// </summary>
		public VariableBindingNode GetVariableBindingNode(Guid p_variable_guid, Guid connected_var_guid, bool p_create)
		{
			VariableBindingNode[] nodes = GetVariableBindingNodes(p_variable_guid, connected_var_guid, p_create, false);

			return nodes.Length > 0 ? nodes[0] : null;
		}

        /// <summary>
        /// Scans this schema's list for binding nodes whose dst is the variable's own variable.
        /// all_sources keeps every match; otherwise only the first whose src GUID equals
        /// connected_var_guid is kept. With p_create a newly inserted binding node follows any
        /// found ones. An unknown variable or missing engine gives an empty array.
        /// </summary>
        public VariableBindingNode[] GetVariableBindingNodes(Guid p_variable_guid, Guid connected_var_guid, bool p_create, bool all_sources)
        {
            ArrayList nodes = new ArrayList();

            IGadgetIOPort port = GetPort(p_variable_guid);

            if (port != null)
            {
                if (m_engine != null)
                {
                    ExpressionItemsList list = GetExpressionList(m_engine, false);

                    if (list != null)
                    {
                        foreach (ExpressionItem exp in list)
                        {
                            VariableBindingNode node = exp.Expression as VariableBindingNode;

                            if (node != null && node.Inputs["src"].AttachedVariable != null && node.Outputs["dst"].AttachedVariable == port.GetOwnVariable())
                            {
                                if (node.Inputs["src"].AttachedVariable.GUID == connected_var_guid || all_sources)
                                {
                                    nodes.Add(node);
                                    
									if (!all_sources)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (p_create)
                    {
                        nodes.Add(CreateVariableBindingNode(p_variable_guid, connected_var_guid, true));
                    }
                }
            }

            return (VariableBindingNode[])nodes.ToArray(typeof(VariableBindingNode));
        }

		/// <summary>
		/// Adding is idempotent: a node already in the list returns true, and a new one is inserted
		/// at index 0 under its GUID string. False only when the node or engine is missing.
		/// </summary>
		public bool CreateExpressionItem(FunctionNode p_node)
		{
			if (GetExpressionItem(p_node) != null)
			{
				return true;
			}

			if ((p_node != null) && (m_engine != null))
			{
				ExpressionItemsList list = GetExpressionList(m_engine, true);
				
				list.InsertExpression(p_node.GUID.ToString(), 0, p_node);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes every expression item whose expression is this node object, deleting indices
		/// highest first; returns whether any was removed.
		/// </summary>
		public bool RemoveExpressionItem(FunctionNode p_node)
		{
			bool result = false;
			
			if ((p_node != null) && (m_engine != null))
			{
				ExpressionItemsList list = GetExpressionList(m_engine, false);

				if (list != null)
				{
					int index = 0;

					ArrayList delete_list = new ArrayList();

					foreach (ExpressionItem expression_item in list)
					{
						if (expression_item.Expression == p_node)
						{
							delete_list.Add(index);
						}

						index ++;
					}

					delete_list.Reverse(0, delete_list.Count);
					
					foreach (Int32 delete_index in delete_list)
					{
						list.DeleteExpression(delete_index);

						result = true;
					}
				}

				return result;
			}

			return result;
		}

		public ExpressionItem GetExpressionItem(FunctionNode p_node)
		{
			if ((p_node != null) && (m_engine != null))
			{
				ExpressionItemsList list = GetExpressionList(m_engine, false);

				if (list != null)
				{
					foreach (ExpressionItem expression_item in list)
					{
						if (expression_item.Expression == p_node)
						{
							return expression_item;
						}
					}
				}
			}

			return null;
		}
	
		/// <summary>
		/// Returns the group that holds the named list. If none holds it, the first existing group
		/// is returned; a new unnamed group is created and added only when the engine has no groups
		/// and p_create is true.
		/// </summary>
		private ExpressionGroup GetExpressionGroup(Evaluation p_engine, bool p_create, string p_expression_list_name)
		{
			ExpressionGroup group = null;

			if (p_engine != null)
			{
				if (p_engine.ExpressionGroups.Count > 0)
				{
					foreach (ExpressionGroup old_group in p_engine.ExpressionGroups)
					{
						if (old_group[p_expression_list_name] != null)
						{
							return old_group;
						}
					}

					// This loop returns its first element at once, i.e. the first group.
					foreach (ExpressionGroup new_group in p_engine.ExpressionGroups)
					{
						return new_group;
					}
				}
				
				if (p_create)
				{
					group = new ExpressionGroup("");

					p_engine.ExpressionGroups.AddGroup(group);

					return group;
				}
			}

			return null;
		}

		/// <summary>
		/// Each schema's list is keyed by the schema GUID string and, when created, labelled with
		/// the schema full name with dots trimmed; with p_create false a missing list gives null.
		/// </summary>
		private ExpressionItemsList GetExpressionList(Evaluation p_engine, bool p_create)
		{

			ExpressionGroup group = GetExpressionGroup(p_engine, p_create, m_parent_schema.GUID.ToString());

			if (group != null)
			{
				ExpressionItemsList list = group[m_parent_schema.GUID.ToString()];

				if (list == null && p_create)
				{
					list = new ExpressionItemsList(m_parent_schema.GUID.ToString(), m_parent_schema.FullName.Trim('.'));

					group.AddExpressionsList(list);
				}

				return list;
			}

			return null;
		}

		/// <summary>
		/// Detaches this schema's list from whichever group GetExpressionGroup picks.
		/// </summary>
		public void RemoveExpressionList()
		{
			ExpressionGroup group = GetExpressionGroup(m_engine, false, m_parent_schema.GUID.ToString());

			if (group != null)
			{
				ExpressionItemsList list = GetExpressionList(m_engine, false);

				group.RemoveExpressionList(list);
			}
		}

		/// <summary>
		/// Only the text description changes; the key stays the schema GUID.
		/// </summary>
		public void RenameExpressionList(string text)
		{
			ExpressionItemsList list = GetExpressionList(m_engine, false);

			if (list != null)
			{
				list.TextDescription = text;
			}
		}

		private void RemoveVariable(VariableGadget p_vgadget)
		{
			m_variable_gadgets.Remove(p_vgadget);
		}

		/// <summary>
		/// Walks backwards so removing an entry does not shift entries not yet visited.
		/// </summary>
		public void CleanVariables(Evaluation p_engine)
		{
			if (p_engine != null)
			{
				for (int i = m_variable_gadgets.Count - 1; i >= 0; i--)
				{
					VariableGadget variable = m_variable_gadgets[i] as VariableGadget;

					if (p_engine.Variables.GetVariableItem(variable.Variable.GUID) == null)
					{
						RemoveVariable(variable);
					}
				}
			}
		}

		/// <summary>
		/// Until this is called, scans keep skipping every node removed through RemoveNodeGadget.
		/// </summary>
		public void ClearDeletedNodesCache()
		{
			m_currently_deleted_nodes.Clear();
		}

		public bool IsNodeDeleted(Guid nodeGuid)
		{
			return m_currently_deleted_nodes != null && m_currently_deleted_nodes.Contains(nodeGuid);
		}

		public void SetNodeNamePrefixes()
		{
			foreach (Gadget gadg in m_node_gadgets)
			{
				gadg.SetNodeNamePrefix();
			}
		}

		/// <summary>
		/// Only fills an empty store; ports are connected without force, visuals or undo.
		/// </summary>
		public void EasyFillGadgets(Evaluation p_engine, bool also_visual)
		{
			if (p_engine != null && m_node_gadgets.Count == 0)
			{
				RetreiveNodes(p_engine, also_visual, false, false, Guid.Empty);

				ConnectGadgetsPorts(false, false, false);
			}
		}
		
		/// <summary>
		/// Replays the Created and Removed node-variable records kept since the last
		/// SetChanged(false).
		/// </summary>
		public void RestoreEngineChanges()
		{
			m_node_variables_manipulation.RestoreNodeVariables();
		}
		
		public void FillGadgets(Evaluation p_engine, bool also_visual, bool create_new_expression_guids)
		{
			FillGadgets(p_engine, also_visual, create_new_expression_guids, true, true);
		}

		/// <summary>
		/// Rebuilds gadgets from this schema's expression list, then links their ports; either step
		/// can be turned off.
		/// </summary>
		public void FillGadgets(Evaluation p_engine, bool also_visual, bool create_new_expression_guids, bool retreive, bool connect_ports)
		{
			if (p_engine != null)
			{
				if (retreive)
				{
					RetreiveNodes(p_engine, also_visual, create_new_expression_guids, false, Guid.Empty);
				}

				if (connect_ports)
				{
					ConnectGadgetsPorts(false, false, false);
				}
			}
		}

		/// <summary>
		/// Writes the gadget model back into the engine. It clears the list when changed and
		/// visual, applies accessor reference changes and drops dead variable gadgets. It then lets
		/// variable gadgets and direct node gadgets generate themselves. Last, it adds an
		/// expression item for each node gadget that was neither pushed nor reachable from the
		/// list.
		/// </summary>
		public void FillEngine(Evaluation p_engine)
		{
			if (p_engine != null)
			{
				ExpressionItemsList list = GetExpressionList(p_engine, true);

				if (list != null && m_changed && m_visual_document != null)
				{
					list.ClearAllExpressions();
				}

				ApplyVariableReferencesChanges();

				CleanVariables(p_engine);

				ArrayList pushed_to_evaluation = new ArrayList();

				foreach (VariableGadget variable_gadget in m_variable_gadgets)
				{
					variable_gadget.GenerateSelf();
				}

				foreach (Gadget node_gadget in m_node_gadgets)
				{
					// Indirect gadgets, found through ladder links, are not generated here; below
					// they get an item only if they cannot be reached.
					if (!node_gadget.IsIndirect)
					{
						Guid pushed = node_gadget.GenerateSelf();

						if (pushed != Guid.Empty)
						{
							pushed_to_evaluation.Add(pushed);
						}
					}
				}

				foreach (Gadget node_gadget in m_node_gadgets)
				{
					Guid guid = node_gadget.GetParentGuid();

					if (!pushed_to_evaluation.Contains(guid))
					{
						// Reachability uses the scan in find mode, so a node already feeding
						// another expression needs no item of its own.
						if (!CanReachGadgetFromExpressions(GetExpressionList(m_engine, false), guid))
						{
							CreateExpressionItem(node_gadget.Node);

							pushed_to_evaluation.Add(guid);
						}
					}
				}
			}
		}

		/// <summary>
		/// Asks whether a node can be reached from this schema's list. It is called from inside a
		/// running scan through IsTerminalConnectedToLadder, so the shared visited set is copied
		/// before and restored after; otherwise the outer scan would lose its visited nodes.
		/// </summary>
		private bool IsGadgetInSchema(Guid node_guid)
		{
			bool found = false;
			
			ArrayList checked_buffer = new ArrayList(m_checked_nodes);

			m_checked_nodes.Clear();

			ExpressionItemsList list = GetExpressionList(m_engine, false);

			if (list != null && node_guid != Guid.Empty)
			{
				foreach (ExpressionItem expression_item in list)
				{
					if (ScanNodeForOthersConnected(expression_item.Expression, false, false, false, node_guid, true, false, false))
					{
						found = true;
						break;
					}
				}
			}

			m_checked_nodes.Clear();

			m_checked_nodes.AddRange(checked_buffer);

			return found;
		}

		/// <summary>
		/// Unlike IsGadgetInSchema this clears the visited set without restoring it, so it must not
		/// run inside another scan.
		/// </summary>
		private bool CanReachGadgetFromExpressions(ExpressionItemsList list, Guid node_guid)
		{
			m_checked_nodes.Clear();

			if (list != null && node_guid != Guid.Empty)
			{
				foreach (ExpressionItem expression_item in list)
				{
					if (ScanNodeForOthersConnected(expression_item.Expression, false, false, false, node_guid, true, false, true))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Creates a new visual box for every node gadget from the gadget's own description.
		/// </summary>
		public void FillVisualSchema()
		{
			if (m_visual_document != null)
			{
				foreach (Gadget gadget in m_node_gadgets)
				{
					gadget.VisualBox = m_visual_document.CreateBox(gadget, gadget.FillPLCDescriptor(gadget.NodeDescription));
				}
			}
		}

		/// <summary>
		/// Starts a fresh scan from every expression root; node2find limits gadget creation to one
		/// node, and Guid.Empty means all nodes.
		/// </summary>
		private void RetreiveNodes(Evaluation p_engine, bool also_visual, bool create_new_expression_guids, bool ignore_indirect, Guid node2find)
		{
			m_checked_nodes.Clear();

			if (p_engine != null)
			{
				ExpressionItemsList list = GetExpressionList(p_engine, false);

				if (list != null)
				{
					foreach (ExpressionItem expr_item in list)
					{
						ScanNodeForOthersConnected(expr_item.Expression, also_visual, create_new_expression_guids, ignore_indirect, node2find, false, false, true);
					}
				}
			}
		}

		/// <summary>
		/// Recursive walk from p_node back through the nodes feeding its inputs and parameters. In
		/// create mode it makes a variable gadget for a binding node's dst, or a node gadget for
		/// any other node that has none yet, is not a user-node member, matches node2find and is
		/// not deleted. Every other node goes into the visited set. In find mode (just_find) it
		/// returns true once node2find is met.
		/// </summary>
		private bool ScanNodeForOthersConnected(FunctionNode p_node, bool also_visual, bool create_new_expression_guids, bool ignore_indirect, Guid node2find, bool just_find, bool is_indirect,bool notIndirectFromSameSchema)
		{
			bool found = false;

			if (p_node != null)
			{
				if (just_find && node2find == p_node.GUID)
				{
					return true;
				}

				// In find mode with a non-empty node2find this branch is never entered, since a
				// matching GUID already returned above; every visited node then goes into
				// m_checked_nodes, which stops revisits.
				if (!p_node.IsUserNodeMember && GetNodeGadgetOnly(p_node.GUID) == null &&
					(node2find == Guid.Empty || p_node.GUID == node2find) &&
					!IsNodeDeleted(p_node.GUID))
				{
					if (p_node is VariableBindingNode)
					{
						VariableBindingNode node_binding = p_node as VariableBindingNode;

						if (node_binding.Inputs["src"].AttachedVariable != null && node_binding.Outputs["dst"].AttachedVariable != null)
						{
							CreateVariableGadget(node_binding.Outputs["dst"].AttachedVariable, m_engine);
						}
					}
					else
					{

						CreateNodeGadget(p_node, also_visual, m_ide_automation.BoxPlugins.GetNodeDescription(p_node), false, false, is_indirect);
					}
				}
				else
				{					
					if (!m_checked_nodes.Contains(p_node))
					{
						m_checked_nodes.Add(p_node);
					}
				}

				if (p_node.Inputs != null)
				{
					foreach (DictionaryEntry entry in p_node.Inputs)
					{
						Terminal terminal = entry.Value as Terminal;

						// In create mode, sources that already have a gadget are skipped, and in
						// both modes sources already visited are skipped, which also ends cycles.
						if ((terminal.AttachedVariable != null) && (terminal.AttachedVariable.ParentNode != null) && !IsNodeInSomeGadget(terminal.AttachedVariable.ParentNode, just_find))
						{
							// Ladder-attached sources are followed only when ignore_indirect is
							// set; nodes reached through such a link, and all nodes below them,
							// are created as indirect.
							if (ignore_indirect || !IsTerminalConnectedToLadder(terminal,notIndirectFromSameSchema))
							{
								// Because of ||, once found is true the remaining terminals are
								// not scanned; in create mode found stays false, so every branch
								// is walked.
								found = found || ScanNodeForOthersConnected(terminal.AttachedVariable.ParentNode, also_visual, false, ignore_indirect, node2find, just_find, is_indirect || IsTerminalConnectedToLadder(terminal,notIndirectFromSameSchema),notIndirectFromSameSchema);
							}
						}
					}
				}

				if (p_node.Parameters != null)
				{
					foreach (DictionaryEntry entry in p_node.Parameters)
					{
						Terminal terminal = entry.Value as Terminal;

						if ((terminal.AttachedVariable != null) && (terminal.AttachedVariable.ParentNode != null) && !IsNodeInSomeGadget(terminal.AttachedVariable.ParentNode, just_find))
						{
							if (ignore_indirect || !IsTerminalConnectedToLadder(terminal,notIndirectFromSameSchema))
							{
								found = found || ScanNodeForOthersConnected(terminal.AttachedVariable.ParentNode, also_visual, false, ignore_indirect, node2find, just_find, is_indirect || IsTerminalConnectedToLadder(terminal,notIndirectFromSameSchema),notIndirectFromSameSchema);
							}
						}
					}
				}
			}

			return found;
		}

		/// <summary>
		/// Left side: the variables each node gadget reports. Right side: the dst variables of
		/// binding nodes in this schema's list, looked up as project variable items, with missing
		/// ones skipped.
		/// </summary>
		internal VariableItem[] RetreiveLadderVariables(bool left_ladder)
		{
			ArrayList vars = new ArrayList();

			if (left_ladder)
			{
				foreach (Gadget gadget in m_node_gadgets)
				{
					gadget.GetLadderVariables(vars);
				}
			}
			else
			{
				ExpressionItemsList expression_list = GetExpressionList(m_engine, false);

				if (expression_list != null)
				{
					foreach (ExpressionItem expression in expression_list)
					{
						if (expression.Expression is VariableBindingNode)
						{
							VariableItem item = GetVariableItem(((expression.Expression as VariableBindingNode).Outputs["dst"]).AttachedVariable);

							if (item != null)
							{
								vars.Add(item);
							}
						}
					}
				}
			}

			return (VariableItem[])vars.ToArray(typeof(VariableItem));
		}

		/// <summary>
		/// Looks in the project's evaluation, which may be a different object from m_engine; null
		/// when anything on that path is missing.
		/// </summary>
		internal VariableItem GetVariableItem(IVariable variable)
		{
			if (variable != null && m_parent_schema.Project != null && m_parent_schema.Project.Evaluation != null && m_parent_schema.Project.Evaluation.Variables != null)
			{
				return m_parent_schema.Project.Evaluation.Variables[variable.GUID];
			}

			return null;
		}

		/// <summary>
		/// A terminal counts as ladder-connected when its input or parameter form has
		/// AttachedIndirectly set; outputs never do.
		/// </summary>
		internal static bool IsTerminalConnectedToLadder(Terminal terminal)
		{
			
			if (terminal.IsInput && Terminal.SafeTypeCastToInputTerminal(terminal).AttachedIndirectly)
			{
				return true;
			}
			
			if (terminal.IsParameter && Terminal.SafeTypeCastToParameterTerminal(terminal).AttachedIndirectly)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same test, but with ignoreNodeVariablesFromSameSchema an indirect link whose source node
		/// can be reached from this schema's own list is not treated as ladder.
		/// </summary>
		internal bool IsTerminalConnectedToLadder(Terminal terminal, bool ignoreNodeVariablesFromSameSchema)
		{
			if (terminal.IsInput && Terminal.SafeTypeCastToInputTerminal(terminal).AttachedIndirectly)
			{
				if (ignoreNodeVariablesFromSameSchema && terminal.AttachedVariable != null && terminal.AttachedVariable.ParentNode != null && IsGadgetInSchema(terminal.AttachedVariable.ParentNode.GUID))
				{
					return false;
				}

				return true;
			}

			if (terminal.IsParameter && Terminal.SafeTypeCastToParameterTerminal(terminal).AttachedIndirectly)
			{
				if (ignoreNodeVariablesFromSameSchema && terminal.AttachedVariable != null && terminal.AttachedVariable.ParentNode != null && IsGadgetInSchema(terminal.AttachedVariable.ParentNode.GUID))
				{
					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// In find mode only the visited set counts, so a scan can pass through nodes that already
		/// have gadgets.
		/// </summary>
		private bool IsNodeInSomeGadget(FunctionNode p_node, bool just_find)
		{
			if (!just_find)
			{
				foreach (Gadget gadget in m_node_gadgets)
				{
					if (gadget.Node == p_node)
					{
						return true;
					}
				}
			}				

			if (m_checked_nodes.Contains(p_node))
			{
				return true;
			}

			return false;
		}

		public int GetSelectedCount()
		{
			int count = 0;

			foreach (Gadget gadget in m_node_gadgets)
			{
				if (gadget.Selected)
				{
					count ++;
				}
			}

			return count;
		}

		/// <summary>
		/// Returns members whose gadget reports no connection to the other members through
		/// IsNodeConnectedTo; members without a gadget are left out.
		/// </summary>
		public FunctionNode[] GetUserNodeRoots(FunctionNode[] p_members)
		{
			FunctionNode[] roots = null;

			ArrayList root_list = new ArrayList();

			foreach (FunctionNode member_node in p_members)
			{
				Gadget gadget = GetNodeGadget(member_node.GUID);

				if (gadget != null)
				{
					if (!gadget.IsNodeConnectedTo(p_members))
					{
						root_list.Add(gadget.Node);
					}
				}
			}

			roots = (FunctionNode[])new FunctionNode[root_list.Count];

			root_list.CopyTo(roots);

			return roots;
		}

		/// <summary>
		/// Returns selected nodes in gadget order; the array is sized by GetSelectedCount first, so
		/// both passes must see the same selection.
		/// </summary>
		public FunctionNode[] CreateUserNode()
		{
			FunctionNode[] members = new FunctionNode[GetSelectedCount()];

			int i = 0;

			foreach (Gadget gadget in m_node_gadgets)
			{
				if (gadget.Selected)
				{
					members[i] = gadget.Node;

					i ++;
				}
			}

			return members;
		}
		
		/// <summary>
		/// Project variable items for the visible outputs of all gadgets or only the selected ones;
		/// an output without an item gives a null entry.
		/// </summary>
		public VariableItem[] GetNodeGadgetsOutputs(bool only_selected)
		{
			ArrayList outputs = new ArrayList();

			int count = 0;

			foreach (Gadget gadget in m_node_gadgets)
			{
				if (!only_selected || gadget.Selected)
				{
					outputs.AddRange(gadget.GetVisibleOutputsVariables());
					count ++;
				}
			}

			ArrayList items = new ArrayList();

			foreach (IVariable variable in outputs)
			{
				items.Add(GetVariableItem(variable));
			}

			VariableItem[] result = (VariableItem[])new VariableItem[items.Count];

			items.CopyTo(result);

			return result;
		}

		/// <summary>
		/// Collects the AccessedVariableItem of each accessor whose Flag is set.
		/// </summary>
		public VariableItem[] GetFlaggedVariables()
		{
			ArrayList vars = new ArrayList();

			int count = 0;

			foreach (IVariableAccessor accessor in m_variable_accessors)
			{
				if (accessor.Flag)
				{
					vars.Add(accessor.AccessedVariableItem);
					count ++;
				}
			}

			VariableItem[] result = (VariableItem[])new VariableItem[vars.Count];

			vars.CopyTo(result);

			return result;
		}

		/// <summary>
		/// Releases the reference counts this schema holds on both ladders' variables and on
		/// accessors marked IsInLadder that have an engine variable; it is the counterpart of the
		/// increments in LoadVariableAccessors.
		/// </summary>
		public void DecrementVariableReferences()
		{
			foreach (VariableItem item in RetreiveLadderVariables(true))
			{
				item.EngineVariable.DecrementReferenceCount();
			}

			foreach (VariableItem item in RetreiveLadderVariables(false))
			{
				item.EngineVariable.DecrementReferenceCount();
			}
			
			foreach (VariableAccessor accessor in m_variable_accessors)
			{
				if (accessor.IsInLadder && accessor.EngineVariable != null)
				{
					accessor.EngineVariable.DecrementReferenceCount();
				}
			}
		}

		/// <summary>
		/// Each node is written inside a NodeGadget element that carries the gadget's parent GUID.
		/// </summary>
		public void SaveNodeGadgetsToXML(System.Xml.XmlTextWriter writer)
		{
			if (writer != null)
			{
				foreach (Gadget gadget in m_node_gadgets)
				{
					writer.WriteStartElement("NodeGadget");

					writer.WriteAttributeString("GUID", gadget.GetParentGuid().ToString());
					
					gadget.Node.SaveToXML(writer);

					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Lists terminals as inputs, then parameters, then outputs, numbered from 1: a node with 2
		/// inputs, 1 parameter and 1 output gets 1 and 2 on the left, 3 on the left and 4 on the
		/// right. Visibility comes from TerminalStatus.Visible. Without a node, a temporary
		/// instance made from the description is used.
		/// </summary>
		public void FillPLCDescriptor(FunctionNode node, PLCBoxDescriptor p_descriptor, FBDDescription p_description)
		{
			if (p_description != null && p_descriptor != null)
			{
				if (node == null)
				{
					node = p_description.CreateInstance(Guid.Empty);
				}

				ArrayList descriptors = new ArrayList();

				int number = 1;

				if (node.Inputs != null)
				{
					for (int i = 0; i <= node.Inputs.TerminalsList.Count-1; i++)
					{
						Terminal terminal = node.Inputs.TerminalsList[i] as Terminal;
						PLCTerminalDescriptor input_node = new PLCTerminalDescriptor();
						input_node.text = input_node.t_id = terminal.Name;
						input_node.number = number++;
						input_node.side = RALROVO.AlvoTix.IDE.Gadgets.Side.LEFT;
						input_node.initialTerminalVisibility = (terminal.Status == TerminalStatus.Visible);						
						descriptors.Add(input_node);
					}
				}

				if (node.Parameters != null)
				{
					for (int i = 0; i <= node.Parameters.TerminalsList.Count - 1; i++)
					{
						Terminal terminal = node.Parameters.TerminalsList[i] as Terminal;
						PLCTerminalDescriptor local_node = new PLCTerminalDescriptor();
						local_node.text = local_node.t_id = terminal.Name;
						local_node.number = number++;
						local_node.side = RALROVO.AlvoTix.IDE.Gadgets.Side.LEFT;
						local_node.initialTerminalVisibility = (terminal.Status == TerminalStatus.Visible);
						descriptors.Add(local_node);
					}
				}

				if (node.Outputs != null)
				{
					for (int i = 0; i <= node.Outputs.TerminalsList.Count - 1; i++)
					{
						Terminal terminal = node.Outputs.TerminalsList[i] as Terminal;
						PLCTerminalDescriptor output_node = new PLCTerminalDescriptor();
						output_node.text = output_node.t_id = terminal.Name;
						output_node.number = number++;
						output_node.side = RALROVO.AlvoTix.IDE.Gadgets.Side.RIGHT;
						output_node.initialTerminalVisibility = (terminal.Status == TerminalStatus.Visible);
						descriptors.Add(output_node);
					}
				}

				p_descriptor.terminals = descriptors;
				// Fixed minimum box size: 32 high, 60 wide.
				p_descriptor.minHeight = 32;
				p_descriptor.minWidth = 60;
			}
		}

		public PLCBoxDescriptor GetBoxDescriptor(FBDDescription p_description)
		{
			PLCBoxDescriptor descriptor = new PLCBoxDescriptor(p_description);

			FillPLCDescriptor(null, descriptor, p_description);

			return descriptor;
		}

		/// <summary>
		/// True when any expression in this schema's list has this GUID, not only binding nodes.
		/// </summary>
		internal bool HasBindingNode(Guid guid)
		{
			ExpressionItemsList list = GetExpressionList(m_engine, false);

			if (list != null)
			{
				foreach (ExpressionItem expression in list)
				{
					if (expression.Expression != null && expression.Expression.GUID == guid)
					{
						return true;
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// A variable belongs here when its owner node has a gadget, when an accessor exists for it
		/// (looked up without creating one), or when an engine variable with that access GUID is
		/// owned by a gadget node.
		/// </summary>
		internal bool HasVariable(Guid guid)
		{
			VariableItem variable = m_parent_schema.Project.Evaluation.Variables[guid];

			if (variable != null)
			{                
				if (variable.ParentNode != null && GetNodeGadgetOnly(variable.ParentNode.GUID) != null)
				{
					return true;
				}

				if (GetVariableAccessor(guid, false) != null)
				{
					return true;
				}

				return IsVariableInGadgets(guid);
			}

			return false;
		}

		private bool IsVariableInGadgets(Guid guid)
		{
			if (m_engine != null)
			{
				foreach (DictionaryEntry entry in m_engine.Variables)
				{
					VariableItem variable = entry.Value as VariableItem;

					if (variable.AccessGUID == guid)
					{
						if(variable.ParentNode != null && GetNodeGadgetOnly(variable.ParentNode.GUID) != null)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The clipboard belongs to the parent editor; without one, these calls do nothing.
		/// </summary>
		public void ClearClipboard()
		{
			if (m_parent_schema != null && m_parent_schema.ParentEditor != null)
			{
				m_parent_schema.ParentEditor.ClearClipboard();
			}
		}

		/// <summary>
		/// Returns the clipboard key, or Guid.Empty when nothing was added.
		/// </summary>
		public Guid AddToClipboard(Guid guid)
		{
			if (m_parent_schema != null && m_parent_schema.ParentEditor != null)
			{
				Gadget no_gadg = GetNodeGadget(guid);

				if (no_gadg != null && no_gadg.Node != null)
				{
					return m_parent_schema.ParentEditor.AddToClipboard(no_gadg);
				}
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Takes the clipboard entry and clones its node under a new GUID, keeping the name; a
		/// suffix is added if the name is taken. It then registers the clone, copies OPC visibility
		/// from the original node's variables and wraps the clone in a gadget without a visual box.
		/// </summary>
		public Gadget PasteFromClipboard(Guid guid)
		{
			if (m_parent_schema != null && m_parent_schema.ParentEditor != null)
			{
				FunctionNode node = null;
				FunctionNode original_node;
				FBDDescription description;

				m_parent_schema.ParentEditor.PasteFromClipboard(guid, out description, out node, out original_node);

				if (description != null && node != null)
				{
					FunctionNode clone = node.VirtualClone(Guid.NewGuid());

					if (clone != null)
					{
						clone.NodeName = node.NodeName;

						CreateEngineNode(description, clone, true, false);

						CopyVariableItemProperties(clone, original_node);
					
						return CreateNodeGadget(clone, false, description, true, m_force_mode, false);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Only parameters and outputs are copied.
		/// </summary>
		private void CopyVariableItemProperties(FunctionNode neue_node, FunctionNode originalNode)
		{
			CopyFromTerminals(neue_node.Parameters, originalNode.Parameters);
			
			CopyFromTerminals(neue_node.Outputs, originalNode.Outputs);
		}

		/// <summary>
		/// Pairs terminals by name. For each pair with default values it copies the OPC visibility
		/// of the default value's item, and for outputs also that of OutputMode and the attached
		/// variable.
		/// </summary>
		private void CopyFromTerminals(TerminalCollection newTerminals, TerminalCollection originalTerminals)
		{
			if (newTerminals == null || originalTerminals == null)
			{
				return;
			}

			foreach (DictionaryEntry entry in originalTerminals)
			{
				Terminal originalTerm = entry.Value as Terminal;

				if (originalTerm != null)
				{
					Terminal newTerm = newTerminals[originalTerm.Name];

					if (newTerm != null && originalTerm.DefaultValue != null && newTerm.DefaultValue != null)
					{
						CopyProperties(newTerm.DefaultValue, originalTerm.DefaultValue);
						
						OutputTerminal newOT = newTerm as OutputTerminal;
						OutputTerminal origOT = originalTerm as OutputTerminal;

						if (newOT != null && origOT != null)
						{							
							CopyProperties(newOT.OutputMode, origOT.OutputMode);
							CopyProperties(newOT.AttachedVariable, origOT.AttachedVariable);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies only OPCVisible, and only when both variables have engine items.
		/// </summary>
		private void CopyProperties(IVariable newVariable, IVariable originalVariable)
		{
			if (newVariable != null && originalVariable != null)
			{
				VariableItem newItem =  m_engine.Variables[newVariable.GUID];
				VariableItem originalItem =  m_engine.Variables[originalVariable.GUID];

				if (originalItem != null && newItem != null)
				{
					newItem.OPCVisible = originalItem.OPCVisible;
				}
			}
		}

		public void ClearUndoBox()
		{
			if (m_parent_schema != null)
			{
				m_parent_schema.ClearUndoBox();
			}
		}

		/// <summary>
		/// Removes the gadget from the store, recording undo, before handing it to the schema's
		/// undo box; returns the box key or Guid.Empty.
		/// </summary>
		public Guid PushToUndoBox(Guid guid)
		{
			if (m_parent_schema != null)
			{
				Gadget no_gadg = GetNodeGadget(guid);

				if (no_gadg != null && no_gadg.Node != null)
				{
					RemoveNodeGadget(no_gadg);

					return m_parent_schema.PushToUndoBox(no_gadg);
				}
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Registers the stored node in the engine again, with a suffix if its name is taken, and
		/// wraps it in a new gadget.
		/// </summary>
		public Gadget PopFromUndoBox(Guid guid)
		{
			if (m_parent_schema != null)
			{
				FunctionNode node = null;
				FBDDescription description = null;
				
				m_parent_schema.PopFromUndoBox(guid, out description, out node);

				if (description != null && node != null)
				{
					CreateEngineNode(description, node, true, false);

					return CreateNodeGadget(node, false, description, true, m_force_mode, false);
				}
			}

			return null;
		}

		public bool RemoveFromUndoBox(Guid guid)
		{			
			return m_parent_schema != null && m_parent_schema.RemoveFromUndoBox(guid);
		}

		/// <summary>
		/// Refuses null, Guid.Empty and a GUID already present; returns the added accessor or null.
		/// </summary>
		public IVariableAccessor AddVariableAccessor(IVariableAccessor variable_accessor)
		{
			if (variable_accessor != null && variable_accessor.GUID != Guid.Empty && !HasVariableAccessor(variable_accessor.GUID))
			{
				m_variable_accessors.Add(variable_accessor);

				return variable_accessor;
			}

			return null;
		}

		/// <summary>
		/// Builds an accessor for the engine item of the GUID; with fake, its GUID and name are set
		/// to the variable GUID and its string form. Null when the GUID is empty or an accessor
		/// with it already exists.
		/// </summary>
		public IVariableAccessor CreateVariableAccessor(Guid variable_guid, bool fake)
		{
			if (variable_guid != Guid.Empty)
			{
				VariableAccessor accessor = null;

				VariableItem originalItem = m_engine.Variables.GetVariableItem(variable_guid);

				accessor = new VariableAccessor(originalItem, true, true, variable_guid, this);

				if (fake)
				{
					accessor.SetGuid(variable_guid);

					accessor.SetName(variable_guid.ToString());
				}

				if (AddVariableAccessor(accessor) != null)
				{
					return accessor;
				}
			}

			return null;
		}

		public IVariableAccessor GetVariableAccessor(Guid node_guid, string terminal_name)
		{
			IGadgetIOPort port = GetPort(node_guid, terminal_name);

			if (port != null && port.GetOwnVariable() != null)
			{
				return GetVariableAccessor(port.GetOwnVariable().GUID);
			}

			return null;
		}

		public IVariableAccessor GetVariableAccessor(Guid variable_guid)
		{
			return GetVariableAccessor(variable_guid, true);
		}

		/// <summary>
		/// A direct match comes first; then an accessor stored under the GUID this one replaced in
		/// an import; otherwise a fake one is created when create_new is true.
		/// </summary>
		internal IVariableAccessor GetVariableAccessor(Guid variable_guid, bool create_new)
		{
			if (variable_guid != Guid.Empty)
			{
				foreach (VariableAccessor accessor in m_variable_accessors)
				{
					if (accessor.GUID == variable_guid)
					{
						return accessor;
					}
				}

				// Example: an accessor is stored under old GUID A, and an import mapped A to B.
				// Asking for B finds no direct match, GetFormerGuid(B) gives A, and A's accessor
				// is returned.
				if (HasVariableAccessor(GetFormerGuid(variable_guid)))
				{
					return GetVariableAccessor(GetFormerGuid(variable_guid), create_new);
				}

				if (create_new)
				{
					return CreateVariableAccessor(variable_guid, true);
				}
			}

			return null;
		}
		
		public bool HasVariableAccessor(Guid variable_guid)
		{
			if (variable_guid != Guid.Empty)
			{
				foreach (VariableAccessor accessor in m_variable_accessors)
				{
					if (accessor.GUID == variable_guid)
					{
						return true;
					}
				}
			}

			return false;
		}

		public void ApplyVariableReferencesChanges()
		{
			foreach (VariableAccessor accessor in m_variable_accessors)
			{
				accessor.ApplyReferenceChanges();		
			}
		}

		/// <summary>
		/// Writes each accessor in a VariableAccessor element; only_fake limits this to fake ones.
		/// </summary>
		public void SaveVariableAccessorsToXML(System.Xml.XmlTextWriter writer, bool only_fake)
		{
			if (m_variable_accessors != null)
			{
				foreach (VariableAccessor accessor in m_variable_accessors)
				{
					if (!only_fake || accessor.Fake)
					{
						writer.WriteStartElement("VariableAccessor");

						accessor.SaveToXML(writer);

						writer.WriteEndElement();
					}
				}
			}
		}

		/// <summary>
		/// Reads VariableAccessor elements until the FakeVariableAccessors end tag; other elements
		/// are skipped and duplicates are dropped by AddVariableAccessor.
		/// </summary>
		public void LoadVariableAccessorsFromXML(System.Xml.XmlReader reader)
		{
			if (reader != null && m_engine != null)
			{
				while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{
						String localName = reader.LocalName;
						switch (localName)
						{
							case "VariableAccessor":
								AddVariableAccessor(VariableAccessor.LoadFromXML(reader, m_engine.Variables, this, null));

								break;

						}
					}

					if (reader.LocalName == "FakeVariableAccessors" && reader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Enumeration covers node gadgets only.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
	        return m_node_gadgets.GetEnumerator();
		}

		/// <summary>
		/// Clears the saved-node tags of ExpressionsGroups before writing this schema's list with
		/// the box plugins and engine as creation parameters.
		/// </summary>
		public void SaveExpressionListToXML(System.Xml.XmlTextWriter writer)
		{
			ExpressionsGroups.ClearSavedNodesTags();

			ExpressionItemsList list = GetExpressionList(m_engine, false);

			if (list != null)
			{
				NodeCreationParameters creation_parameters;

				creation_parameters.BoxManipulation = m_ide_automation.BoxPlugins;
				creation_parameters.Engine =  m_engine;

				list.SaveToXML(writer, creation_parameters);	
			}
		}

		/// <summary>
		/// Writes LeftLadderVariables and RightLadderVariables, splitting accessors by LeftSide.
		/// Without a visual document the accessors are built from RetreiveLadderVariables, the
		/// first batch with true as second constructor argument and the second with false. With
		/// one, they come from the variables the visual schema reports, reusing stored accessors or
		/// creating non-fake ones.
		/// </summary>
		public void SaveLadderVariablesToXML(System.Xml.XmlTextWriter writer)
		{
			List<IVariableAccessor> ladder_accessors = new List<IVariableAccessor>();

			// In case of falling back use
			if (m_visual_document == null)
			{
				ArrayList buffer = new ArrayList();

				buffer.AddRange(RetreiveLadderVariables(true));

				foreach (VariableItem item in buffer)
				{
					VariableAccessor accessor = new VariableAccessor(item, true, true, item.AccessGUID, this);

					ladder_accessors.Add(accessor);
				}

				buffer.Clear();
				
				buffer.AddRange(RetreiveLadderVariables(false));

				foreach (VariableItem item in buffer)
				{
					VariableAccessor accessor = new VariableAccessor(item, false, true, item.AccessGUID, this);

					ladder_accessors.Add(accessor);
				}
			}

			if (m_visual_document != null)
			{
				// First add variable properties from plc document visual components.
				foreach (Guid var_guid in m_visual_document.GetVariablesInSchema(true, true))
				{
					IVariableAccessor accessor = GetVariableAccessor(var_guid, false);

					if (accessor == null)
					{
						accessor = CreateVariableAccessor(var_guid, false);
					}

					if (!ladder_accessors.Contains(accessor))
					{
						ladder_accessors.Add(accessor);
					}
				}
			}


			writer.WriteStartElement("LeftLadderVariables");

			foreach (IVariableAccessor accessor in ladder_accessors)
			{
				if (accessor != null && accessor.LeftSide)
				{
					writer.WriteStartElement("VariableAccessor");

					// Each accessor is saved relative to the schema full name with leading dots
					// removed.
					accessor.SaveToXML(writer, m_parent_schema.FullName.TrimStart('.'));

					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();


			writer.WriteStartElement("RightLadderVariables");

			foreach (IVariableAccessor accessor in ladder_accessors)
			{
				if (accessor != null && !accessor.LeftSide)
				{
					writer.WriteStartElement("VariableAccessor");

					accessor.SaveToXML(writer, m_parent_schema.FullName.TrimStart('.'));

					writer.WriteEndElement();
				}
			}

			writer.WriteEndElement();

			ladder_accessors.Clear();
		}

		/// <summary>
		/// Hands each ladder section to LoadVariableAccessors and stops at the LadderVariables end
		/// tag.
		/// </summary>
		public void LoadLadderVariablesFromXML(System.Xml.XmlReader reader, bool updateReferences,FUPLASchema.ImportSpecialOptions importSpecialOptions)
		{			
			if (!reader.IsEmptyElement)
			{
				while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{								
						switch (reader.LocalName)
						{
							case "LeftLadderVariables":
								LoadVariableAccessors(reader, "LeftLadderVariables", updateReferences, importSpecialOptions);

								break;

							case "RightLadderVariables":

								LoadVariableAccessors(reader, "RightLadderVariables", updateReferences, importSpecialOptions);

								break;
						}
					}

					if (reader.LocalName == "LadderVariables" && reader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Reads accessors until the end tag named element_name. With updateReferences, each added
		/// accessor that is not fake and has an engine variable increments that variable's
		/// reference count, matching DecrementVariableReferences.
		/// </summary>
		private void LoadVariableAccessors(XmlReader reader, string element_name, bool updateReferences, FUPLASchema.ImportSpecialOptions importSpecialOptions)
		{
			if (!reader.IsEmptyElement)
			{
				while (Auxiliary.ReadAndMoveToContent(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
					{
						if (reader.LocalName == "VariableAccessor")
						{
							IVariableAccessor accessor = AddVariableAccessor(VariableAccessor.LoadFromXML(reader, m_engine.Variables, this,importSpecialOptions));

							if (accessor != null)
							{
								if (updateReferences && !accessor.Fake && accessor.EngineVariable != null)
								{
									accessor.EngineVariable.IncrementReferenceCount();
								}
							}
						}
					}

					if (reader.LocalName == element_name && reader.NodeType == XmlNodeType.EndElement)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Writes one OPC element per OPC-visible variable whose owner node has a gadget here.
		/// </summary>
		public void SaveVariablesOPCSettingsToXML(System.Xml.XmlTextWriter writer)
		{
			List<VariableItem> opc_items = GetOPCVisibleVariables(true);

			foreach (VariableItem item in opc_items)
			{
				writer.WriteElementString("OPC", XmlConvert.ToString(item.EngineVariable.GUID));
			}
		}

		/// <summary>
		/// Each OPC GUID goes through the import map before lookup, so settings follow remapped
		/// variables; a malformed or failing entry is ignored and reading continues to the
		/// OPCAccess end tag.
		/// </summary>
		public void LoadVariablesOPCSettingsFromXML(System.Xml.XmlReader reader)
		{
			while (Auxiliary.ReadAndMoveToContent(reader))
			{
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
				{
					if (reader.LocalName == "OPC")
					{
						try
						{
							Guid guid = XmlConvert.ToGuid(reader.ReadString());

							VariableItem item = m_engine.Variables[GetCurrentGuid(guid)];

							if (item != null)
							{
								item.OPCVisible = true;
							}
						}
						catch
						{}
					}
				}

				if (reader.LocalName == "OPCAccess" && reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}

		/// <summary>
		/// With current_schema_only, variables without an owner node are left out.
		/// </summary>
		private List<VariableItem> GetOPCVisibleVariables(bool current_schema_only)
		{
			List<VariableItem> opc_items = new List<VariableItem>();

			foreach (DictionaryEntry entry in m_engine.Variables)
			{
				VariableItem item = entry.Value as VariableItem;

				if (item.OPCVisible)
				{
					if (!current_schema_only || (item.ParentNode != null && GetNodeGadgetOnly(item.ParentNode.GUID) != null))
					{
						opc_items.Add(item);
					}
				}
			}

			return opc_items;
		}

		public void Test()
		{
		}

		public IFBDEditor GetVisualEditor(Type node_type)
		{
			return m_parent_schema.ParentEditor.GetVisualEditor(node_type);
		}

		/// <summary>
		/// The first mapping for an old GUID wins; later pairs for it are refused.
		/// </summary>
		internal bool AddGuidPair(Guid old_guid, Guid new_guid)
		{
			if (!m_guids.ContainsKey(old_guid))
			{
				m_guids.Add(old_guid, new_guid);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Unmapped GUIDs come back unchanged.
		/// </summary>
		public Guid GetCurrentGuid(Guid previous_guid)
		{
			if (m_guids.ContainsKey(previous_guid))
			{
				return (Guid)m_guids[previous_guid];
			}

			return previous_guid;
		}

		/// <summary>
		/// Reverse lookup by linear scan; when several old GUIDs map to the same new one, the first
		/// in Hashtable order is returned.
		/// </summary>
		public Guid GetFormerGuid(Guid current_guid)
		{
			if (m_guids.ContainsValue(current_guid))
			{
				foreach (DictionaryEntry entry in m_guids)
				{
					if ((Guid)entry.Value == current_guid)
					{
						return (Guid)entry.Key;
					}
				}
			}

			return current_guid;
		}

		/// <summary>
		/// Keys and values are parsed from their string forms, so each must be GUID text.
		/// </summary>
		public void AddGuidPairs(ImportMappings import_mappings)
		{
			foreach (DictionaryEntry entry in import_mappings)
			{
				AddGuidPair(new Guid(entry.Key.ToString()), new Guid(entry.Value.ToString()));
			}
		}

		/// <summary>
		/// Returns up to 8 descriptions suggested by connection statistics for this node and port,
		/// each with its suggestion text, searched across the box libraries in order.
		/// </summary>
		public Dictionary<FBDDescription, string> GetSuggestedNodes(FBDDescription node, string port)
		{
            Dictionary<FBDDescription, string> node_descs = new Dictionary<FBDDescription, string>();
            Dictionary<string, string> nodes_info = GadgetsConnectionsStatisticWrapper.GetSuggestedNode(node.Name, port);

            if (nodes_info != null && m_ide_automation != null)
            {
                int max_found = 8;
                int found = 0;

                foreach (KeyValuePair<string, string> node_info in nodes_info)
                {
                    foreach (BoxLibrary libr in m_ide_automation.BoxPlugins)
                    {
                        foreach (FBDDescription description in libr.LibraryAccessor)
                        {
                            if (description.Name == node_info.Key)
                            {
                                node_descs.Add(description, node_info.Value);
                                // Stops as soon as the eighth match is added.
                                if (++found == max_found)
                                {
                                    return node_descs;
                                }
                            }
                        }
                    }
                }
            }

            return node_descs;
        }
	}
}
