/*
 * Represents a variable in the function block editor as a gadget with a single I/O port, and keeps
 * that port's connections in step with variable binding nodes in the evaluation engine.
 * ConnectPorts rebuilds port links from the binding nodes already stored for the variable.
 * SetInEnginePresence goes the other way: it creates a binding node for each connected source that
 * lacks one, or removes the variable's binding when nothing is connected. The parent gadget store
 * supplies the engine and every binding-node lookup.
 */
using System;
using System.Xml;
using System.Collections;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	public class VariableGadget:IGadget
	{
    private EvaluationEngine.FBD.Evaluation m_engine;
		private GadgetsStore m_parent;
    private EvaluationEngine.FBD.Variables.IVariable m_variable;
		private ArrayList m_binding_nodes;
		private VariableGadgetIOPort m_port;
		private IPLCVisualBox m_visual_box;
    private bool m_selected;
    // variable - also the owner of the port
    public EvaluationEngine.FBD.Variables.IVariable Variable{ set{m_variable=value;} get{return m_variable;} }
		public IGadgetIOPort Port{get{return m_port;}}

		

	#region Constructors /////////////////////////////////////////
		public VariableGadget(EvaluationEngine.FBD.Variables.IVariable p_variable, GadgetsStore p_parent, EvaluationEngine.FBD.Variables.VariableBindingNode p_binding_node)
		{
			m_variable = p_variable;
			m_parent = p_parent;
			m_selected = false;
			// The port gets the parent store even when it is null; without a parent the engine
			// reference stays null.
			m_port = new VariableGadgetIOPort(m_parent, this);
      if(m_parent != null)
        m_engine = m_parent.Engine;
		}
	#endregion //////////////////////////////////////////////////

		//Destroys all connection points and disconnects
		public void Disconnect()
		{
			m_port.DisconnectAll();
		}

    /// <summary>
    /// Drops only the port links that belong to the given gadget, which is identified by its parent
    /// GUID.
    /// </summary>
    public void RemoveGadgetConnections(Gadget p_gadget, bool p_force, bool p_also_visual, bool p_save_undo)
    {
      m_port.DisconnectNode(p_gadget.GetParentGuid(), p_force, p_also_visual, p_save_undo);
    }

    public void RemovePortConnections(IGadgetIOPort p_port, bool p_force, bool p_also_visual, bool p_save_undo)
    {
      m_port.Disconnect(p_port, p_force, p_also_visual, p_save_undo);
    }

    public bool IsPortConnected(IGadgetIOPort p_port)
    {
      return m_port.IsPortConnected(p_port);
    }

    /// <summary>
    /// Rebuilds links from stored state: for each non-null binding node of this variable GUID, the
    /// terminal source port behind its "src" input is connected to this port, passing on the force,
    /// visual and undo flags. Nothing happens without a parent store, variable or port.
    /// </summary>
    public void ConnectPorts(bool p_force, bool p_visual, bool p_save_undo)
    {
      if(m_parent != null && m_variable != null && m_port != null)
      {
        EvaluationEngine.FBD.Variables.VariableBindingNode[] binding_nodes = m_parent.GetVariableBindingNodes(this.m_variable.GUID, false); 
        foreach(EvaluationEngine.FBD.Variables.VariableBindingNode node in binding_nodes)
        {
          if(node != null)
          {
            //there should be only one source connection here
            this.m_port.Connect(m_parent.FindTerminalSourcePort(node.Inputs["src"]), p_force, p_visual, p_save_undo);
          }
        }
      }
    }
 
		#region Gadget Interface ////////////////////////////////////

    GadgetsStore IGadget.ParentGadgetsStore
    {
      get { return m_parent; }
      set { }
    }

	  public bool Selected{get{return m_selected;}}
		public IPLCVisualBox VisualBox
		{
			get{ return m_visual_box; }
			set { m_visual_box = null; }
		}

		public Guid GenerateSelf()
		{
			return this.SetInEnginePresence();
		}

    /// <summary>
    /// Creates a binding node only for sources that own a variable and have no node yet for the
    /// pair of this variable and the source variable, so repeated calls add no duplicates.
    /// source.ToLadder is passed through unchanged, and the result is always Guid.Empty.
    /// </summary>
    public Guid SetInEnginePresence()
    {
      if(m_port.IsAnythingConnected())
      {
        foreach(GadgetIOPort.GadgetIOPortSource source in m_port.PortSources)
        {
          //First ensure a binding node doesnt already exist
          if(source.Port.GetOwnVariable() != null && m_parent.GetVariableBindingNode(m_port.GetOwnVariable().GUID, source.Port.GetOwnVariable().GUID, false) == null)
          {
            //Since this binding node is not already present, replicate in engine
            //Create the binding node in engine, and ensrue it is not also created
            //as a visualnode
            m_parent.CreateVariableBindingNode(m_port.GetOwnVariable().GUID, source.Port.GetOwnVariable().GUID, true, source.ToLadder);
          }
        }
      }
      else
      {
        // With no connections left, the binding stored for this variable is removed.
        m_parent.RemoveVariableBindingNode(m_port.GetOwnVariable().GUID, true);
      }

      return Guid.Empty;
    }

    /// <summary>
    /// Falls back to Guid.Empty when no variable is set, so SaveToXML then writes the empty GUID.
    /// </summary>
    public Guid GetParentGuid()
    {
      if(Variable != null)
        return Variable.GUID;
      else return Guid.Empty;
    }

		//This is Variable Specific - saves the item's characteristics in a file
		public void SaveToXML(XmlTextWriter p_xml_writer)
		{
      // Writes only an attribute, so the caller must already have an element start tag open on the
      // writer.
      p_xml_writer.WriteAttributeString("VariableGuid", this.GetParentGuid().ToString());
		}
    #endregion /////////////////////////////////////////////////
	}
}
