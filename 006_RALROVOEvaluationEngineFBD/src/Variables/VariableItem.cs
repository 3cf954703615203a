using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using RALROVO.EvaluationEngine.FBD.Terminals;

namespace RALROVO.EvaluationEngine.FBD.Variables
{
  /// <summary>
  /// Binds an engine variable to its origin (software, hardware or a node) and tracks a timed
  /// write/read wait state.
  /// </summary>
  public class VariableItem
  {
    #region Private members.
    // Variables attached to the item.
    private IVariable m_engine_variable;
    private CommunicationVariable m_communication_variable;
    // The node that "owns" this variable item.
    private FunctionNode m_parent_node;
    // GUID used for variable access
    private Guid m_access_guid;
    #region Writing state fields.
    private DateTime m_writing_state_waiting_expiration;
    private WritingState m_writing_state;
    private object m_writing_state_lock = new object();
    #endregion
    private VariableOrigin m_variable_origin;
    private string m_variable_name_prefix;
    private bool m_opc_visible;
    #endregion

    #region Constructor methods.
    public VariableItem(IVariable engine_variable):
      this(engine_variable, null, null, VariableOrigin.SW)
    {
      m_variable_name_prefix = "SW";
    }

    public VariableItem(IVariable engine_variable, string name_prefix,
      VariableOrigin origin):
      this(engine_variable, null, null, origin)
    {
      m_variable_name_prefix = name_prefix;
    }

    /// <summary>
    /// Hardware items require a communication variable, and CopyCommError is set after the private
    /// constructor has reset it to false.
    /// </summary>
    public VariableItem(IVariable engine_variable, CommunicationVariable communication_variable):
      this(engine_variable, communication_variable, null, VariableOrigin.HW)
    {
      if(communication_variable == null)
        throw new ArgumentException("The communication_variable cannot be null", "communication_variable");
      m_variable_name_prefix = "HW";
      engine_variable.CopyCommError = true;
    }

    /// <summary>
    /// Node-owned items may not use the SW or HW origins; the engine variable is also linked back
    /// to its owning node.
    /// </summary>
    public VariableItem(IVariable engine_variable, FunctionNode parent_node, VariableOrigin variable_origin) :
      this(engine_variable, null, parent_node, variable_origin)
    {
      if(parent_node == null)
        throw new ArgumentException("The parent_node cannot be null", "parent_node");
      if(variable_origin == VariableOrigin.SW ||
        variable_origin == VariableOrigin.HW)
        throw new ArgumentException("The variable_origin cannot be HW or SW", "variable_origin");
      engine_variable.ParentNode = parent_node;
      m_variable_name_prefix = parent_node.VariableNamePrefix;
    }
    #endregion

    #region Private constructor methods.
    private VariableItem(IVariable engine_variable, CommunicationVariable communication_variable,
      FunctionNode parent_node, VariableOrigin variable_origin)
    {
      // Every constructor passes through here, so a null engine variable is always rejected and
      // CopyCommError always starts false.
      if(engine_variable == null)
        throw new ArgumentException("The engine_variable cannot be null", "engine_variable");
      engine_variable.CopyCommError = false;
      m_access_guid = Guid.Empty;
      m_engine_variable = engine_variable;
      m_communication_variable = communication_variable;
      m_parent_node = parent_node;
      m_variable_origin = variable_origin;
      m_writing_state_waiting_expiration = DateTime.MinValue;
      m_writing_state = WritingState.None;
      m_opc_visible = false;
      m_variable_name_prefix = "";
    }
    #endregion

    #region Static helper methods.
    public static OutputTerminal ExtractOutputTerminal(IVariable variable,
      VariableOrigin origin)
    {
      // Safety vent.
      if(variable == null)
        return null;

      FunctionNode node = variable.ParentNode;
      // Another safety vent...
      if(node != null)
        try
        {
          // The node name prefix is stripped from the variable name, leaving the output's own name
          // after the leading dot is trimmed.
          string name = variable.Name.Substring(node.NodeName.Length);
          name = name.TrimStart('.');
          switch(origin)
          {
            // I know it's ugly, but this is the only solution
            // so far (effect of string delegation), until we
            // figure out something else...
            case VariableOrigin.OutputManualValue:
              // Drops the last 8 characters of the name, e.g. a 12-character name becomes 4
              // characters, to leave the output terminal's name.
              name = name.Substring(0, name.Length - 8); // Removes part
              return Terminal.SafeTypeCastToOutputTerminal(node.Outputs[name]);
            case VariableOrigin.OutputMode:
              // Same approach as the manual-value case, but drops the last 9 characters.
              name = name.Substring(0, name.Length - 9);
              return Terminal.SafeTypeCastToOutputTerminal(node.Outputs[name]);
            case VariableOrigin.OutputAutomaticValue:
              return Terminal.SafeTypeCastToOutputTerminal(node.Outputs[name]);
            default:    // Shouldn't happen...
              return null;
          }
        }
        catch  // Eat it
        {
        }
      return null;
    }
    #endregion

