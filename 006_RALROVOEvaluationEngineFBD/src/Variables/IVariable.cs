using System;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System.Xml;


namespace RALROVO.EvaluationEngine.FBD.Variables
{
public abstract class IVariable
{
  private FunctionNode    m_parent_node;
  private Guid            m_guid;
  private string          m_name;
  private string          m_unit;
  private SystemVariableType    m_system_type;
  private bool            m_value_set;
  /// <summary>
  /// Never drops below zero; DecrementReferenceCount stops at 0, so an extra decrement returns 0
  /// instead of going negative.
  /// </summary>
  private int             m_reference_count;  ///< Reference count - for SCADA variables only - count of nodes it uses as input/parameter or output

  /// <summary>
  /// Staging attributes that CommitValue implementations pass to TryToReplaceQuality; they only
  /// become current when that method copies them over m_value_attributes.
  /// </summary>
  protected ValueAttributes   m_temp_value_attributes; ///< Atributes pro komunikacni kvalitu
  protected ValueAttributes   m_value_attributes; ///< Atributes pro hodnotu

  /// <summary>
  /// Guards m_value_attributes and the stored value; it is exposed as SyncRoot so callers can hold
  /// it across several reads.
  /// </summary>
  protected object            m_value_access_lock = new Object();
  /// <summary>
  /// A second lock, separate from the value lock, used for ValueSet, SystemType and the reference
  /// count so these can be read while a value update holds SyncRoot.
  /// </summary>
  protected object            m_value_set_lock = new Object();

  private bool                m_CopyCommError = false;

  public bool CopyCommError
  {
      get
      {
          return m_CopyCommError;
      }
      set
      {
          m_CopyCommError = value;
      }
  }

  /// <summary>
  /// Constructor for a new variables (probably in Global Variables)
  /// </summary>
  /// <param name="guid"> unique id for a variable</param>
  public IVariable(FunctionNode parent_node, string name, string unit, Guid guid)
  {
    m_value_attributes.RuntimeAttributes.Quality = ValueQuality.Good; // default pro promenou, kde se nenastavi neco jineho
    m_value_attributes.RuntimeAttributes.Time = DateTime.UtcNow;

    m_parent_node = parent_node;
    m_guid = guid;
    m_name = name;
    m_unit = unit;
    m_system_type =  SystemVariableType.None;
    m_reference_count = 0;
  }

  /// <summary>
  /// Guid.Empty marks a variable that has no identity yet; it can be assigned later through GUID.
  /// </summary>
  public IVariable(FunctionNode parent_node, string name, string unit) : this(parent_node, name, unit, Guid.Empty)
  {
  }

  public abstract Type   UnderlyingType     { get; }

  public object SyncRoot  { get{ return m_value_access_lock; }  }

  public Guid GUID
  {
    get { return m_guid; }
    set { m_guid = value; }
  }

  public string Name
  {
    get { return m_name; }
    set { m_name = value; }
  }

  public string Unit
  {
    get { return m_unit; }
    set { m_unit = value; }
  }

  public bool ValueSet
  {
    get
    {
      bool result;
      lock (m_value_set_lock)
      {
        result = m_value_set;
      }

      return result;
    }
    set
    {
      lock (m_value_set_lock)
      {
        m_value_set = value;
      }
    }
  }

  public SystemVariableType SystemType
  {
    get
    {
      SystemVariableType result;
      lock (m_value_set_lock)
      {
        result = m_system_type;
      }

      return result;
    }
    set
    {
      lock (m_value_set_lock)
      {
        m_system_type = value;
      }
    }
  }
  
  /// <summary>
  /// ValueAttributes is read and written under the value lock so a reader never sees quality from
  /// one update and time from another.
  /// </summary>
  public ValueAttributes ValueAttrs
  {
    get
    {
      ValueAttributes result;
      lock (m_value_access_lock)
      {
        result = m_value_attributes;
      }

      return result;
    }
    set
    {
      lock (m_value_access_lock)
      {
        m_value_attributes = value;
      }
    }
  }


  public FunctionNode ParentNode
  {
    get { return m_parent_node; }
    set { m_parent_node = value; }
  }

  /// <summary>
  /// GetBoolValue, no ValueAttributes
  /// </summary>
  public abstract bool GetBoolValue();

  /// <summary>
  /// GetBoolValue, with ValueAttributes
  /// </summary>
  public abstract bool GetBoolValue(out ValueAttributes value_attribs);

  /// <summary>
  /// GetDoubleValue, no ValueAttributes
  /// </summary>
  public abstract double GetDoubleValue();

  /// <summary>
  /// GetDoubleValue, with ValueAttributes
  /// </summary>
  public abstract double GetDoubleValue(out ValueAttributes value_attribs);
  
  /// <summary>
  /// GetInt64Value, no ValueAttributes
  /// </summary>
  public abstract long GetInt64Value();

  /// <summary>
  /// GetInt64Value, with ValueAttributes
  /// </summary>
  public abstract long GetInt64Value(out ValueAttributes value_attribs);

  /// <summary>
  /// GetStringValue, no ValueAttributes
  /// </summary>
  public abstract string GetStringValue(string formatting_string);

