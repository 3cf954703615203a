/*
 * Defines the common state of a function block's input and output points: the parent node, name,
 * attached variable, default value, enabled status and allowed connection types. Status, attached
 * variable and default value are written under one lock, and changes raise OnStatusChanged or
 * OnVariableChanged. SaveToXML writes a "Terminal" element whose content depends on whether the
 * terminal is an input, output or slave. The static SafeTypeCast helpers unwrap
 * TransparentTerminal chains first, so the IsInput, IsOutput, IsSlave and IsParameter checks see
 * through wrappers. SlaveTerminal adds optional boolean negation by wrapping the attached variable
 * in a BoolNegatorVariable.
 */
using System;
using System.Xml;

namespace RALROVO.EvaluationEngine.FBD.Terminals
{
/// <summary>
/// Zakladni trida pro vstupni a vystupni elementy FB.
/// </summary>
public abstract class Terminal
{
  private FunctionNode                                    m_parent_node;
  private Guid                                            m_variable_access_guid;
  protected string                                        m_name;
  private RALROVO.EvaluationEngine.FBD.Variables.IVariable    m_variable;
  /// <summary>
  /// Guards m_status, m_variable and m_default_value in the locked accessors below.
  /// </summary>
  private object                                          m_access_lock = new Object();
  protected RALROVO.EvaluationEngine.FBD.Variables.IVariable  m_default_value;
  private TerminalStatus                                  m_status;  
  private TerminalPresence                                m_presence;
  /// <summary>
  /// Null when the parameterless constructor is used.
  /// </summary>
  private readonly System.Type[]                          m_allowed_connection_types;
  private int                                             m_terminal_order;

  /// <summary>
  /// Event se vyvola v pripade zmeny promene terminalu.
  /// </summary>
  public event VariableChangedDelegate                    OnVariableChanged;

  /// <summary>
  /// Event se vyvola v pripade zmeny stavu terminalu.
  /// </summary>
  public event StatusChangedDelegate                      OnStatusChanged;


  /// <summary>
  /// Vraci seznam typu prenesenych atributu, ktere muze terminal pouzivat.
  /// </summary>
  public virtual System.Type[] AllowedConnectionTypes
  {
    get { return m_allowed_connection_types; }
  }

  /// <summary>
  /// Vraci rodicovsky node tohoto objektu.
  /// </summary>
  public virtual FunctionNode ParentNode
  {
    get { return m_parent_node; }
  }

  /// <summary>
  /// Vraci guid datoveho pristupoveho objektu, ktery je asociovan s danym terminalem.
  /// </summary>
  public virtual Guid VariableAccessGUID
  {
    get { return m_variable_access_guid; }
    set { m_variable_access_guid = value; }
  }

  public virtual string Name
  {
    get { return m_name; }
  }

  public int TerminalOrder
  {
    get { return m_terminal_order; }
    set { m_terminal_order = value; }
  }

  /// <summary>
  /// Vraci stav daneho terminalu.
  /// </summary>
  public virtual TerminalStatus Status
  {
    get
    {
      TerminalStatus result;

      lock (m_access_lock)
      {
        result = m_status;
      }

      return result;
    }
    set
    {
      lock (m_access_lock)
      {        
        // Only a real change stores the value and raises OnStatusChanged; setting the same status
        // again does nothing.
        if (m_status != value)
        {
          m_status = value;
          
          // Any terminal that is not an output, even one wrapped in TransparentTerminal, loses its
          // attached variable whenever its status changes, so it must be reattached afterwards;
          // outputs keep their computed variable.
          if (SafeTypeCastToOutputTerminal(this) == null)
          {
            m_variable = null;
          }

          // The handler runs while m_access_lock is held.
          if (OnStatusChanged != null)
          {
            OnStatusChanged(this, m_status);
          }
        }
      }
    }
  }

  public virtual TerminalPresence Presence
  {
    get { return m_presence; }
  }

  public override string ToString()
  {
    if (m_name != null) return m_name; 
    else return "undefined terminal";
  }

  /// <summary>
  /// Evaluation reads Variable, which subclasses may override (SlaveTerminal returns its negator
  /// here); AttachedVariable in this class returns the stored variable itself.
  /// </summary>
  public virtual RALROVO.EvaluationEngine.FBD.Variables.IVariable Variable
  {
    get { return m_variable; }
  }

  public virtual RALROVO.EvaluationEngine.FBD.Variables.IVariable AttachedVariable
  {
    get
    {
      return m_variable;
    }
    set
    {
      lock (m_access_lock)
      {
        m_variable = value;

        // Raised on every assignment, even when the same variable is set again, and while the lock
        // is held.
        if (OnVariableChanged != null)
        {
          OnVariableChanged(this, m_variable);
        }
      }
    }
  }

