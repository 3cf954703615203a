using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using RALROVO.EvaluationEngine;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.UI;
using RALROVO.EvaluationEngine.FBD.Variables;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The diagram gadget for an engine function node: one IO port per node terminal, and the
	/// visual box that shows it on the schema.
	/// </summary>
	public class Gadget : IGadget
	{
		public delegate void EventDelegate(Gadget p_gadget);

		private FunctionNode m_node;
		private GadgetsStore m_parent;
		private FBDDescription m_description;
		private bool m_indirect;
		private IPLCVisualBox m_visual_box;
		private bool m_selected;
		private List<GadgetIOPort> m_ports = new List<GadgetIOPort>();

		public Gadget(FunctionNode p_node, GadgetsStore p_parent, FBDDescription p_description, bool p_indirect)
		{
			m_node = p_node;
			m_parent = p_parent;
			m_description = p_description;
			m_indirect = p_indirect;

			foreach (TerminalCollection terminals in new TerminalCollection[] { m_node.Inputs, m_node.Parameters, m_node.Outputs })
			{
				if (terminals != null)
				{
					foreach (Terminal terminal in terminals.TerminalsList)
					{
						m_ports.Add(new GadgetIOPort(m_parent, this, terminal));
					}
				}
			}
		}

		public FunctionNode Node { get { return m_node; } }

		public string NodeName { set { m_node.NodeName = value; } get { return m_node.NodeName; } }

		public FBDDescription NodeDescription { get { return m_description; } }

		// the node came from a window variable (txtFBD), not drawn by the user
		public bool IsIndirect { get { return m_indirect; } }

		public GadgetIOPort GetIOPort(string p_terminal_name)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				if (port.GetTerminalName() == p_terminal_name)
					return port;
			}
			return null;
		}

		public GadgetIOPort GetIOPort(Terminal p_terminal)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				if (port.Terminal == p_terminal)
					return port;
			}
			return null;
		}

		// the output port whose variable is p_variable
		public GadgetIOPort GetIOPortConnectedTo(IVariable p_variable)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				if (!port.IsInput() && port.GetOwnVariable() == p_variable)
					return port;
			}
			return null;
		}

		public bool IsPortConnected(IGadgetIOPort p_port)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				if (port.IsPortConnected(p_port))
					return true;
			}
			return false;
		}

		// true when an input of this node is fed by one of p_members
		public bool IsNodeConnectedTo(FunctionNode[] p_members)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				foreach (GadgetIOPort.GadgetIOPortSource source in port.PortSources)
				{
					Gadget other = source.Port.ParentGadget as Gadget;
					if (other != null && other != this && Array.IndexOf(p_members, other.Node) >= 0)
						return true;
				}
			}
			return false;
		}

		public void RemoveGadgetConnections(Gadget p_gadget, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				port.DisconnectNode(p_gadget.GetParentGuid(), p_force, p_also_visual, p_save_undo);
			}
		}

		public void RemovePortConnections(IGadgetIOPort p_port, bool p_force, bool p_also_visual, bool p_save_undo)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				port.Disconnect(p_port, p_force, p_also_visual, p_save_undo);
			}
		}

		public void DisconnectPorts()
		{
			foreach (GadgetIOPort port in m_ports)
			{
				port.DisconnectAll();
			}
		}

		// Rebuilds the port links from the engine: each input is linked to the port that
		// drives its attached variable, a link the engine already holds.
		public void ConnectPorts(bool p_force, bool p_visual, bool p_save_undo)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				if (port.IsInput() && port.Terminal.AttachedVariable != null)
				{
					IGadgetIOPort source = m_parent.FindTerminalSourcePort(port.Terminal);
					if (source != null && port.Connect(source, p_force, p_visual, p_save_undo))
						port.LinkedInEngine = true;
				}
			}
		}

		public ArrayList GetVisibleOutputsVariables()
		{
			ArrayList outputs = new ArrayList();
			if (m_node.Outputs != null)
			{
				foreach (Terminal terminal in m_node.Outputs.TerminalsList)
				{
					if (terminal.Status == TerminalStatus.Visible && terminal.AttachedVariable != null)
						outputs.Add(terminal.AttachedVariable);
				}
			}
			return outputs;
		}

		// the project variables the node's inputs and parameters take from the left ladder
		public void GetLadderVariables(ArrayList p_vars)
		{
			foreach (GadgetIOPort port in m_ports)
			{
				if (!port.IsInput() || !GadgetsStore.IsTerminalConnectedToLadder(port.Terminal))
					continue;
				VariableItem item = m_parent.GetVariableItem(port.Terminal.AttachedVariable);
				if (item != null && !p_vars.Contains(item))
					p_vars.Add(item);
			}
		}

		// the node's variables are named after the schema it stands in
		public void SetNodeNamePrefix()
		{
			m_node.VariableNamePrefix = m_parent.FUPLASchema.PrefixFullName.Trim('.');
		}

		public PLCBoxDescriptor FillPLCDescriptor(FBDDescription p_description)
		{
			PLCBoxDescriptor descriptor = new PLCBoxDescriptor(p_description);
			m_parent.FillPLCDescriptor(m_node, descriptor, p_description);
			return descriptor;
		}

		/// <summary>
		/// Edits the node's parameters: the box library's own dialog when its editor plug-in has
		/// one, else the general terminal editor. item is the undo record of an accepted edit.
		/// </summary>
		public void ShowPreferencesDialog(out NodeEditor.NodeUndoRedoRecord item)
		{
			item = null;
			Projects.PLCProject project = m_parent.FUPLASchema != null ? m_parent.FUPLASchema.Project : null;
			IFBDEditor editor = m_parent.IDEAutomation.BoxEditorPlugins.GetEditor(m_node.GetType());
			FunctionNode undo = m_node.VirtualClone(m_node.GUID);
			m_node.CopyTerminals(undo);

			CustomEditorExtendedParams extended_params = new CustomEditorExtendedParams();
			extended_params.Eval = m_parent.Engine;
			extended_params.NodeDescription = m_description;
			extended_params.Running = (project != null) && (project.DebugMode == Projects.DebugMode.Run);
			// the dialog's values go where the program runs (MDIForms.VariablesEditor.SetValue)
			extended_params.SetValue = delegate(IVariable variable, object value, bool force_local_change)
			{
				MDIForms.VariablesEditor.SetValue(project, variable, value, force_local_change);
			};

			Form dialog = (editor != null ? editor.CustomDialog(m_node, extended_params) : null) as Form;
			if (dialog == null)
				dialog = new NodeEditor.GeneralNodeEditor(m_node, project, m_parent.IDEAutomation);

			using (dialog)
			{
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					FunctionNode redo = m_node.VirtualClone(m_node.GUID);
					m_node.CopyTerminals(redo);
					item = new NodeEditor.NodeUndoRedoRecord(project, m_node, undo, redo, null, null);
				}
			}
		}

		#region Gadget Interface

		public GadgetsStore ParentGadgetsStore
		{
			get { return m_parent; }
			set { m_parent = value; }
		}

		public IPLCVisualBox VisualBox
		{
			get { return m_visual_box; }
			set { m_visual_box = value; }
		}

		public bool Selected { get { return m_selected; } }

		public Guid GenerateSelf()
		{
			return SetInEnginePresence();
		}

		public Guid GetParentGuid()
		{
			return m_node != null ? m_node.GUID : Guid.Empty;
		}

		// Puts the port links into the engine: each input takes the variable of its source port,
		// an input whose link was
		// removed its default value again.
		public Guid SetInEnginePresence()
		{
			foreach (GadgetIOPort port in m_ports)
			{
				if (port.IsInput())
				{
					SlaveTerminal slave = port.Terminal as SlaveTerminal;
					if (port.IsAnythingConnected())
					{
						port.Terminal.AttachedVariable = port.PortSources[0].Port.GetOwnVariable();
						port.LinkedInEngine = true;
						// a variable of the ladder, not another node's output
						if (slave != null)
							slave.AttachedIndirectly = port.PortSources[0].Port.IsVariable();
					}
					else if (port.LinkedInEngine)
					{
						port.Terminal.AttachedVariable = port.Terminal.DefaultValue;
						port.LinkedInEngine = false;
						if (slave != null)
							slave.AttachedIndirectly = false;
					}
				}
			}
			// it pushes no expression of its own: the store adds the node to the evaluation
			return Guid.Empty;
		}

		#endregion
	}
}
