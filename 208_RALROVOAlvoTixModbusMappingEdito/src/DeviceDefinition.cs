/*
 * Models a Modbus device mapping for an editor. A device holds two fixed-size tables, one of
 * bit-sized slots and one of 16-bit slots, and each slot binds a Modbus address to a variable
 * descriptor. Slots start Unused: assigning a variable promotes a slot to a default type,
 * detaching resets it, and only slots that are not Unused are written as "variableMapping" XML
 * elements. Loading rebuilds the variable link by searching a connections container for a matching
 * provider connection string and variable name. The 16-bit slot keeps a scale factor limited to
 * five decimal steps, and a description-based enum converter lets UI components show those steps
 * by readable labels.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

using RALROVO.AlvoTix.VariablesManager;

#endregion



namespace RALROVO.AlvoTix.ModbusMappingEditor 
{

  /// <summary>
  /// Holds one device's settings plus its mapping tables; the constructor fills both lists so that
  /// index i-1 holds the slot for Modbus address i.
  /// </summary>
  public class DeviceDefinition
  {
    public string Name = "noname";
    public int Address = 1;
    public int Channel = 1;
    public int UpdatePeriod = 10;
    public int ElementCountCoil = 32;
    public int ElementCountRegs = 32;
    public List<ModbusShortVariable> ShortsList;
    public List<ModbusBoolVariable> BoolsList;

    /// <summary>
    /// Creates MainForm.mModbusVariablesCount bool slots and as many short slots, numbered from 1;
    /// with a count of 0 both lists stay empty. Every slot starts Unused with no variable attached.
    /// </summary>
    public DeviceDefinition()
    { 
      BoolsList = new List<ModbusBoolVariable>();
      ShortsList = new List<ModbusShortVariable>();
      for (int i = 1; i <= MainForm.mModbusVariablesCount; i++)
      {
        BoolsList.Add(new ModbusBoolVariable(i));
      }
      for (int i = 1; i <= MainForm.mModbusVariablesCount; i++)
      {
        ShortsList.Add(new ModbusShortVariable(i));
      }
    }
  }

  #region ModbusVariable
  /// <summary>
  /// Base for one address slot; mVariable starts at VariableDescriptor.Empty and DetachVariable
  /// resets it to that.
  /// </summary>
  public class ModbusVariable
  {
    public int Address
    {
      get { return mAddress; }
    }

    public VariableDescriptor Variable
    {
      get { return mVariable; }
    }

    protected VariableDescriptor mVariable;
    protected int mAddress;

    public ModbusVariable(int address)
    {
      mAddress = address;
      mVariable = VariableDescriptor.Empty;
    }

    public virtual void SetVariable(VariableDescriptor variable)
    {
      mVariable = variable;
    }

    public virtual void DetachVariable()
    {
      mVariable = VariableDescriptor.Empty;
    }

    /// <summary>
    /// Writes the address and the variable's svcAddress and Name as attributes;
    /// LoadFromXMLCommonAtributes reads the same three attribute names back, so renaming any of
    /// them here breaks loading of saved files.
    /// </summary>
    protected virtual void SaveToXMLCommonAtributes(XmlWriter writer)
    {
      writer.WriteAttributeString("address", XmlConvert.ToString(mAddress));
      writer.WriteAttributeString("vId", "http://dev.plcvendor.example/xml/varid", mVariable.svcAddress);
      writer.WriteAttributeString("sId", "http://dev.plcvendor.example/xml/varid", mVariable.Name);
    }

    /// <summary>
    /// Restores the address and the variable from attributes; a missing attribute leaves the
    /// current value, so a missing address keeps whatever the caller constructed with. The variable
    /// is relinked only when the name, the parsed service string and the parsed id are all
    /// non-empty.
    /// </summary>
    protected void LoadFromXMLCommonAtributes(XmlNode node, VariablesConnectionsContainer connections)
    {
      XmlAttribute attr = null;
      attr = (XmlAttribute)node.Attributes.GetNamedItem("address");
      if (attr != null)
      {
        mAddress = XmlConvert.ToInt32(attr.Value);
      }

      String svc = String.Empty;
      String name = String.Empty;
      Guid id = Guid.Empty;

      attr = (XmlAttribute)node.Attributes.GetNamedItem("sId", "http://dev.plcvendor.example/xml/varid");
      if (attr != null)
      {
        name = attr.Value;
      }

      attr = (XmlAttribute)node.Attributes.GetNamedItem("vId", "http://dev.plcvendor.example/xml/varid");
      if (attr != null)
      {
        VariableDescriptor.ParseSVC(attr.Value, out svc, out id);
      }

      if (svc != String.Empty && name != String.Empty && id != Guid.Empty)
      {
        // Scans connections in order and stops at the first whose provider connection string
        // equals svc; if that connection has no variable with the saved name, the search ends
        // there and mVariable keeps its previous value rather than trying later connections.
        for (int i = 0; i < connections.Count; i++)
        {
          if (connections[i].VariablesProvider.ConnectionString == svc)
          {
            VariablesConnection conn = connections[i];
            for (int j = 0; j < conn.Variables.Count; j++)
            {
              if (conn.Variables[j].Name == name)
              {
                mVariable = conn.Variables[j];
                return;
              }
            }
            return;
          }
        }
      }
      return;
    }
  }
  #endregion ModbusVariable

  #region ModbusBoolVariable
  /// <summary>
  /// Bit-sized slot; its type decides whether it is exported as Input or Coil, and Unused keeps it
  /// out of the XML.
  /// </summary>
  public class ModbusBoolVariable : ModbusVariable
  {
    public enum ModbusBoolVariableType { Input, Coil, Unused };

    private ModbusBoolVariableType mVariableType;

    public ModbusBoolVariableType VariableType
    {
      get { return mVariableType; }
      set { mVariableType = value; }
    }

    public ModbusBoolVariable(int address) : base(address)
    {
      mVariableType = ModbusBoolVariableType.Unused;
    }

    /// <summary>
    /// Only an Unused slot is promoted to Coil, so assigning a new variable to a slot already
    /// marked Input keeps Input.
    /// </summary>
    public override void SetVariable(VariableDescriptor variable)
    {
      base.SetVariable(variable);
      if (mVariableType == ModbusBoolVariableType.Unused)
        mVariableType = ModbusBoolVariableType.Coil;
    }

    public override void DetachVariable()
    {
      base.DetachVariable();
      // Resetting to Unused makes SaveToXML skip this slot.
      mVariableType = ModbusBoolVariableType.Unused;
    }

    /// <summary>
    /// Copies the variable link and type but not the address, so the target keeps its own position
    /// in the table.
    /// </summary>
    public void CopyParams(ModbusBoolVariable variable)
    {
      mVariable = variable.Variable;
      mVariableType = variable.VariableType;
    }

    public virtual void SaveToXML(XmlWriter writer)
    {
      // Unused slots write nothing, so a saved file contains only mapped addresses.
      if (mVariableType != ModbusBoolVariableType.Unused)
      {
        writer.WriteStartElement("variableMapping");
        writer.WriteAttributeString("type", mVariableType.ToString());
        SaveToXMLCommonAtributes(writer);
        writer.WriteAttributeString("modbusType", "bool");
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Builds a new slot with address -1, which stays -1 if the node has no address attribute. A
    /// missing type attribute leaves the slot Unused, and so does an unknown type name, because
    /// Enum.Parse throws ArgumentException and the handler swallows it.
    /// </summary>
    public static ModbusBoolVariable LoadFromXML(XmlNode node, VariablesConnectionsContainer connections)
    {
      ModbusBoolVariable var = new ModbusBoolVariable(-1);
      var.LoadFromXMLCommonAtributes(node, connections);

      XmlAttribute attr = null;
      attr = (XmlAttribute)node.Attributes.GetNamedItem("type");
      try
      {
        if (attr != null)
          var.mVariableType = (ModbusBoolVariableType)Enum.Parse(typeof(ModbusBoolVariableType), attr.Value);
      }
      catch (ArgumentException)
      {
      }
      return var;
    }
  }
  #endregion ModbusBoolVariable

  /// <summary>
  /// 16-bit slot; its scale factor mK is exposed only through Transformation, which limits it to
  /// 100, 10, 1, 0.1 or 0.01.
  /// </summary>
  public class ModbusShortVariable : ModbusVariable
  {
    public enum ModbusShortVariableType { InputRegister, HoldingRegister, Unused, Reserved };
    [System.ComponentModel.TypeConverter(typeof(EnumDescConverter))]
    public enum ModbusShortVariableTransformation
    {
      [System.ComponentModel.Description("Variable x100")]
      x100,
      [System.ComponentModel.Description("Variable x10")]
      x10,
      [System.ComponentModel.Description("None")]
      none,
      [System.ComponentModel.Description("Variable /10")]
      div10,
      [System.ComponentModel.Description("Variable /100")]
      div100
    };

    /// <summary>
    /// Reading maps mK to the enum and writing maps it back, so a k outside the five known values
    /// reads as none, and assigning that back stores 1.0.
    /// </summary>
    public ModbusShortVariableTransformation Transformation
    {
      get { return KToTransformation(mK); }
      set { mK = TransformationToK(value); }
    }

    public ModbusShortVariableType VariableType
    {
      get { return mVariableType; }
      set { mVariableType = value; }
    }

    public static Double TransformationToK(ModbusShortVariableTransformation trans)
    {
      switch (trans)
      {
        case ModbusShortVariableTransformation.x100:
          return 100.0;
        case ModbusShortVariableTransformation.x10:
          return 10.0;
        case ModbusShortVariableTransformation.div10:
          return 0.1;
        case ModbusShortVariableTransformation.div100:
          return 0.01;
        case ModbusShortVariableTransformation.none:
          return 1.0;
        default:
          return 1.0;
      }
    }

    /// <summary>
    /// Uses exact double equality, which matches because the compared literals are the same doubles
    /// TransformationToK returns and XmlConvert parses from their written text; for example "0.1"
    /// parses to the same value as 0.1. Any other k, such as 1000, falls through to none.
    /// </summary>
    public static ModbusShortVariableTransformation KToTransformation(Double k)
    {
      if (k == 100.0)
        return ModbusShortVariableTransformation.x100;
      if (k == 10.0)
        return ModbusShortVariableTransformation.x10;
      if (k == 1.0)
        return ModbusShortVariableTransformation.none;
      if (k == 0.1)
        return ModbusShortVariableTransformation.div10;
      if (k == 0.01)
        return ModbusShortVariableTransformation.div100;
      return ModbusShortVariableTransformation.none;
    }

    private Double mK;
    /// <summary>
    /// Offset of the linear transformation; it starts at 0 and is written to XML but is neither
    /// read back nor copied.
    /// </summary>
    private Double mQ;
    private ModbusShortVariableType mVariableType;

    public ModbusShortVariable(int address) : base(address)
    {
      mK = 1.0;
      mQ = 0.0;
      mVariableType = ModbusShortVariableType.Unused;
    }

    /// <summary>
    /// Only an Unused slot is promoted to InputRegister; an existing HoldingRegister or Reserved
    /// type is kept.
    /// </summary>
    public override void SetVariable(VariableDescriptor variable)
    {
      base.SetVariable(variable);
      if (mVariableType == ModbusShortVariableType.Unused)
        mVariableType = ModbusShortVariableType.InputRegister;
    }

    public override void DetachVariable()
    {
      base.DetachVariable();
      mVariableType = ModbusShortVariableType.Unused;
    }

    /// <summary>
    /// Assigning through Transformation normalizes k, so a source holding an unlisted k gives 1.0
    /// here. Address and mQ are not copied.
    /// </summary>
    public void CopyParams(ModbusShortVariable variable)
    {
      mVariable = variable.Variable;
      mVariableType = variable.VariableType;
      Transformation = variable.Transformation;
    }

    /// <summary>
    /// Writes a nested transformation element typed "linear" that carries k and q; LoadFromXML
    /// reads only k from it.
    /// </summary>
    public virtual void SaveToXML(XmlWriter writer)
    {
      if (mVariableType != ModbusShortVariableType.Unused)
      {
        writer.WriteStartElement("variableMapping");
        writer.WriteAttributeString("type", mVariableType.ToString());
        SaveToXMLCommonAtributes(writer);
        writer.WriteAttributeString("modbusType", "short");
        writer.WriteStartElement("transformation");
        writer.WriteAttributeString("type", "linear");
        writer.WriteElementString("k", XmlConvert.ToString(mK));
        writer.WriteElementString("q", XmlConvert.ToString(mQ));
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Starts from address -1 and Unused like the bool loader, then reads the type attribute and
    /// swallows parse errors the same way.
    /// </summary>
    public static ModbusShortVariable LoadFromXML(XmlNode variableMappingNode,
      VariablesConnectionsContainer variablesConnectionsContainer)
    {
      ModbusShortVariable var = new ModbusShortVariable(-1);
      var.LoadFromXMLCommonAtributes(variableMappingNode, variablesConnectionsContainer);

      XmlAttribute attr;
      attr = (XmlAttribute)variableMappingNode.Attributes.GetNamedItem("type");
      try
      {
        if (attr != null)
          var.mVariableType = (ModbusShortVariableType)Enum.Parse(typeof(ModbusShortVariableType), attr.Value);
      }
      catch (ArgumentException)
      {
      }

      foreach (XmlNode trans in variableMappingNode.ChildNodes)
      {
        if (trans.LocalName == "transformation")
        {
          attr = (XmlAttribute)trans.Attributes.GetNamedItem("type");
          if (attr != null && attr.Value == "linear")
          {
            foreach (XmlNode p in trans.ChildNodes)
            {
              switch (p.LocalName)
              {
                case "k":
                  var.Transformation = KToTransformation(XmlConvert.ToDouble(p.InnerText));
                  break;
              }
            }
          }
        }
      }
      return var;
    }
  }
  #region EnumDescConverter
  /// <summary>
  /// Shows enum values by their Description attributes and parses either the description or the
  /// member name back; myVal is the enum type the converter was built for.
  /// </summary>
  public class EnumDescConverter : System.ComponentModel.EnumConverter
  {

    protected Type myVal;


    /// <summary>
    /// Gets the DescriptionAttribute value of the enum value
    /// </summary>
    public static string GetEnumDescription(Enum value)
    {
      // Looks up the public field named by the value's text; a member without a Description falls
      // back to that name. For example, div10 gives "Variable /10".
      System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());
      System.ComponentModel.DescriptionAttribute[] attributes =
        (System.ComponentModel.DescriptionAttribute[])
        fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

      if (attributes.Length > 0) return attributes[0].Description;
      else return value.ToString();
    }


    /// <summary>
    /// Gets the DescriptionAttribute value of the named enum field
    /// </summary>
    public static string GetEnumDescription(Type value, string name)
    {
      System.Reflection.FieldInfo fi = value.GetField(name);
      System.ComponentModel.DescriptionAttribute[] attributes =
        (System.ComponentModel.DescriptionAttribute[])
        fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

      if (attributes.Length > 0) return attributes[0].Description;
      else return name;
    }


    /// <summary>
    /// Gets the Enum value from the description
    /// </summary>
    public static object GetEnumValue(Type value, string description)
    {
      // Walks the type's public fields and returns the first whose Description or name equals the
      // text, so both "Variable /10" and "div10" yield div10. When nothing matches, the input
      // string is returned unchanged instead of an enum value.
      System.Reflection.FieldInfo[] fis =  value.GetFields();
      foreach(System.Reflection.FieldInfo fi in fis) 
      {
        System.ComponentModel.DescriptionAttribute[] attributes =
          (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            
        if (attributes.Length > 0 && attributes[0].Description == description) 
        {
          // Enum members are static fields, so GetValue ignores the argument passed to it.
          return fi.GetValue(fi.Name);
        }
        else if (fi.Name == description)
        {
          return fi.GetValue(fi.Name);
        }
      }
      return description;
    }

    public EnumDescConverter(Type type)
      : base(type)
    {
      myVal = type;
    }

    /// <summary>
    /// An enum value, or a member name given as a string, converts to its description; any other
    /// request goes to EnumConverter.
    /// </summary>
    public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
      if (value is Enum && destinationType == typeof(string))
      {
        return GetEnumDescription((Enum)value);
      }
      else if (value is string && destinationType == typeof(string))
      {
        return GetEnumDescription(myVal, (string)value);
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    /// <summary>
    /// Strings are parsed through GetEnumValue, while an enum passed in is turned into its
    /// description string rather than returned as is.
    /// </summary>
    public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
      if (value is string)
      {
        return GetEnumValue(myVal, (string)value);
      }
      else if (value is Enum)
      {
        return GetEnumDescription((Enum)value);
      }
      return base.ConvertFrom(context, culture, value);
    }
  }

  #endregion EnumDescConverter


} // end namespace RALROVO.AlvoTix.ModbusMappingEditor