  /// <summary>
  /// Hook for terminals that wrap the attached variable; the base class builds nothing.
  /// </summary>
  public virtual void CreateTransformationVariables()
  {}

  public virtual RALROVO.EvaluationEngine.FBD.Variables.IVariable DefaultValue
  {
    get
    {
      RALROVO.EvaluationEngine.FBD.Variables.IVariable result;
      lock (m_access_lock)
      {
        result = m_default_value;
      }

      return result;
    }
    set
    {
      lock (m_access_lock)
      {
        m_default_value = value;
      }
    }
  }

  /// <summary>
  /// Parametrizovany konstruktor, inicializuje objekt predanymi parametry.
  /// </summary>
  /// <param name="parameters">Parametry terminalu.</param>
  public Terminal(TerminalParameters parameters)
  {
    // Terminal order is not taken from the parameters and starts at 0.
    m_parent_node = parameters.ParentNode;
    m_name = parameters.Name;
    m_variable = parameters.Variable;
    m_status = parameters.Status;
    m_presence = parameters.Presence;
    m_allowed_connection_types = parameters.AllowedConnectionTypes;
    m_default_value = parameters.DefaultValue;
    m_terminal_order = 0;
  }


  /// <summary>
  /// A bare terminal starts disabled, with an empty name, no variable and presence OnlyDefault.
  /// </summary>
  protected Terminal()
  {
    m_parent_node = null;
    m_name = "";
    m_variable = null;
    m_status = TerminalStatus.Disabled;
    m_presence = TerminalPresence.OnlyDefault;
    m_allowed_connection_types = null;
    m_default_value = null;
    m_terminal_order = 0;
  }

  #region Serializable

  public virtual void SaveToXML(XmlWriter text_writer, string trim_start)
  {
    bool isNegated = false;
    bool isAttachedIndirectly = false;
    bool isCustomized = false;

    // Negation and indirect attachment exist only on slave terminals, so for other terminals both
    // flags stay false and nothing is skipped.
    SlaveTerminal st = Terminal.SafeTypeCastToSlaveTerminal(this);
    if (st != null)
    {
      isNegated = st.Negated;
      isAttachedIndirectly = st.AttachedIndirectly;
      if (st.IsInput)
      {
        // Compares references: an input counts as customized only when its attached variable is a
        // different object from its default value.
        isCustomized = (this.AttachedVariable != null && this.AttachedVariable != this.DefaultValue);
      }
      // An input slave that is disabled, not negated and still on its default carries nothing
      // worth storing, so no element is written; e.g. a disabled enable input left at its default
      // leaves no trace in the XML.
      if (!isNegated && !isCustomized && st.IsInput && this.Status == TerminalStatus.Disabled)
      {
        return;
      }
    }

    text_writer.WriteStartElement("Terminal");
      text_writer.WriteAttributeString("Name", m_name);
      // the enum carries the box libraries' other names for its two values: write the engine's own
      text_writer.WriteAttributeString("Status", m_status == TerminalStatus.Disabled ? "Disabled" : "Enabled");

      if (isNegated)
      {
        text_writer.WriteAttributeString("Negated", XmlConvert.ToString(isNegated));
      }

      // Only the GUID of a non-default attached variable is written, not its value; outputs are
      // excluded because their variable goes into ComputedValue.
      if (!this.IsOutput && this.AttachedVariable != null && this.AttachedVariable != this.DefaultValue)
      {
        text_writer.WriteAttributeString("AttachedVariable", XmlConvert.ToString(this.AttachedVariable.GUID));

        if (isAttachedIndirectly)
        {
          text_writer.WriteAttributeString("AttachedIndirectly", XmlConvert.ToString(st.AttachedIndirectly));
        }
      }

      // Inputs never store a default value here; their default is compared by reference above
      // instead.
      if (this.DefaultValue != null && !this.IsInput)
      {
        text_writer.WriteStartElement("DefaultValue");
          this.DefaultValue.SaveToXML(text_writer, true, trim_start);
        text_writer.WriteEndElement();
      }

      // Outputs store both the computed variable and their OutputMode; the SafeTypeCast also
      // unwraps a TransparentTerminal, matching the IsOutput check.
      if (this.IsOutput)
      {
        text_writer.WriteStartElement("ComputedValue");
          this.m_variable.SaveToXML(text_writer, true, trim_start);
        text_writer.WriteEndElement();

        text_writer.WriteStartElement("OutputMode");
          Terminal.SafeTypeCastToOutputTerminal(this).OutputMode.SaveToXML(text_writer, true, trim_start);
        text_writer.WriteEndElement();
      }

    text_writer.WriteEndElement();
  }
  #endregion