  /// <summary>
  /// GetStringValue with no formatting (181's TPG dialogs)
  /// </summary>
  public string GetStringValue() { return GetStringValue(null); }

  /// <summary>
  /// GetStringValue, with ValueAttributes
  /// </summary>
  public abstract string GetStringValue(string formatting_string, out ValueAttributes value_attribs);
  
  /// <summary>
  /// GetValue, no ValueAttributes
  /// </summary>
  public abstract object GetValue();

  /// <summary>
  /// GetValue, with ValueAttributes
  /// </summary>
  public abstract object GetValue(out ValueAttributes value_attribs);

  /// <summary>
  /// Zkopiruje hodnotu do jine promenne.
  /// </summary>
  /// <param name="destination">cilova promenna</param>
  public abstract void CopyTo(IVariable destination);

  /// <summary>
  /// Zkopiruje hodnotu do komunikacni promenne.
  /// </summary>
  public abstract void CopyTo(CommunicationVariable destination, ValueSelection selection_type);

  /// <summary>
  /// Prevezme hodnotu z komunikacni promenne.
  /// </summary>
  public abstract void CopyFrom(CommunicationVariable source);


  
  public abstract bool XChangedDuringEvaluationAndNewValue();

  /// <summary>
  /// Porovna promennou s komunikacni promennou.
  /// </summary>
  /// <param name="comm_variable">komunikacni variable</param>
  /// <param name="selection">selection</param>
  /// <returns>vysledek porovnani</returns>
  [Obsolete("Pro zjisteni rozdilu pouzivame ChangedDuringEvaluation()")]
  public abstract VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection);

  public abstract void  SetBoolValue(bool val, ValueAttributes value_attribs);
  public abstract void  SetDoubleValue(double val, ValueAttributes value_attribs);
  public abstract void  SetInt64Value(long val, ValueAttributes value_attribs);
  public abstract void  SetStringValue(string val, ValueAttributes value_attribs);
  public abstract void  SetValue(object val, ValueAttributes value_attribs);

  /// <summary>
  /// Prevzaje valueset a castecne i value attributes
  /// </summary>
  /// <param name="set_value_written"></param>
  /// <param name="replace_bad_comm_quality"></param>
  public abstract void  CommitValue(bool set_value_written, bool replace_bad_comm_quality);

  public abstract string GetStringForStorage();
  public abstract void SetFromStorageString(string val);

  /// <summary>
  /// pomocna metoda podle replace_bad_comm_quality zkopiruje kvalitu do ValueAttributes
  /// </summary>
  /// <param name="replace_bad_comm_quality"></param>
  protected void TryToReplaceQuality(bool replace_bad_comm_quality)
  {
    // The staged attributes replace the current ones when the caller forces it, or when the
    // current quality lacks CommError. So a comm error quality is kept unless replace_bad_comm_quality is
    // true.
    if (replace_bad_comm_quality || ((m_value_attributes.RuntimeAttributes.Quality & ValueQuality.CommError) != ValueQuality.CommError))
    {      
        m_value_attributes = m_temp_value_attributes;      
    }
  }

  /// <summary>
  /// Factory for the eight supported value types. Any other type, including null, throws
  /// ArgumentException before anything is built.
  /// </summary>
  public static IVariable CreateVariable(string variable_name, string unit, Guid guid, Type type, object init_value)
  {  
    if (type != typeof(System.Int64)    && 
        type != typeof(System.Double)   && 
        type != typeof(System.String)   && 
        type != typeof(System.Boolean)  &&
        type != typeof(DateTime)        &&
        type != typeof(TPGValue)        &&
        type != typeof(ByteArrayValue)  &&
        type != typeof(AlarmState))
      throw new ArgumentException(string.Format("Allowed types are only double, long, bool, DateTime, TPG, ByteArray and string\nVar.name: {0} type: {1}"
        , variable_name, type != null ? type.ToString() : "null"), "type");

    IVariable result = null;

    if      (type == typeof(System.Double))     result = new DoubleVariable(variable_name, unit, guid, init_value);
    else if (type == typeof(System.Boolean))    result = new BoolVariable(variable_name, unit, guid, init_value);
    else if (type == typeof(System.Int64))      result = new Int64Variable(variable_name, unit, guid, init_value);
    else if (type == typeof(System.String))     result = new StringVariable(variable_name, unit, guid, init_value);
    else if (type == typeof(DateTime))          result = new DateTimeVariable(variable_name, unit, guid, init_value);
    else if (type == typeof(TPGValue))          result = new TPGVariable(variable_name, unit, guid, init_value);
    else if (type == typeof(ByteArrayValue))    result = new ByteArrayVariable(variable_name, unit, guid, init_value);
    else if (type == typeof(AlarmState))        result = new AlarmStateVariable(variable_name, guid, init_value, null);


    return result;
  }

