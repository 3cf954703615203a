using System;
using System.Xml;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class HwCapability : PropertyChangedNotifierBase, IRalrovoSerializable
    {
        private object m_Value;

        /// <summary>
        /// Hw Capability name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Hw Capability value
        /// Value can be whatever that can be serialized
        /// </summary>
        public object Value
        {
            get => m_Value;
            set => DoPropertyChange(ref m_Value, nameof(Value), value);
        }

        public HwCapability()
        {
            Name = "";
            Value = null;
        }

        public HwCapability(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public void ReadFrom(IReader reader)
        {
            // Reading the hwcapability from the xml:

                // <?xml version="1.0" encoding="utf-8"?>
                // <document-info type="RALROVO.ApplicationModel.Definitions.Serialization.GenericSerializableCompositePart,RALROVO.AppCore">
                //   <document version="1.1">
                //     <hw>
                //       <Name>SerialPortCount</Name>
                //       <Type>Byte</Type>
                //       <Value>1</Value>
                //     </hw>
                //   </document>
                // </document-info>

            // Note that for HWCapability of type ListString
                // <hw>
                //   <Name>SerialPortNames</Name>
                //   <Type>ListString</Type>
                //       <List>
                //         <Item><![CDATA[COM1]]></Item>
                //         <Item><![CDATA[COM2]]></Item>
                //       </List>
                // </hw>

            Name = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Name", "Unknown").ToLowerInvariant();

            string sType = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Type", "");

            if(sType == "ListString" || sType == "ListInt" || sType == "ListBool")
            {

                switch (sType.ToLowerInvariant())
                {
                    case "liststring":
                        Value = reader.ReadListOfValues<string>("http://dev.jalmedor.eu/shark-ide-2", "List", "Item");
                    break;

                    case "listint":
                        Value = reader.ReadListOfValues<int>("http://dev.jalmedor.eu/shark-ide-2", "List", "Item");
                    break;

                    case "listbool":
                        Value = reader.ReadListOfValues<bool>("http://dev.jalmedor.eu/shark-ide-2", "List", "Item");
                    break;
                }


            }
            else
            {
                string sValue;
                sValue = reader.ReadValueAsElement("http://dev.jalmedor.eu/shark-ide-2", "Value", "");

                try
                {
                    switch (sType.ToLowerInvariant())
                    {
                        case "byte":
                            Value = XmlConvert.ToByte(sValue);
                            break;
                        case "int16":
                            Value = XmlConvert.ToInt16(sValue);
                            break;
                        case "int32":
                            Value = XmlConvert.ToInt32(sValue);
                            break;
                        case "boolean":
                            Value = string.Equals(sValue, "true", StringComparison.InvariantCultureIgnoreCase);
                            break;
                        case "string":
                            Value = sValue;
                            break;
                        default:
                            Value = sValue;
                            break;
                    }
                }
                catch (Exception)
                {
                    Value = null;
                }
            }
        }

        public void WriteTo(IWriter writer)
        {
            if (Value == null)
                return;
                
            writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Name", Name);

            if (Value is System.Collections.Generic.List<string>)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Type", "ListString");
                writer.WriteListOfValues("http://dev.jalmedor.eu/shark-ide-2", "List", "Item", Value as System.Collections.Generic.List<string>);
            }
            else if (Value is System.Collections.Generic.List<int>)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Type", "ListInt");
                writer.WriteListOfValues("http://dev.jalmedor.eu/shark-ide-2", "List", "Item", Value as System.Collections.Generic.List<int>);
            }
            else if (Value is System.Collections.Generic.List<bool>)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Type", "ListBool");
                writer.WriteListOfValues("http://dev.jalmedor.eu/shark-ide-2", "List", "Item", Value as System.Collections.Generic.List<bool>);
            }
            else
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/shark-ide-2", "Type", Value.GetType().Name);
                writer.WriteValueAsElement("http://dev.jalmedor.eu/shark-ide-2", "Value", Value);
            }

        }

        public string DefaultName => "HwCapability";

        public Guid TypeId => new Guid("9b117a07-10b6-438e-98d0-3655eb34e461");

        public override string ToString()
        {
            return "Key: " + Name + ", Value: " + (Value != null ? Value.ToString() : "null");
        }
    }
}