  #region Utils

  /// <summary>
  /// Follows InnerTerminal until a terminal that is not a TransparentTerminal is reached; a null
  /// argument passes through unchanged.
  /// </summary>
  private static Terminal GetBasicTerminal(Terminal terminal)
  {
    while (terminal is TransparentTerminal)
    {
      terminal = (terminal as TransparentTerminal).InnerTerminal;
    }

    return terminal;
  }

  /// <summary>
  /// Returns null both for objects that are not terminals and for terminals of another kind, so
  /// callers test the result for null.
  /// </summary>
  public static OutputTerminal SafeTypeCastToOutputTerminal(object t)
  {
    return GetBasicTerminal(t as Terminal) as OutputTerminal;
  }

  public static InputTerminal SafeTypeCastToInputTerminal(object t)
  {
    return GetBasicTerminal(t as Terminal) as InputTerminal;
  }

  public static SlaveTerminal SafeTypeCastToSlaveTerminal(object t)
  {
    return GetBasicTerminal(t as Terminal) as SlaveTerminal;
  }

  public static Terminal SafeTypeCastToBasicTerminal(object t)
  {
    return GetBasicTerminal(t as Terminal);
  }

  public static ParameterTerminal SafeTypeCastToParameterTerminal(object t)
  {
    return GetBasicTerminal(t as Terminal) as ParameterTerminal;
  }

  public bool IsSlave
  {
    get
    {
      return Terminal.SafeTypeCastToSlaveTerminal(this) != null;
    }
  }

  public bool IsInput
  {
    get
    {
      return Terminal.SafeTypeCastToInputTerminal(this) != null;
    }
  }

  public bool IsParameter
  {
    get
    {
      return Terminal.SafeTypeCastToParameterTerminal(this) != null;
    }
  }

  public bool IsOutput
  {
    get
    {
      return Terminal.SafeTypeCastToOutputTerminal(this) != null;
    }
  }

  public bool IsTransparent
  {
    get
    {
      // Exact type check: unlike the other Is properties this does not unwrap, and it is false for
      // subclasses of TransparentTerminal.
      return this.GetType() == typeof(TransparentTerminal);
    }
  }

  #endregion
}

/// <summary>
/// Trida terminalu je predkem terminalu, ktere se pouzivaji pro vstupni parametry. Na rozdil od normalniho vstupniho terminalu
/// tyto vstupni terminaly existuji stale a neni u nich vyzadovana pritomnost.
/// </summary>
public class SlaveTerminal : Terminal
{
  /// <summary>
  /// Built only by CreateTransformationVariables; it stays null until that is called with Negated
  /// set and a variable attached.
  /// </summary>
  private RALROVO.EvaluationEngine.FBD.Variables.BoolNegatorVariable m_negated_value;
  private bool m_negated;
  private bool m_attached_indirectly; //shows the attached variable was gotten/deduced from a window variable (neccessary for txtFBD2)

  public bool Negated
  {
    get { return m_negated; }
    set { m_negated = value; }
  }

  public bool AttachedIndirectly
  {
    get { return m_attached_indirectly; }
    set { m_attached_indirectly = value; }
  }

  public SlaveTerminal(TerminalParameters parameters): base(parameters)
  {
    m_negated_value = null;
    m_negated = false;
    m_attached_indirectly = false;
  }

  /// <summary>
  /// When negated, evaluation reads the negator and not the attached variable, so
  /// CreateTransformationVariables must run after Negated and AttachedVariable are set; otherwise
  /// this returns null or a negator over a previous variable.
  /// </summary>
  public override RALROVO.EvaluationEngine.FBD.Variables.IVariable Variable
  {
    get
    {
      if (m_negated)
      {
        return m_negated_value;
      }
      else
      {
        return base.Variable;
      }
    }
  }

  /// <summary>
  /// Rebuilds the negator over the current attached variable, or clears it when negation is off or
  /// nothing is attached.
  /// </summary>
  public override void CreateTransformationVariables()
  {
    if (m_negated == true && this.AttachedVariable != null)
    {
      m_negated_value = new RALROVO.EvaluationEngine.FBD.Variables.BoolNegatorVariable(this.AttachedVariable);
    }
    else
    {
      m_negated_value = null;
    }
  }
}

}
