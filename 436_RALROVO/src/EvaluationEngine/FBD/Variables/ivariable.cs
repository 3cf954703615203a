using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;
using System;
using System.Xml;
using System.Globalization;

namespace RALROVO.EvaluationEngine.FBD.Variables {
  public abstract class IVariable {
    public bool CopyCommError
    {
      get { return this.m_CopyCommError;}
      set { this.m_CopyCommError = value;}
    }
    private bool m_CopyCommError = false;

    /// <summary>
    /// Two separate locks let the value-set flag, system type and reference count be read without
    /// waiting on value access.
    /// </summary>
    protected object m_value_access_lock = new object();
    protected object m_value_set_lock = new object();

    #region Constructors
    public IVariable(FunctionNode parent_node, string name, string unit, Guid guid) {
      // A new variable starts as good quality, stamped with the current UTC time, until a real
      // value arrives.
      this.m_value_attributes.RuntimeAttributes.Quality = ValueQuality.Good;
      this.m_value_attributes.RuntimeAttributes.Time = DateTime.UtcNow;

      this.m_parent_node = parent_node;
      this.m_guid = guid;

      this.m_name = name;
      this.m_unit = unit;
      this.m_system_type = SystemVariableType.None;

      this.m_reference_count = 0;
    }

    /// <summary>
    /// Variable constructor without GUID (for FBD-local variables)
    /// </summary>
    /// <param name="parent_node"></param>
    /// <param name="name"></param>
    /// <param name="unit"></param>
    public IVariable(FunctionNode parent_node, string name, string unit)
      : this(parent_node, name, unit, Guid.Empty) { }

    #endregion

    #region Shared properties
    public object SyncRoot
    {
      get { return this.m_value_access_lock; }
    }
    /// <summary>
    /// Variable's globally-unique ID (usually the pointID)
    /// </summary>
    public Guid GUID {
      get {
        return this.m_guid;
      }
      set {
        this.m_guid = value;
      }
    }

    /// <summary>
    /// Variable name
    /// </summary>
    public string Name {
      get {
        return this.m_name;
      }
      set {
        this.m_name = value;
      }
    }

    /// <summary>
    /// Unit of the variable's value (from point config information of the GUID)
    /// </summary>
    public string Unit {
      get {
        return this.m_unit;
      }
      set {
        this.m_unit = value;
      }
    }

    /// <summary>
    /// Flag indicating whether the value has been set yet or not
    /// </summary>
    public bool ValueSet {
      get {
        lock(this.m_value_set_lock) { return this.m_value_set; } 
      }
      set  {
        lock(this.m_value_set_lock) { this.m_value_set = value; } 
      }
    }

    /// <summary>
    /// System type of this variable
    /// </summary>
    public SystemVariableType SystemType {
      get {
        lock(this.m_value_set_lock) { return this.m_system_type; } 
      }
      set  {
        lock(this.m_value_set_lock) { this.m_system_type = value; } 
      }
    }

    /// <summary>
    /// Attributes of the value (time, quality, etc.)
    /// </summary>
    public ValueAttributes ValueAttrs
    {
      get
      {
       lock(this.m_value_access_lock) 
         { return this.m_value_attributes; };
      }
      set
      {
        lock(this.m_value_access_lock)
          { this.m_value_attributes = value; };
      }
    }

    /// <summary>
    /// Function node containing this variable
    /// </summary>
    public FunctionNode ParentNode
    {
      get
      {
        return this.m_parent_node;
      }
      set
      {
        this.m_parent_node = value;
      }
    }
    #endregion

    #region Shared methods
    protected void TryToReplaceQuality(bool replace_bad_comm_quality) {
      // The staged attributes replace the committed ones unless the committed quality carries the
      // CommError bit and the caller did not ask to replace it. In that case the comm error
      // quality stays in place even though CommitValue still commits the staged value.
      if (replace_bad_comm_quality ||
          (this.m_value_attributes.RuntimeAttributes.Quality & ValueQuality.CommError) != ValueQuality.CommError)
        this.m_value_attributes = this.m_temp_value_attributes;
    }

    #endregion