    #region Properties.
    public ValueAccess Access
    {
      // Items without a communication variable are always treated as read-write.
      get { return m_communication_variable != null ?
        m_communication_variable.Access : ValueAccess.ReadWrite; }
    }

    public IVariable EngineVariable
    {
      get { return m_engine_variable; }
    }

    public CommunicationVariable CommunicationVariable
    {
      get { return m_communication_variable; }
    }

    public FunctionNode ParentNode
    {
      get { return m_parent_node; }
    }

    public Guid AccessGUID
    {
      get { return m_access_guid; }
      set { m_access_guid = value; }
    }

    public bool OPCVisible
    {
      get { return m_opc_visible; }
      set { m_opc_visible = value; }
    }

    public string VariableNamePrefix
    {
      get { return m_variable_name_prefix; }
      set { m_variable_name_prefix = value; }
    }
    #endregion

    #region Public properties.
    public object SyncRoot
    {
      get { return m_writing_state_lock; }
    }

    public VariableOrigin VariableOrigin
    {
      get { return m_variable_origin; }
    }

    //
    // Expiration checks are done here, so that this variable could
    // be used in both Synchronous and Asynchronous manners (for instance,
    // with a PC and an OPC). I want the extended variables to be able
    // to be used freely with both servers: PC and OPC. 
    // However, they're only interested in ReadWriting (to and from IO Server and
    // to and from OPC), so that their usage is still generalized.
    public WritingState CurrentWritingState
    {
      // Reading the state also expires it: once the deadline set by WaitForWrite has passed, the
      // state falls back to None.
      get
      {
        lock(m_writing_state_lock)
        {
          if(m_writing_state == WritingState.None)
            m_writing_state_waiting_expiration = DateTime.MinValue;
          else
          {
            // If time has elapsed...
            if(DateTime.UtcNow >= m_writing_state_waiting_expiration)
            {
              m_writing_state_waiting_expiration = DateTime.MinValue;
              m_writing_state = WritingState.None;
            }
          }
          return m_writing_state;
        }
      }
    }
    #endregion

    #region Public/Internal methods
    internal void SetVariables(CommunicationVariable comm_var, IVariable engine_var)
    {
      m_communication_variable = comm_var;
      m_engine_variable = engine_var;
    }

    public void ResetWriteState()
    {
      lock(m_writing_state_lock)
      {
        m_writing_state_waiting_expiration = DateTime.MinValue;
        m_writing_state = WritingState.None;
      }
    }

    public void WaitForWrite()
    {
      lock(m_writing_state_lock)
      {
        // Indicate that a write has been requested...
        m_writing_state_waiting_expiration = DateTime.UtcNow + TimeSpan.FromSeconds(15);
        m_writing_state = WritingState.WaitingForWrite;
      }
    }

    public void WaitForRead()
    {
      // The expiration is not changed here, so a read wait ends at whatever deadline is already
      // set; if only MinValue is set, it ends at the next state check.
      lock(m_writing_state_lock)
        m_writing_state = WritingState.WaitingForRead;
    }

    // Used to clone software variables. Used copy-paste
    // and in the "extended" restart strategy.
    public VariableItem CloneSWItem(bool generate_new_guid)
    {
      // The copy gets the "-Copy" name suffix and is always wrapped as a software item.
      IVariable introm = IVariable.CreateVariable(m_engine_variable, m_engine_variable.Name + "-Copy");
      if(generate_new_guid)
        introm.GUID = Guid.NewGuid();
      return new VariableItem(introm);
    }
    #endregion
  }
}
