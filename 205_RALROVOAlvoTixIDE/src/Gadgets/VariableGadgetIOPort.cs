/*
 * Represents a variable gadget's port as a list of sources, each pairing a connected port with a
 * flag that is set when the link was made through the variable-GUID overload. The Connect
 * overloads turn GUIDs or terminal names into ports through the gadgets store and then pass them
 * to the five-argument Connect, which adds the source. The Disconnect overloads remove the
 * matching source, or ask the other port to drop its link to this one when the link is stored on
 * that side. With force set, both parent gadgets get SetInEnginePresence after a change. Queries
 * such as GetConnectedVariable and GetConnectionsCount read the same list.
 */
namespace RALROVO.AlvoTix.IDE.Gadgets
{
    using RALROVO.EvaluationEngine.FBD.Variables;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// IsInput reports false, so other ports treat this as an output; IsInputDirection reports
    /// true, so the term-name Connect stores the link in this port's own list.
    /// </summary>
    public class VariableGadgetIOPort : IGadgetIOPort
    {

        /// <summary>
        /// Used to look up ports by node GUID and terminal name, or by variable GUID; the
        /// Disconnect overloads check it for null.
        /// </summary>
        private GadgetsStore m_parent_gadgets_store = null;

        private VariableGadget m_parent_gadget = null;

        /// <summary>
        /// Connect adds an entry only when neither this list nor the other port already records the
        /// pair, so a link is stored on one side only.
        /// </summary>
        private List<GadgetIOPort.GadgetIOPortSource> m_port_sources;

        /// <summary>
        /// Returns the live list, not a copy, so changes a caller makes here change this port's
        /// connections.
        /// </summary>
        public List<GadgetIOPort.GadgetIOPortSource> PortSources
        {
            get { return m_port_sources; }
        }

        public VariableGadgetIOPort(GadgetsStore p_parent_gadgets_store, VariableGadget p_parent)
        {
            m_parent_gadgets_store = p_parent_gadgets_store;
            m_parent_gadget = p_parent;
            m_port_sources = new List<GadgetIOPort.GadgetIOPortSource>();                           
        }

        /// <summary>
        /// Compares ports by reference and skips null entries.
        /// </summary>
        public bool IsPortConnected(IGadgetIOPort p_port)
        {
            foreach (GadgetIOPort.GadgetIOPortSource port_source in m_port_sources)
            {
                if ((port_source != null) && (port_source.Port == p_port))
                { 
                    return true;
                }
            }

            return false;
        }

        

        /// <summary>
        /// A source matches only when both its parent GUID and its terminal name equal the ones
        /// given.
        /// </summary>
        public bool IsPortConnected(Guid p_node_guid, string p_term_name)
        {
            foreach (GadgetIOPort.GadgetIOPortSource port_source in m_port_sources)
            {
                if ((port_source.Port.GetParentGuid() == p_node_guid) &&
                    (port_source.Port.GetTerminalName() == p_term_name))
                {
                    return true;
                }
            }

            return false;
        }

        public IVariable GetOwnVariable()
        {
            if (m_parent_gadget != null)
            {
                return m_parent_gadget.Variable;
            }

            return null;
        }

        /// <summary>
        /// Only the first source counts: with two sources, only the variable of the earlier-added
        /// port is returned. Returns null when nothing is connected.
        /// </summary>
        public IVariable GetConnectedVariable()
        {
            if (m_port_sources.Count > 0)
            {
                return m_port_sources[0].Port.GetOwnVariable();
            }

            return null;
        }

        public bool IsInputDirection()
        {
            return true;
        }

        public void RealizeConnections()
        {
           
        }

