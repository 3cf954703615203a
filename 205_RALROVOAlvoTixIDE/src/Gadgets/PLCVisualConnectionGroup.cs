using System;
using System.Collections;
using Northwoods.Go;
using RALROVO.AlvoTix.IDE.GadgetVisualDescriptors;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// The ports one net of links joins: at most one source port (an output or a left ladder
	/// variable), any number of destinations. Each port of the net maps to this group in the
	/// manager's PortToGroupMap.
	/// </summary>
	public class PLCVisualConnectionGroup : PLCPortGroup
	{
		private PLCVisualConnectionsManager m_manager;
		private ArrayList m_ports = new ArrayList();
		private PLCVisualPortBase m_source;

		public PLCVisualConnectionGroup(PLCVisualConnectionsManager p_manager, PLCVisualPortBase p_port)
		{
			m_manager = p_manager;
			Join(p_port);
			FindSource();
		}

		private void Join(PLCVisualPortBase p_port)
		{
			if (!m_ports.Contains(p_port))
				m_ports.Add(p_port);
			m_manager.PortToGroupMap[p_port] = this;
		}

		public ArrayList Ports { get { return m_ports; } }

		public PLCVisualPortBase SourcePort { get { return m_source; } }

		public bool HasSource { get { return m_source != null; } }

		public Type SourceType { get { return m_source != null ? m_source.GetPortType() : null; } }

		public ArrayList DestPorts
		{
			get
			{
				ArrayList result = new ArrayList();
				foreach (PLCVisualPortBase port in m_ports)
				{
					if (port != m_source && port.LogicalDirection != TerminalLogicalDirection.UNKNOWN)
						result.Add(port);
				}
				return result;
			}
		}

		public override bool CanBeConected(PLCVisualPortBase p1, PLCVisualPortBase p2)
		{
			return m_manager.CanConnect(p1, p2);
		}

		// a new link joins the group of p2 into this one
		public void AddConnection(PLCVisualPortBase p1, PLCVisualPortBase p2)
		{
			foreach (PLCVisualPortBase p in new PLCVisualPortBase[] { p1, p2 })
			{
				PLCVisualConnectionGroup other = m_manager.PortToGroupMap[p] as PLCVisualConnectionGroup;
				if (other != null && other != this)
				{
					foreach (PLCVisualPortBase q in other.m_ports)
						Join(q);
					m_manager.VisualConnectionsGroups.Remove(other);
				}
				Join(p);
			}
			UpdateState();
		}

		// a removed link may split the net: the ports no more reached from p1 get groups of their own
		public void RemoveConnection(PLCVisualPortBase p1, PLCVisualPortBase p2)
		{
			ArrayList reached = new ArrayList();
			Reach(p1, reached, p1, p2);
			foreach (PLCVisualPortBase port in m_ports.ToArray())
			{
				if (!reached.Contains(port))
				{
					m_ports.Remove(port);
					m_manager.PortToGroupMap.Remove(port);
				}
			}
			UpdateState();
			if (!reached.Contains(p2))
			{
				PLCVisualConnectionGroup rest = m_manager.GetPortGroup(p2);
				ArrayList reached2 = new ArrayList();
				Reach(p2, reached2, p1, p2);
				foreach (PLCVisualPortBase port in reached2)
					rest.Join(port);
				rest.UpdateState();
			}
		}

		private static void Reach(PLCVisualPortBase port, ArrayList reached, PLCVisualPortBase cut1, PLCVisualPortBase cut2)
		{
			if (reached.Contains(port))
				return;
			reached.Add(port);
			foreach (IGoLink link in port.Links)
			{
				PLCVisualPortBase other = link.GetOtherPort(port) as PLCVisualPortBase;
				bool cut = (port == cut1 && other == cut2) || (port == cut2 && other == cut1);
				if (other != null && !cut)
					Reach(other, reached, cut1, cut2);
			}
		}

		// The source is the port that drives the net; the gadget ports of the net's destinations
		// are linked to the source's in the gadgets store (and so in the engine). A new group of
		// one port only finds its source: the port's links are not touched until it joins a net.
		public void UpdateState()
		{
			FindSource();
			GadgetsStore store = m_manager.Document != null ? m_manager.Document.ParentGadgetStore : null;
			if (store == null)
				return;
			IGadgetIOPort source = EnginePort(store, m_source);
			foreach (PLCVisualPortBase port in DestPorts)
			{
				IGadgetIOPort dest = EnginePort(store, port);
				// a box input, or a right ladder variable
				System.Collections.Generic.List<GadgetIOPort.GadgetIOPortSource> sources = dest is GadgetIOPort ? (dest as GadgetIOPort).PortSources : dest is VariableGadgetIOPort ? (dest as VariableGadgetIOPort).PortSources : null;
				if (sources == null)
					continue;
				foreach (GadgetIOPort.GadgetIOPortSource old in sources.ToArray())
				{
					if (old.Port != source)
						dest.Disconnect(old.Port, true, false, false);
				}
				if (source != null && !dest.IsPortConnected(source))
					dest.Connect(source, true, false, false);
			}
		}

		private void FindSource()
		{
			m_source = null;
			foreach (PLCVisualPortBase port in m_ports)
			{
				if (port.LogicalDirection == TerminalLogicalDirection.OUT)
				{
					m_source = port;
					break;
				}
			}
		}

		private static IGadgetIOPort EnginePort(GadgetsStore store, PLCVisualPortBase port)
		{
			if (port is PLCVisualTerminal)
				return (port as PLCVisualTerminal).IOPort;
			if (port is PLCVisualVariableTerminal)
				return store.GetPort((port as PLCVisualVariableTerminal).VariableGuId);
			return null;
		}
	}
}