    #region Shared static methods
    public static IVariable CreateVariable(string variable_name, string unit, Guid guid, Type type, object init_value) {
      // This type whitelist must match the dispatch below. Any type that passes the check but has
      // no branch would make the method return null.
      if (type != typeof(long) && type != typeof(Double) && type != typeof(string) &&
        type != typeof(bool) && type != typeof(DateTime) &&
        type != typeof(TPGValue) && type != typeof(ByteArrayValue) && type != typeof(AlarmState))
        throw new ArgumentException("Allowed types are only double, long, bool, DateTime, TPG, ByteArray and string", "type");

      /// find the appropriate variable type
      IVariable new_var = null;

      // typeof(Double) above and typeof(double) here are the same type, as are Int64 and long.
      if (type == typeof(double)) 
        new_var = new DoubleVariable(variable_name, unit, guid, init_value);
      else if (type == typeof(bool)) 
        new_var = new BoolVariable(variable_name, unit, guid, init_value);
      else if (type == typeof(Int64)) 
        new_var = new Int64Variable(variable_name, unit, guid, init_value);
      else if (type == typeof(string))
        new_var = new StringVariable(variable_name, unit, guid, init_value);
      else if (type == typeof(System.DateTime))
        new_var = new DateTimeVariable(variable_name, unit, guid, init_value);
      else if (type == typeof(TPGValue))
        new_var = new TPGVariable(variable_name, unit, guid, init_value);
      else if (type == typeof(ByteArrayValue))
        new_var = new ByteArrayVariable(variable_name, unit, guid, init_value);
      else if (type == typeof(AlarmState))
        new_var = new AlarmStateVariable(variable_name, guid, init_value, null);

      return new_var;
    }

    public static Type GetVariableType(string typeName) {
      // Type.GetType only searches the calling assembly and mscorlib for a bare type name, so
      // types from the shared runtime assembly need its assembly name appended.
      if (typeName.StartsWith("RALROVO.JalmeDor.SCADA.Runtime.Shared")) typeName += ",RALROVO.JalmeDor.SCADA.Runtime.Shared";

      return Type.GetType(typeName);
    }

    /// <summary>
    /// Creates a copy of given variable
    /// </summary>
    /// <param name="var"></param>
    /// <param name="new_name"></param>
    /// <returns></returns>
    public static IVariable CreateVariable(IVariable var, string new_name) {
      // The copy takes the committed value, not any staged one. It shares the source GUID and gets
      // no parent node.
      return CreateVariable(new_name, var.Unit, var.GUID, var.UnderlyingType, var.GetValue());
    }

    #endregion

    #region Overriden methods
    /// <summary>
    /// Method overriden to return variable's value as string
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      return GetStringValue(null);
    }
    #endregion

    #region Abstract and implemented methods

    /// <summary>
    /// Method that gets the type of the value stored (string, double, bool, long, DateTime)
    /// </summary>
    /// <returns></returns>
    public abstract Type UnderlyingType
    {
      get;
    }

    /// <summary>
    /// Method that returns the Boolean value of these variable's stored value
    /// </summary>
    /// <returns></returns>
    public abstract bool GetBoolValue();

    /// <summary>
    /// Method that returns the Boolean value of these variable's stored value
    /// </summary>
    /// <param name="value_attribs">Attributes of the value (quality, time) are returned in this out parameter</param>
    /// <returns></returns>
    public abstract bool GetBoolValue(out ValueAttributes value_attribs);

    /// <summary>
    /// Method that returns the double value of these variable's stored value
    /// </summary>
    /// <returns></returns>
    public abstract double GetDoubleValue();

    /// <summary>
    /// Method that returns the double value of these variable's stored value
    /// </summary>
    /// <param name="value_attribs">Attributes of the value (quality, time) are returned in this out parameter</param>
    /// <returns></returns>
    public abstract double GetDoubleValue(out ValueAttributes value_attribs);

    /// <summary>
    /// Method that returns the long value of these variable's stored value
    /// </summary>
    /// <returns></returns>
    public abstract long GetInt64Value();

