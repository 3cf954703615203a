/*
 * Wraps an engine variable item for display in a property grid, exposing its name, value, type,
 * timestamps, quality and communication details as properties grouped by category. OPCVisible and
 * CheckedSelection are the only settable properties, and only OPCVisible writes through to the
 * item. Each getter reads the item at call time, so the grid shows current values.
 */
using System;
using System.ComponentModel;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{

/// <summary>Class used to display variable properties.</summary>
public class Variable
{
  /// <summary>
  /// Selection flag that lives only in this wrapper and is never written to the item.
  /// </summary>
  private bool m_checked_selection;

  private EvaluationEngine.FBD.Variables.VariableItem m_item;

  /// <summary>
  /// DisplayableOnOPC
  /// </summary>
  [CategoryAttribute("Data")]
  public bool OPCVisible
  {
    get { return m_item.OPCVisible; }
    set { m_item.OPCVisible = value; }
  }

  [CategoryAttribute("Appearance")]
  public string VariableNamePrefix
  {
    get { return m_item.VariableNamePrefix; }
  }

  [CategoryAttribute("Appearance")]
  public string Name
  {
    get { return m_item.EngineVariable.Name; }
  }

  [CategoryAttribute("Data")]
  public string Value
  {
    get { return m_item.EngineVariable.GetStringValue(null); }
  }

  [CategoryAttribute("Appearance")]
  public string Unit
  {
    get { return m_item.EngineVariable.Unit; }
  }

  [CategoryAttribute("Data")]
  public string Type
  {
    get { return JalmeDor.SCADA.Runtime.Shared.Auxiliary.GetTypeString(m_item.EngineVariable.UnderlyingType); }
  }

  [CategoryAttribute("Data")]
  public DateTime UpdateTime
  {
    get 
    { 
      // ToLocalTime treats a value of unspecified kind as UTC and leaves one already marked local
      // unchanged.
      DateTime utc = m_item.EngineVariable.ValueAttrs.RuntimeAttributes.Time;
      return utc.ToLocalTime();

    }
  }

  [CategoryAttribute("Data")]
  public string Quality
  {
    get { return m_item.EngineVariable.ValueAttrs.RuntimeAttributes.Quality.ToString(); }
  }

  [CategoryAttribute("Data")]
  public string Blocks
  {
    get 
    { 
      // "N/A" marks items without a communication variable.
      if(m_item.CommunicationVariable != null)
        return m_item.CommunicationVariable.CommunicationBlock.ToString();
      else
        return "N/A";
    }
  }

  [CategoryAttribute("Data")]
  public string VariableOrigin
  {
    get { return m_item.VariableOrigin.ToString(); }
  }

  public bool CheckedSelection
  {
    get{ return m_checked_selection; }
    set{ m_checked_selection = value; }
  }

  public bool FUPLAVisibleSelection
  {
    //pick up the value only if it is a dependant variable
    get
    {
      // Returns true when the variable has no output terminal or its terminal is still in DESIGN
      // status, and false for any other status.
      EvaluationEngine.FBD.Terminals.OutputTerminal output = EvaluationEngine.FBD.Variables.VariableItem.ExtractOutputTerminal(m_item.EngineVariable, m_item.VariableOrigin);
      if(output == null || output.Status == EvaluationEngine.FBD.Terminals.TerminalStatus.DESIGN)
      {
        return true;
      }
      else
      {
        return false;
      }
    }
  }

  [CategoryAttribute("Communication")]
  public string CommAddressRead
  {
    get
    {
      // "(none)" is shown when the item has no communication variable; otherwise the read address
      // string is shown.
      if(m_item.CommunicationVariable != null)
        return m_item.CommunicationVariable.CommunicationParameters.ReadAddressString;
      else
        return "(none)";
    }
  }

  [CategoryAttribute("Communication")]
  public string CommAddressWrite
  {
    get
    {
      if(m_item.CommunicationVariable != null)
        return m_item.CommunicationVariable.CommunicationParameters.WriteAddressString;
      else
        return "(none)";
    }
  }

  /// <summary>
  /// Hidden from the property grid; gives code direct access to the wrapped item.
  /// </summary>
  [Browsable(false)]
  public EvaluationEngine.FBD.Variables.VariableItem DataStoreItem
  {
    get
    {
      return m_item;
    }
  }

  /// <summary>
  /// M if variable is controlled by output terminal OutputMode == True (if variable is a member of a function node)
  /// A otherwise
  /// </summary>
  public string ManualMode
  {
    get
    {
      // Only function block inputs can report M. The output terminal with the same short name is
      // looked up, taking the part after the last dot, e.g. "FB1.Enable" gives "Enable", while a
      // name without a dot is used whole. Any exception during the lookup or value read is
      // swallowed and yields A.
      if(m_item != null && m_item.VariableOrigin == EvaluationEngine.FBD.Variables.VariableOrigin.FUNCTION_BLOCK_INPUT)
      {
        EvaluationEngine.FBD.FunctionNode node = m_item.ParentNode;
        if(node != null)
        {
          try
          {
            EvaluationEngine.FBD.Terminals.OutputTerminal terminal = node.Outputs[m_item.EngineVariable.Name.Substring(m_item.EngineVariable.Name.LastIndexOf('.') + 1)] as EvaluationEngine.FBD.Terminals.OutputTerminal;
            if(terminal != null && terminal.OutputMode.GetInt64Value() == (long)EvaluationEngine.FBD.Terminals.OutputMode.Manual)
              return "M";
          }
          catch{}        
        }
      }
      return "A";
    }
  }


  /// <summary>class constructor</summary>
  public Variable(EvaluationEngine.FBD.Variables.VariableItem item)
  {
    // ManualMode is the only getter that checks the item for null; the others dereference it
    // directly.
    m_item = item;
    m_checked_selection = false;
  }

} // end of Variable

} /* namespace RALROVO.AlvoTix.IDE.VariablesAccess */