  /// <summary>
  /// Get the type of the variable type
  /// </summary>
  public static System.Type GetVariableType(string typeName)
  {
    // Types from the shared runtime assembly need the assembly name appended, because Type.GetType
    // without one only looks in the calling assembly and mscorlib; it returns null if the type is
    // not found.
    if (typeName.StartsWith(@"RALROVO.JalmeDor.SCADA.Runtime.Shared"))
    {
      typeName += @",RALROVO.NetCore.JalmeDor.SCADA.Runtime.Shared";
    }

    return System.Type.GetType(typeName);
  }

  /// <summary>
  /// CreateVariable z existujici promene
  /// </summary>
  /// <param name="var">existujici promena</param>
  /// <returns>nova promena</returns>
  public static IVariable CreateVariable(IVariable var, string new_name)
  {
    // The copy keeps the source's GUID and unit and takes its current value as the initial value;
    // only the name changes.
    Type type = var.UnderlyingType;

    return CreateVariable(new_name, var.Unit, var.GUID, type, var.GetValue());
  }

  /// <summary>
  /// launch_write_event - pokud se nacitaji hodnoty do promennych, ktere se pak po nejake vyhodnovaci smycce apdejtuji jeste po nactenni, tak toto nebudeme chteit, aby se vyvolal event
  /// </summary>
  public void SetFromStorageString(string val, bool launch_write_event)
  {
    SetFromStorageString(val);

    if (launch_write_event && OnVariableValueChanged != null)
    {
      OnVariableValueChanged(this);
    }
  }

  public override string ToString()
  {
    return GetStringValue(null);
  }

  /// <summary>
  /// Porovna cas posledni aktualizace hodnoty se zadanym casem.
  /// </summary>
  protected VariableComparison CompareUpdateTime(DateTime other)
  {
    // Exact equality is checked first, so the same timestamp gives UpdateSame rather than Older or
    // Newer.
    if (m_value_attributes.RuntimeAttributes.Time == other)
    {
      return VariableComparison.UpdateSame;
    }

    if (m_value_attributes.RuntimeAttributes.Time < other)
    {
      return VariableComparison.UpdateOlder;
    }

    return VariableComparison.UpdateNewer;
  }

  /// <summary>
  /// Ukladani konkretni promenne, zda chceme ukladat guid a odeberat zadany zacatek
  /// </summary>
  public void SaveToXML(XmlWriter text_writer, bool write_guid, string trim_start)
  {
    text_writer.WriteStartElement("Variable");

    if (write_guid)
    {
      text_writer.WriteAttributeString("GUID", XmlConvert.ToString(m_guid));
    }

    string new_name = m_name;
    // Strips a schema prefix only when it really is the start of the name. For example, prefix
    // "S1." turns "S1.Temp" into "Temp" and leaves "Temp" unchanged.
    if (trim_start != null && trim_start != "" && new_name.StartsWith(trim_start))
    {
      new_name = new_name.Substring(trim_start.Length);
    }

    text_writer.WriteAttributeString("Name", new_name);
    text_writer.WriteAttributeString("Type", UnderlyingType.ToString());
    text_writer.WriteAttributeString("Unit", m_unit);

    // The value and its attributes are written under one lock so the saved pair matches.
    lock (m_value_access_lock)
    {
      text_writer.WriteElementString("Value", GetStringForStorage());
      m_value_attributes.SaveToXML(text_writer);
    }

    text_writer.WriteEndElement();
  }

  public void LoadFromXML(XmlReader node_reader, bool launch_write_event)
  {
    string value;

    lock (m_value_access_lock)
    {
      // Reads the "Variable" element's runtime attributes and value text, then applies the value
      // under the same lock.
      m_value_attributes.RuntimeAttributes.LoadFromXML(node_reader, "Variable", out value);
      SetFromStorageString(value);

      if (launch_write_event && OnVariableValueChanged != null)
      {
        OnVariableValueChanged(this);
      }
    }
  }
  
  /// <summary>
  /// event - obsahuje promenny klicova data - guid, jmeno atd.
  /// </summary>
  public event VariableValueChangedDelegate OnVariableValueChanged;

  /// <summary>
  /// pomocna metoda volana v prenesenych variablach, od
  /// </summary>
  /// <param name="set_value_set_flag"></param>
  protected void ValueWritten(bool set_value_set_flag)
  {
    // The ValueSet flag is set before the event fires, so handlers already see ValueSet == true.
    if (set_value_set_flag)
    {
      ValueSet = true;
    }

    if(OnVariableValueChanged != null)
    {
      OnVariableValueChanged(this);
    }
  }

  /// <summary>
  /// Reference count - for SCADA variables only - count of nodes it uses as input/parameter or output
  /// </summary>
  /// <returns>Vraci novy reference count</returns>
  public int DecrementReferenceCount()
  {
    int result;
    lock (m_value_set_lock)
    {
      if (m_reference_count > 0)
      {
        --m_reference_count;
      }
      result = m_reference_count;
    }
    return result;
  }

  /// <summary>
  /// Reference count - for SCADA variables only - count of nodes it uses as input/parameter or output
  /// </summary>
  /// <returns>Vraci novy reference count</returns>
  public int IncrementReferenceCount()
  {
    int result;
    lock (m_value_set_lock)
    {
      result = ++m_reference_count;
    }
    return result;
  }
}

} // RALROVO.Evalua