    /// <summary>
    /// Method that returns the long value of these variable's stored value
    /// </summary>
    /// <param name="value_attribs">Attributes of the value (quality, time) are returned in this out parameter</param>
    /// <returns></returns>
    public abstract long GetInt64Value(out ValueAttributes value_attribs);

    /// <summary>
    /// Method that returns the String value of these variable's stored value
    /// </summary>
    /// <returns></returns>
    public abstract string GetStringValue(string formatting_string);

    /// <summary>
    /// Method that returns the String value of these variable's stored value
    /// </summary>
    /// <param name="value_attribs">Attributes of the value (quality, time) are returned in this out parameter</param>
    /// <returns></returns>
    public abstract string GetStringValue(string formatting_string, out ValueAttributes value_attribs);
    
    /// <summary>
    /// Method that returns the native value of these variable's stored value
    /// (double, long, bool, DateTime)
    /// </summary>
    /// <returns></returns>
    public abstract object GetValue();

    /// <summary>
    /// Method that returns the native value of these variable's stored value
    /// (double, long, bool, DateTime)
    /// </summary>
    /// <returns></returns>
    public abstract object GetValue(out ValueAttributes value_attribs);

    /// <summary>
    /// Copies the stored value to the destination variable (which may be of different type)
    /// </summary>
    /// <param name="destination"></param>
    public abstract void CopyTo(IVariable destination);

    /// <summary>
    /// Copies the stored value to the destination variable (which may be of different type)
    /// </summary>
    /// <param name="destination"></param>
    public abstract void CopyTo(CommunicationVariable destination, ValueSelection selection_type);

    /// <summary>
    /// Copies the source variable's value to these variables value (variables may be of different type)
    /// </summary>
    /// <param name="source"></param>
    public abstract void CopyFrom(CommunicationVariable source);