        /// <summary>
        /// True as soon as any connected port has its own variable; false on an empty list.
        /// </summary>
        public bool HasAnyOutputConnection()
        {
            foreach (GadgetIOPort.GadgetIOPortSource port_source in m_port_sources)
            {
                if (port_source.Port.GetOwnVariable() != null)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsAnythingConnected()
        {
            if (m_port_sources.Count > 0)
            {
                return true;
            }

            return false;
        }

        public void DisconnectAll()
        {
            m_port_sources.Clear();
        }

        /// <summary>
        /// The matches are gathered first because Disconnect removes entries from m_port_sources,
        /// and removing from the list while enumerating it would throw InvalidOperationException.
        /// </summary>
        public bool DisconnectNode(Guid p_guid, bool p_force, bool p_also_visual, bool p_save_undo)
        {
            System.Collections.ArrayList ports_to_disconnect = new System.Collections.ArrayList();

            foreach (GadgetIOPort.GadgetIOPortSource port_source in m_port_sources)
            {
                if (port_source.Port.GetParentGuid() == p_guid)
                {
                    ports_to_disconnect.Add(port_source.Port);
                }               
            }

            foreach (IGadgetIOPort port in ports_to_disconnect)
            {
                Disconnect(port, p_force, p_also_visual, p_save_undo);
            }

            return false;
        }

        public bool DisconnectVariable(Guid p_guid, bool p_force, bool p_also_visual, bool p_save_undo)
        {
            // ToArray takes a snapshot so Disconnect can remove entries while the loop runs.
            foreach (GadgetIOPort.GadgetIOPortSource port_source in m_port_sources.ToArray())
            {
                if (port_source.Port.GetParentGuid() == p_guid)
                {
                    Disconnect(port_source.Port, p_force, p_also_visual, p_save_undo);
                }
            }

            return false;
        }

        public void SetVisualTerminalStatus()
        {
           
        }

        public int GetConnectionsCount()
        {
            return m_port_sources.Count;
        }

        /// <summary>
        /// Returns the first source whose port is the same reference, or null.
        /// </summary>
        private GadgetIOPort.GadgetIOPortSource GetIOPortSource(IGadgetIOPort port)
        {
            foreach (GadgetIOPort.GadgetIOPortSource src in m_port_sources)
            {
                if (src.Port == port)
                { 
                    return src;
                }
            }

            return null;
        }

        #region IGadgetIOPort Members


        public IGadget ParentGadget
        {
            get
            {
                return m_parent_gadget;
            }
        }

        /// <summary>
        /// Links made through this overload have variableInLadder set to false.
        /// </summary>
        public bool Connect
                (IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo)
        {
            return Connect(p_other_port, p_force, p_visual, p_save_undo, false);
        }

        public bool Connect
            (IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo, bool variableInLadder)
        {
            // Checking both directions keeps the pair from being recorded on both ports. Null,
            // self and existing links are all refused.
            if ((p_other_port != null) &&
                (p_other_port != this) &&
                (IsPortConnected(p_other_port) == false) &&
                (p_other_port.IsPortConnected(this) == false))
            {
                // A port whose parent GUID is empty is refused after the duplicate checks, and
                // nothing is added.
                if (p_other_port.GetParentGuid() == Guid.Empty)
                {
                    return false;
                }

                m_port_sources.Add(new GadgetIOPort.GadgetIOPortSource(
                        p_other_port, variableInLadder));

                // Only after the source is stored are both gadgets' engine presence refreshed.
                if (p_force)
                {
                    m_parent_gadget.SetInEnginePresence();
                    p_other_port.ParentGadget.SetInEnginePresence();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Because IsInputDirection returns true, the port found in the store is passed to this
        /// port's Connect, so the link is recorded here.
        /// </summary>
        public bool Connect(Guid p_node_guid, string p_term_name, bool p_force, bool p_visual, bool p_save_undo)
        {
            if (IsInputDirection() == true)
            {
                return Connect(m_parent_gadgets_store.GetPort(p_node_guid, p_term_name), p_force, p_visual, p_save_undo);
            }
            else
            {
                return m_parent_gadgets_store.GetPort(p_node_guid, p_term_name).Connect(
                    this, p_force, p_visual, p_save_undo);
            }
        }

        /// <summary>
        /// Links resolved by variable GUID are stored with variableInLadder set to true.
        /// </summary>
        public bool Connect(Guid p_variable_guid, bool p_force, bool p_visual, bool p_save_undo)
        {
            IGadgetIOPort port = m_parent_gadgets_store.GetPort(p_variable_guid);

            return Connect(port, p_force, p_visual, p_save_undo, true);
        }

        public bool Disconnect
                (IGadgetIOPort p_other_port, bool p_force, bool p_visual, bool p_save_undo)
        {
            // Finds the source by reference equality; the same lookup picks the entry to remove.
            if (GetIOPortSource(p_other_port) != null)
            {
                m_port_sources.Remove(GetIOPortSource(p_other_port));

                if (p_force == true && m_parent_gadgets_store != null)
                {
                    m_parent_gadget.SetInEnginePresence();
                    p_other_port.ParentGadget.SetInEnginePresence();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the node gadget's named port and removes the link from whichever side records it.
        /// If this side does not hold it, the call goes to the other port, which drops a link it
        /// stores to this one.
        /// </summary>
        public bool Disconnect(Guid p_node_guid, string p_term_name, bool p_force, bool p_visual, bool p_save_undo)
        {
            if (m_parent_gadgets_store != null)
            {
                if (m_parent_gadgets_store.GetNodeGadget(p_node_guid) != null)
                {
                    IGadgetIOPort port = m_parent_gadgets_store.GetNodeGadget(p_node_guid).GetIOPort(p_term_name);

                    if (port != null)
                    {
                        if (IsPortConnected(port))
                        {
                            return Disconnect(port, p_force, p_visual, p_save_undo);
                        }
                        else
                        {
                            return port.Disconnect(this, p_force, p_visual, p_save_undo);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same as the node overload, but the port is found by variable GUID, so the link may be
        /// stored on either side.
        /// </summary>
        public bool Disconnect(Guid p_variable_guid, bool p_force, bool p_visual, bool p_save_undo)
        {
            IGadgetIOPort port = m_parent_gadgets_store.GetPort(p_variable_guid);

            if (port != null)
            {
                if (IsPortConnected(port))
                {
                    return Disconnect(port, p_force, p_visual, p_save_undo);
                }
                else
                {
                    return port.Disconnect(this, p_force, p_visual, p_save_undo);
                }
            }

            return false;
        }

        /// <summary>
        /// A null port is accepted. Any input port is refused, and an output port is refused unless
        /// its variable has the same runtime type as this one. Example: an output port whose
        /// variable has the same type as this port's makes AcceptType true, so the result is true.
        /// </summary>
        public bool CanConnect(IGadgetIOPort p_port)
        {
            if (p_port != null)
            {
                if ((p_port.IsInput() == false && !AcceptType(p_port.GetOwnVariable())) ||
                   p_port.IsInput() == true)
                {
                    return false;
                }
            }
            return true;
        }
        
        #endregion

        /// <summary>
        /// Requires the two runtime types to be exactly equal, so a variable of a derived type is
        /// rejected. A null variable on either side gives false.
        /// </summary>
        public bool AcceptType(IVariable p_variable ) 
        {
            if (p_variable != null && GetOwnVariable() != null && 
                p_variable.GetType().Equals(GetOwnVariable().GetType()))
            {
                return true;
            }
            return false;
        }
        
        #region IIOPort Members

        public IPLCVisualBox GetVisualBox()
        {
            IGadget gadget_owning_this_port = m_parent_gadget;

            return null;
        }

        public bool IsFunctionNode()
        {
            return false;
        }

        public bool IsVariable()
        {
            return true;
        }

        /// <summary>
        /// Uses the parent gadget's GUID, or Guid.Empty when there is no parent gadget. Connect
        /// refuses ports that report Guid.Empty.
        /// </summary>
        public Guid GetParentGuid()
        {
            if (m_parent_gadget != null)
            {
                return m_parent_gadget.GetParentGuid();
            }

            return Guid.Empty;
        }

        public string GetTerminalName()
        {
            return ""; 
        }

        /// <summary>
        /// Reporting false lets another port's CanConnect treat this as an output and move on to
        /// the type check.
        /// </summary>
        public bool IsInput()
        {
            return false;
        }

        public bool IsInManualMode()
        {
            return false;
        }

        public bool IsNegated()
        {
            return false;
        }

        public bool IsParameter()
        {
            return false;
        }

        #endregion
    }
}
