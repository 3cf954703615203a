using System;
using System.Collections.Generic;
using RALROVO.EvaluationEngine.FBD;
using RALROVO.EvaluationEngine.FBD.Terminals;
using RALROVO.EvaluationEngine.FBD.Variables;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The IO port of a gadget: one terminal of the engine node. An input holds its link (the
	/// port it takes its value from); an output hands a link over to the input on the other end.
	/// </summary>
	public class GadgetIOPort : IGadgetIOPort
	{
		public enum GadgetIOPortKind { GP_UNKNOWN, GP_INPUT, GP_OUTPUT, GP_PARAMETER }

		/// <summary>
		/// One link of a port: the other port, and whether it goes to a ladder variable.
		/// </summary>
		public class GadgetIOPortSource
		{
			public IGadgetIOPort Port;
			public bool ToLadder;

			public GadgetIOPortSource(IGadgetIOPort p_port, bool p_to_ladder)
			{
				Port = p_port;
				ToLadder = p_to_ladder;
			}
		}

		private GadgetsStore m_parent_gadgets_store;
		private Gadget m_parent_gadget;
		private Terminal m_terminal;
		private List<GadgetIOPortSource> m_port_sources = new List<GadgetIOPortSource>();

		// the engine terminal has the link's variable attached (set by Gadget.SetInEnginePresence,
		// or by Gadget.ConnectPorts for a link read from the engine)
		internal bool LinkedInEngine;

		public GadgetIOPort(GadgetsStore p_parent_gadgets_store, Gadget p_parent, Terminal p_terminal)
		{
			m_parent_gadgets_store = p_parent_gadgets_store;
			m_parent_gadget = p_parent;
			m_terminal = p_terminal;
		}

		public Terminal Terminal { get { return m_terminal; } }

		public List<GadgetIOPortSource> PortSources { get { return m_port_sources; } }

		public GadgetIOPortKind Kind
		{
			get
			{
				if (m_terminal.IsParameter) return GadgetIOPortKind.GP_PARAMETER;
				if (m_terminal.IsInput) return GadgetIOPortKind.GP_INPUT;
				if (m_terminal.IsOutput) return GadgetIOPortKind.GP_OUTPUT;
				return GadgetIOPortKind.GP_UNKNOWN;
			}
		}

		public void DisconnectAll()
		{
			m_port_sources.Clear();
		}

		private GadgetIOPortSource GetIOPortSource(IGadgetIOPort port)
		{
			return m_port_sources.Find(delegate(GadgetIOPortSource src) { return src.Port == port; });
		}

		private void Refresh(IGadgetIOPort p_other_port, bool p_force)
		{
			if (p_force)
			{
				m_parent_gadget.SetInEnginePresence();
				p_other_port.ParentGadget.SetInEnginePresence();
			}
		}

		#region IGadgetIOPort Members

		public IGadget ParentGadget { get { return m_parent_gadget; } }

		public bool Connect(IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo)
		{
			return Connect(p_other_port, p_force, p_visual, p_save_undo, false);
		}

		private bool Connect(IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo, bool p_to_ladder)
		{
			if (p_other_port == null || p_other_port == this || IsPortConnected(p_other_port) || p_other_port.IsPortConnected(this))
				return false;

			// an output hands the link to the input (or variable) on the other end
			if (!IsInput())
				return (p_other_port.IsInput() || p_other_port.IsVariable()) && p_other_port.Connect(this, p_force, p_visual, p_save_undo);

			// an input has one source only
			if (!CanConnect(p_other_port) || m_port_sources.Count > 0)
				return false;

			m_port_sources.Add(new GadgetIOPortSource(p_other_port, p_to_ladder));
			Refresh(p_other_port, p_force);
			if (p_visual)
				ShowLink(p_other_port, true);
			return true;
		}

		// draws the links this input takes on the schema
		internal void ShowLinks()
		{
			foreach (GadgetIOPortSource source in m_port_sources.ToArray())
				ShowLink(source.Port, true);
		}

		// draws (or removes) the link from p_source to this input on the schema
		private void ShowLink(IGadgetIOPort p_source, bool p_show)
		{
			IPLCVisualSchema schema = m_parent_gadgets_store.VisualDocument;
			if (schema == null)
				return;
			if (p_source.IsVariable())
			{
				if (p_show) schema.CreateConnection(p_source.GetParentGuid(), GetParentGuid(), GetTerminalName());
				else schema.RemoveConnection(p_source.GetParentGuid(), GetParentGuid(), GetTerminalName());
			}
			else
			{
				if (p_show) schema.CreateConnection(p_source.GetParentGuid(), p_source.GetTerminalName(), GetParentGuid(), GetTerminalName());
				else schema.RemoveConnection(p_source.GetParentGuid(), p_source.GetTerminalName(), GetParentGuid(), GetTerminalName());
			}
		}

		public bool Connect(Guid p_node_guid, string p_term_name, bool p_force, bool p_visual, bool p_save_undo)
		{
			return Connect(m_parent_gadgets_store.GetPort(p_node_guid, p_term_name), p_force, p_visual, p_save_undo);
		}

		public bool Connect(Guid p_variable_guid, bool p_force, bool p_visual, bool p_save_undo)
		{
			return Connect(m_parent_gadgets_store.GetPort(p_variable_guid), p_force, p_visual, p_save_undo, true);
		}

		public bool Disconnect(IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo)
		{
			GadgetIOPortSource source = GetIOPortSource(p_other_port);
			if (source == null)
				return false;
			m_port_sources.Remove(source);
			Refresh(p_other_port, p_force);
			if (p_visual)
				ShowLink(p_other_port, false);
			return true;
		}

		private bool DisconnectEitherSide(IGadgetIOPort port, bool p_force, bool p_visual, bool p_save_undo)
		{
			if (port == null)
				return false;
			// whichever side holds the link drops it
			return IsPortConnected(port) ? Disconnect(port, p_force, p_visual, p_save_undo) : port.Disconnect(this, p_force, p_visual, p_save_undo);
		}

		public bool Disconnect(Guid p_node_guid, string p_term_name, bool p_force, bool p_visual, bool p_save_undo)
		{
			return DisconnectEitherSide(m_parent_gadgets_store.GetPort(p_node_guid, p_term_name), p_force, p_visual, p_save_undo);
		}

		public bool Disconnect(Guid p_variable_guid, bool p_force, bool p_visual, bool p_save_undo)
		{
			return DisconnectEitherSide(m_parent_gadgets_store.GetPort(p_variable_guid), p_force, p_visual, p_save_undo);
		}

		public bool IsPortConnected(IGadgetIOPort p_other_port)
		{
			return GetIOPortSource(p_other_port) != null;
		}

		public bool IsPortConnected(Guid p_node_guid, string p_term_name)
		{
			foreach (GadgetIOPortSource source in m_port_sources)
			{
				if (source.Port.GetParentGuid() == p_node_guid && source.Port.GetTerminalName() == p_term_name)
					return true;
			}
			return false;
		}

		public bool IsAnythingConnected()
		{
			return m_port_sources.Count > 0;
		}

		public bool DisconnectNode(Guid p_guid, bool p_force, bool p_visual, bool p_save_undo)
		{
			bool result = false;
			foreach (GadgetIOPortSource source in m_port_sources.ToArray())
			{
				if (source.Port.GetParentGuid() == p_guid)
					result |= Disconnect(source.Port, p_force, p_visual, p_save_undo);
			}
			return result;
		}

		public bool DisconnectVariable(Guid p_guid, bool p_force, bool p_visual, bool p_save_undo)
		{
			return DisconnectNode(p_guid, p_force, p_visual, p_save_undo);
		}

		// an input takes an output or a variable whose type its terminal allows; an output drives
		// inputs and (right ladder) variables
		public bool CanConnect(IGadgetIOPort p_port)
		{
			if (p_port == null)
				return true;
			if (IsInput())
				return !p_port.IsInput() && AcceptType(p_port.GetOwnVariable());
			return (p_port.IsInput() || p_port.IsVariable()) && p_port.AcceptType(GetOwnVariable());
		}

		public bool AcceptType(IVariable p_variable)
		{
			if (p_variable == null)
				return false;
			Type[] allowed = m_terminal.AllowedConnectionTypes;
			if (allowed == null || allowed.Length == 0)
				return true;
			foreach (Type t in allowed)
			{
				if (t.IsInstanceOfType(p_variable))
					return true;
			}
			return false;
		}

		public IVariable GetOwnVariable()
		{
			return m_terminal.AttachedVariable;
		}

		public IVariable GetConnectedVariable()
		{
			return m_port_sources.Count > 0 ? m_port_sources[0].Port.GetOwnVariable() : GetOwnVariable();
		}

		public IPLCVisualBox GetVisualBox()
		{
			return m_parent_gadget.VisualBox;
		}

		public bool IsFunctionNode() { return true; }

		public bool IsVariable() { return false; }

		public Guid GetParentGuid()
		{
			return m_parent_gadget.GetParentGuid();
		}

		public string GetTerminalName()
		{
			return m_terminal.Name;
		}

		// inputs and parameters take a link; outputs give one
		public bool IsInput()
		{
			return m_terminal.IsInput || m_terminal.IsParameter;
		}

		public bool IsInManualMode()
		{
			OutputTerminal output = m_terminal as OutputTerminal;
			return output != null && output.OutputMode != null && output.OutputMode.GetInt64Value() == (long)OutputMode.Manual;
		}

		public bool IsNegated()
		{
			SlaveTerminal slave = m_terminal as SlaveTerminal;
			return slave != null && slave.Negated;
		}

		public bool IsParameter()
		{
			return m_terminal.IsParameter;
		}

		#endregion
	}
}