    /// <summary>
    /// Method that matches this variable with the Comm variable 
    /// comparing their each value's data (value & attributes - time, quality)
    /// </summary>
    /// <param name="variable"></param>
    /// <returns></returns>
    public abstract VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection);
    #endregion

    #region Abstract methods - Auto-generated in real variable classes

    /// <summary>
    /// Method that allows storing Boolean value and value atributes into this variable
    /// </summary>
    /// <param name="val">Value of variable</param>
    /// <param name="value_attribs">Quality and time</param>
    public abstract void SetBoolValue(bool val, ValueAttributes value_attribs);


    /// <summary>
    /// Method that allows storing Double value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public abstract void SetDoubleValue(double val, ValueAttributes value_attribs);


    /// <summary>
    /// Method that allows storing Long value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public abstract void SetInt64Value(long val, ValueAttributes value_attribs);

    /// <summary>
    /// Method that allows storing String value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public abstract void SetStringValue(string val, ValueAttributes value_attribs);

    /// <summary>
    /// Method that allows storing any value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public abstract void SetValue(object val, ValueAttributes value_attribs);

    /// <summary>
    /// Method that commits the stored value as this variable's value
    /// </summary>
    /// <param name="replace_bad_comm_quality"></param>
    public abstract void CommitValue(bool set_value_written, bool replace_bad_comm_quality);
    #endregion

    #region Abstract methods for load/save
    /// <summary>
    /// Method that gets the value for storage (converts to string)
    /// </summary>
    /// <returns></returns>
    public abstract string GetStringForStorage();

    /// <summary>
    /// Protected method that converts the given string to the variable's value type for storage
    /// </summary>
    /// <param name="val"></param>
    protected abstract void SetFromStorageString(string val);
    #endregion

    #region Private variables
    private FunctionNode m_parent_node;

    private Guid m_guid;
    private string m_name;
    private string m_unit;

    private SystemVariableType m_system_type;
    private bool m_value_set;

    private int m_reference_count;
    protected ValueAttributes m_temp_value_attributes;
    #endregion

    #region Protected RunTime-only variables
    protected ValueAttributes m_value_attributes;
    #endregion

    #region Events handling
    private VariableValueChangedDelegate OnVariableValueChangedEvent;
    /// <summary>
    /// Event occuring when the variable's value has been changed by some other object/function/module (as a result of variable copy)
    /// </summary>
    public event VariableValueChangedDelegate OnVariableValueChanged
    {
      add
      {
        lock (this) OnVariableValueChangedEvent += value;
      }
      remove
      {
        lock (this) OnVariableValueChangedEvent -= value;
      }
    }
    #endregion


    /// <summary>
    /// The result is an update-time flag that callers OR into a value comparison result. "Older"
    /// means this variable's timestamp is earlier than other.
    /// </summary>
    protected VariableComparison CompareUpdateTime(DateTime other) {
      if (this.m_value_attributes.RuntimeAttributes.Time == other)
        return VariableComparison.UpdateSame;
      else if (this.m_value_attributes.RuntimeAttributes.Time < other)
        return VariableComparison.UpdateOlder;
      else
        return VariableComparison.UpdateNewer;
    }

    #region Xml Executions
    /// <summary>
    /// Saves variable's data (GUID, Name, Unit, Value, Attributes) to the XmlTextWriter - NOT inclusing elements (FunctionNode), more Variables
    /// </summary>
    /// <param name="text_writer"></param>
    public void SaveToXML(XmlWriter text_writer, bool write_guid, string trim_start) {
      text_writer.WriteStartElement("Variable");

      if (write_guid)
        text_writer.WriteAttributeString("GUID", XmlConvert.ToString(this.m_guid));

      string this_variables_name = this.m_name;
      // The prefix is removed only when the name actually starts with it. A null or empty prefix
      // leaves the name unchanged.
      if (trim_start != null && trim_start != "" && this_variables_name.StartsWith(trim_start))
        this_variables_name = this_variables_name.Substring(trim_start.Length);

      text_writer.WriteAttributeString("Name", this_variables_name);
      // The full type name is written, which is the form GetVariableType accepts.
      text_writer.WriteAttributeString("Type", UnderlyingType.ToString());
      text_writer.WriteAttributeString("Unit", this.m_unit);

      // The value and its attributes are written under one lock so the saved pair belongs
      // together.
      lock (this.m_value_access_lock) {
        text_writer.WriteElementString("Value", GetStringForStorage());
        m_value_attributes.SaveToXML(text_writer);
      }

      text_writer.WriteEndElement();
    }

    /// <summary>
    /// Gets the Value and Attribites from the XmlNode 
    /// </summary>
    /// <param name="node_reader"></param>
    public void LoadFromXML(XmlReader node_reader, bool launch_write_event) {
      string storage_string = "";

      lock (this.m_value_access_lock) {
        // The stored value text is returned through storage_string and applied only after the
        // attributes are read. The changed event then fires inside the value lock.
        this.m_value_attributes.RuntimeAttributes.LoadFromXML(node_reader, "Variable", out storage_string);

        SetFromStorageString(storage_string);

        if (launch_write_event && OnVariableValueChangedEvent != null)
          OnVariableValueChangedEvent(this);
      }
    }
    #endregion

    #region Additional Methods
    /// <summary>
    /// Raises the changed event even when the value-set flag is not requested.
    /// </summary>
    protected void ValueWritten(bool set_value_set_flag) {
      if (set_value_set_flag) ValueSet = true;
      if (OnVariableValueChangedEvent != null) OnVariableValueChangedEvent(this);
    }

    /// <summary>
    /// Decrement the reference count to this variable
    /// </summary>
    /// <returns>the current count after the decrement (lower limit is 0)</returns>
    public int DecrementReferenceCount() {
      lock (this.m_value_set_lock) {
        // Never goes below 0, so extra decrements are harmless and return 0.
        if (this.m_reference_count > 0) this.m_reference_count--;
        return this.m_reference_count;
      }
    }

    /// <summary>
    /// Increment the reference count to this variable
    /// </summary>
    /// <returns>the current count after the increment</returns>
    public int IncrementReferenceCount() {
      lock (this.m_value_set_lock) {
        this.m_reference_count++;
        return this.m_reference_count;
      }
    }
    #endregion
  }

  #region Special datatype - Alarm State
  public class AlarmStateVariable : IVariable {
    long m_temp_value, m_value;

    public AlarmStateVariable(string variable_name, Guid guid, object init_value, FunctionNode parent_node)
      : base(parent_node, variable_name, "", guid) {

      // An init value that cannot be converted to long leaves the variable at 0 instead of failing
      // construction.
      try {
        this.m_value = Convert.ToInt64(init_value, CultureInfo.InvariantCulture);
      } catch {
        this.m_value = 0;
      }
    }

    // 0 - Remote To Ack
    // 1 - Remote To Reset
    public const long REQ_TO_ACK_BIT_MASK = 0x0001L;
    public const long REQ_TO_RES_BIT_MASK = 0x0002L;
    public const long ALARM_ACTIVE_BIT_MASK = 0x0100L;
    public const long ALARM_ACK_BIT_MASK = 0x0200L;
    public const long ALARM_MEM_BIT_MASK = 0x0400L;

    public override Type UnderlyingType { get { return typeof(AlarmState); } }

    #region Get Value
    /// <summary>
    /// Returns the boolean value (1/0 for nonzero/zero value)
    /// </summary>
    /// <returns></returns>
    public override bool GetBoolValue() {
      lock(this.m_value_access_lock)
        return this.m_value != 0;
    }

    /// <summary>
    /// Returns the boolean value (1/0 for nonzero/zero value)
    /// </summary>
    /// <param name="value_attribs">Value attributes return parameter</param>
    /// <returns></returns>
    public override bool GetBoolValue(out ValueAttributes value_attribs) {
      lock(this.m_value_access_lock) {
        value_attribs = this.m_value_attributes;
        return this.m_value != 0;
      }
    }

    /// <summary>
    /// Returns the double value
    /// </summary>
    /// <returns></returns>
    public override double GetDoubleValue() {
      lock(this.m_value_access_lock)
        return this.m_value;
    }

    /// <summary>
    /// Returns the double value
    /// </summary>
    /// <param name="value_attribs">Value attributes return parameter</param>
    /// <returns></returns>
    public override double GetDoubleValue(out ValueAttributes value_attribs) {
      lock(this.m_value_access_lock) {
        value_attribs = this.m_value_attributes;
        return this.m_value;
      }
    }

    /// <summary>
    /// Returns the long value
    /// </summary>
    /// <returns></returns>
    public override long GetInt64Value() {
      lock(this.m_value_access_lock)
        return this.m_value;
    }

    /// <summary>
    /// Returns the long value
    /// </summary>
    /// <param name="value_attribs">Value attributes return parameter</param>
    /// <returns></returns>
    public override long GetInt64Value(out ValueAttributes value_attribs) {
      lock(this.m_value_access_lock) {
        value_attribs = this.m_value_attributes;
        return this.m_value;
      }
    }

    /// <summary>
    /// Returns the string value (optionally formatted)
    /// </summary>
    /// <returns></returns>
    public override string GetStringValue(string formatting_string) {
      lock (this.m_value_access_lock) {
        // A null or empty format gives the XmlConvert form, which does not depend on culture. Any
        // other format is applied with the invariant culture.
        if (formatting_string == null || formatting_string == "")
          return XmlConvert.ToString(this.m_value);
        else 
          return this.m_value.ToString(formatting_string, CultureInfo.InvariantCulture); 
      }
    }

    /// <summary>
    /// Returns the string value (optionally formatted)
    /// </summary>
    /// <param name="value_attribs">Value attributes return parameter</param>
    /// <returns></returns>
    public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs) {
      lock (this.m_value_access_lock) {
        value_attribs = this.m_value_attributes;
        if (formatting_string == null || formatting_string == "")
          return XmlConvert.ToString(this.m_value);
        else 
          return this.m_value.ToString(formatting_string, CultureInfo.InvariantCulture); 
      }
    }

    /// <summary>
    /// Copies the stored value to the destination variable (which may be of different type)
    /// </summary>
    /// <param name="destination"></param>
    public override void CopyTo(IVariable destination) {
      lock(this.m_value_access_lock)
        destination.SetInt64Value(this.m_value, this.m_value_attributes);
    }

    /// <summary>
    /// Copies the stored value to the destination variable (which may be of different type)
    /// </summary>
    /// <param name="destination"></param>
    public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type) {
      lock(this.m_value_access_lock)
        destination.SetInt64Value(selection_type, this.m_value, this.m_value_attributes.RuntimeAttributes, ValueTransformation.None);
    }
    #endregion

    #region Copy FROM Comm Variable
    /// <summary>
    /// Copies the source variable's value to these variables value (variables may be of different type)
    /// </summary>
    /// <param name="source"></param>
    public override void CopyFrom(CommunicationVariable source) {
      lock(this.m_value_access_lock) 
      this.m_temp_value = source.GetInt64(ValueSelection.Input, out this.m_temp_value_attributes.RuntimeAttributes, ValueTransformation.None);
    }

    /// <summary>
    /// Method that matches this variable with the Comm variable 
    /// comparing their each value's data (value & attributes - time, quality)
    /// </summary>
    /// <param name="comm_variable"></param>
    /// <returns></returns>
    public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection) {
      RuntimeValueAttributes runtime_vals;
      // The comm value is read outside this variable's lock, so only this variable's side of the
      // comparison is consistent.
      long other_val = comm_variable.GetInt64(selection, out runtime_vals, ValueTransformation.None);

      lock(this.m_value_access_lock) {
        VariableComparison result;

        if (this.m_value == other_val)
          result = VariableComparison.ValueEqual;
        else if (this.m_value < other_val)
          result = VariableComparison.ValueLess;
        else
          result = VariableComparison.ValueGreater;

        // The value relation and the update-time relation are combined into one flags result.
        result |= CompareUpdateTime(runtime_vals.Time);
        return result;
      }
    }
    #endregion

    #region Set Value & Attribs
    /// <summary>
    /// Method that allows storing boolean value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public override void SetBoolValue(bool val, ValueAttributes value_attribs) {
      SetInt64Value(val ? 1 : 0, value_attribs);
    }


    /// <summary>
    /// Method that allows storing double value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public override void SetDoubleValue(double val, ValueAttributes value_attribs) {
      // The cast truncates toward zero, so 2.9 becomes 2 and -1.5 becomes -1, and only the low
      // byte of the result is then used as requests.
      SetInt64Value((long)val, value_attribs);
    }


    /// <summary>
    /// Method that allows storing long value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public override void SetInt64Value(long val, ValueAttributes value_attribs) {
      lock(this.m_value_access_lock) {
        this.m_temp_value_attributes = value_attribs;
        //request only
        this.m_temp_value = (this.m_value & 0xffffff00) | (val & 0xff);
      }
    }

    /// <summary>
    /// Method that allows storing long value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public void ForceValue(long val, ValueAttributes value_attribs) {
      lock(this.m_value_access_lock) {
        // The low byte is the committed request byte XOR the request byte in val, so a request bit
        // set in val toggles the matching pending request. The upper bits are taken from val as
        // given. For example, with m_value 0x0001 and val 0x0501, request_byte is 0x01 ^ 0x01 = 0,
        // and the staged value is 0x0500.
        long request_byte = (this.m_value & 0xff) ^ (val & 0xff);
        this.m_temp_value = (val & ~0xffL) | request_byte;
        this.m_temp_value_attributes = value_attribs;
      }
    }

    /// <summary>
    /// Method that allows storing long value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public void ForceValueImage(long val, ValueAttributes value_attribs) {
      lock(this.m_value_access_lock) {
        // Stages the whole value as given, request byte included, with no masking against the
        // committed value.
        this.m_temp_value = val;
        this.m_temp_value_attributes = value_attribs;
      }
    }

    /// <summary>
    /// Method that allows storing string value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public override void SetStringValue(string val, ValueAttributes value_attribs) {
      try {
        // Convert.ToInt64 without a culture parses with the current culture. On failure a request
        // byte of 0 is staged, keeping the alarm-state bits, and the staged attributes are left
        // unchanged.
        SetInt64Value(Convert.ToInt64(val), value_attribs);
      } catch {
        lock(this.m_value_access_lock)
          this.m_temp_value = 0;
      }
    }

    /// <summary>
    /// Returns the stored value
    /// </summary>
    public override object GetValue() {
      lock(this.m_value_access_lock)
        return this.m_value;
    }

    /// <summary>
    /// Returns the stored value
    /// </summary>
    /// <param name="value_attribs"></param>
    public override object GetValue(out ValueAttributes value_attribs) {
      lock(this.m_value_access_lock) {
        value_attribs = this.m_value_attributes;
        return this.m_value;
      }
    }
    /// <summary>
    /// Method that allows storing object value and value atributes into this variable
    /// </summary>
    /// <param name="val"></param>
    /// <param name="value_attribs"></param>
    public override void SetValue(object val, ValueAttributes value_attribs) {
      try {
        SetInt64Value(Convert.ToInt64(val), value_attribs);
      } catch {
        lock(this.m_value_access_lock)
          this.m_temp_value = this.m_value & 0xffffff00;
      }
    }

    #endregion

    /// <summary>
    /// Method that commits the stored value as this variable's value
    /// </summary>
    /// <param name="replace_bad_comm_quality"></param>
    public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality) {
      lock (this.m_value_access_lock) {
        // The attributes are resolved before the value is copied, and both happen under the value
        // lock, so readers never see a new value paired with old attributes. The changed event
        // also fires while this lock is held.
        TryToReplaceQuality(replace_bad_comm_quality);

        // Commits whatever was last staged. If nothing was staged since the previous commit, this
        // writes the same staged value again.
        this.m_value = this.m_temp_value;
        this.ValueWritten(set_value_written);
      }
    }

    #region Xml Operations 
    /// <summary>
    /// Converts the value to XML string representation for storage
    /// </summary>
    /// <returns></returns>
    public override string GetStringForStorage() {
      lock(this.m_value_access_lock)
        return XmlConvert.ToString(this.m_value);
    }

    /// <summary>
    /// Sets the value of this variable from the provided string
    /// </summary>
    /// <param name="val"></param>
    protected override void SetFromStorageString(string val) {
      lock(this.m_value_access_lock)
        this.m_value = XmlConvert.ToInt64(val);
    }
    #endregion
  }
  #endregion

  /// <summary>
  /// Special boolean variable that negates what's in the source variable
  /// (acts as an input inverter)
  /// </summary>
  class BoolNegatorVariable : IVariable, IInputTransformationVariable {
    /// <summary>
    /// The negator has no GUID of its own. It reuses the source's name, unit and parent, and keeps
    /// no value: every read and write goes through the source.
    /// </summary>
    public BoolNegatorVariable(IVariable source)
      : base(source.ParentNode, source.Name, source.Unit) {
      this.m_source = source;
    }
    private IVariable m_source;

    public override Type UnderlyingType
    {
      get { return typeof(bool); }
    }

    #region Value Getters
    public override bool GetBoolValue() {
      return ! this.m_source.GetBoolValue();
    }

    public override bool GetBoolValue(out ValueAttributes value_attribs) {
      return !this.m_source.GetBoolValue(out value_attribs);
    }


    public override double GetDoubleValue() {
      // Gives 1 when the source is false and 0 when it is true.
      return this.m_source.GetBoolValue() ? 0 : 1;
    }

    public override double GetDoubleValue(out ValueAttributes value_attribs) {
      return this.m_source.GetBoolValue(out value_attribs) ? 0 : 1;
    }

    public override long GetInt64Value() {
      return this.m_source.GetBoolValue() ? 0 : 1;
    }

    public override long GetInt64Value(out ValueAttributes value_attribs) {
      return this.m_source.GetBoolValue(out value_attribs) ? 0 : 1;
    }

    public override string GetStringValue(string formatting_string) {
      return (! this.m_source.GetBoolValue()).ToString(CultureInfo.InvariantCulture);
    }

    public override string GetStringValue(string formatting_string, out ValueAttributes value_attribs) {
      return (! this.m_source.GetBoolValue(out value_attribs)).ToString(CultureInfo.InvariantCulture);
    }
    #endregion

    #region Value copiers
    public override void CopyTo(IVariable destination) {
      // The destination receives the inverted value together with the source's committed
      // attributes.
      destination.SetBoolValue(! this.m_source.GetBoolValue(), this.m_source.ValueAttrs);
    }

    public override void CopyTo(CommunicationVariable destination, ValueSelection selection_type) {
      destination.SetBoolValue(selection_type, ! this.m_source.GetBoolValue(), this.m_source.ValueAttrs.RuntimeAttributes, ValueTransformation.None);
    }

    public override void CopyFrom(CommunicationVariable source) {
      RuntimeValueAttributes runtime_vals;
      // The Input value is inverted before it reaches the source, so the source holds the
      // non-inverted form.
      bool val =  ! source.GetBool(ValueSelection.Input, out runtime_vals, ValueTransformation.None);
      this.m_source.SetBoolValue(val, new ValueAttributes(runtime_vals));
    }

    public override VariableComparison CompareTo(CommunicationVariable comm_variable, ValueSelection selection) {
      RuntimeValueAttributes runtime_vals;
      bool other_val = comm_variable.GetBool(selection, out runtime_vals, ValueTransformation.None);

      lock(this.m_value_access_lock) {
        VariableComparison result;

        ValueAttributes source_attrs;
        result = this.m_source.GetBoolValue(out source_attrs) == other_val ? VariableComparison.ValueDifferent : VariableComparison.ValueEqual;

        DateTime source_time = source_attrs.RuntimeAttributes.Time;
        if (source_time == runtime_vals.Time)
          result |= VariableComparison.UpdateSame;
        else if (source_time < runtime_vals.Time)
          result |= VariableComparison.UpdateOlder;
        else
          result |= VariableComparison.UpdateNewer;
        return result;
      }
    }
    #endregion

    #region Value Setters
    public override void SetBoolValue(bool val, ValueAttributes value_attribs) {
      this.m_source.SetBoolValue(! val, value_attribs);
    }

    public override void SetDoubleValue(double val, ValueAttributes value_attribs) {
      // Any nonzero double counts as true, so the source gets 0.0 for nonzero input and 1.0 for
      // 0.0.
      this.m_source.SetDoubleValue(Convert.ToDouble(! Convert.ToBoolean(val)), value_attribs);
    }

    public override void SetInt64Value(long val, ValueAttributes value_attribs) {
      // Any nonzero value maps to 0 in the source and 0 maps to 1.
      this.m_source.SetInt64Value(Convert.ToInt64(! Convert.ToBoolean(val)), value_attribs);
    }

    public override void SetStringValue(string val, ValueAttributes value_attribs) {
      // Convert.ToBoolean on a string accepts only "True" or "False", ignoring case, and throws on
      // anything else.
      this.m_source.SetStringValue((! Convert.ToBoolean(val)).ToString(CultureInfo.InvariantCulture), value_attribs);
    }

    public override object GetValue() {
      return ! this.m_source.GetBoolValue();
    }

    public override object GetValue(out ValueAttributes value_attribs) {
      return ! this.m_source.GetBoolValue(out value_attribs);
    }

    public override void SetValue(object val, ValueAttributes value_attribs) {
      this.m_source.SetValue(! Convert.ToBoolean(val), value_attribs);
    }

    public override void CommitValue(bool set_value_written, bool replace_bad_comm_quality) {
      // Staged values live in the source, so committing is passed on to it.
      this.m_source.CommitValue(set_value_written, replace_bad_comm_quality);
    }
    #endregion


    #region XML IO
    public override string GetStringForStorage() {
      // Stores the inverted form, and SetFromStorageString inverts again on load, so a save and
      // load round trip restores the source's value.
      return XmlConvert.ToString(! this.m_source.GetBoolValue());
    }

    protected override void SetFromStorageString(string val) {
      // Loaded values get fresh good-quality attributes stamped with the current time, not the
      // attributes that were stored.
      this.m_source.SetBoolValue(! XmlConvert.ToBoolean(val), ValueAttributes.NowAndGood);
    }
    #endregion
  }
}
