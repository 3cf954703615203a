/*
 * Builds a tree describing PLC connections and their variables and writes it through an IWriter,
 * with every value placed under the "opcExport" namespace. SerialRoot holds the connection items.
 * Each connection item writes its shared attributes and then its variables, and its subclasses add
 * transport attributes after calling the base writer. Each variable writes its fixed attributes
 * and then its list of extra attributes. Callers fill the tree with AddPlc, AddVariable and
 * addOtherAttrib before calling WriteTo, and these lists are the only state the types keep.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions.Task
{
    public static class ExportToOpcTaskSerializer
    {
        /// <summary>
        /// Root of the export tree; connection items are kept and written in the order they were
        /// added.
        /// </summary>
        public class SerialRoot : IRalrovoSerializable
        {
            private List<ExportPlcCommunicationItemAbstract> m_plcItems;

            public SerialRoot()
            {
                m_plcItems = new List<ExportPlcCommunicationItemAbstract>();
            }

            /// <summary>
            /// No check is made for null or duplicate items; whatever is added is written.
            /// </summary>
            public void AddPlc(ExportPlcCommunicationItemAbstract plcItem)
            {
                m_plcItems.Add(plcItem);
            }

            public string DefaultName
            {
                get { throw new NotImplementedException(); }
            }

            public void ReadFrom(IReader reader)
            {
                throw new NotImplementedException();
            }

            public Guid TypeId
            {
                get { throw new NotImplementedException(); }
            }

            /// <summary>
            /// Uses the abstract-object list writer because the elements differ in concrete type
            /// among the three sealed subclasses, each of which reports its own TypeId.
            /// </summary>
            public void WriteTo(IWriter writer)
            {
                writer.WriteListOfAbstractObjects(mainSpace, "plcList", m_plcItems);
            }
        }

        /// <summary>
        /// One PLC connection: public fields set directly by the caller, plus the variables
        /// attached to it.
        /// </summary>
        public abstract class ExportPlcCommunicationItemAbstract : IRalrovoSerializable
        {
            public String ConnType;
            public String PlcKey;
            public String User;
            public String Password;
            public String HistoryId;
            /// <summary>
            /// A Byte, so only 0 to 255 can be stored.
            /// </summary>
            public Byte SscpSlaveAddress;
            /// <summary>
            /// Written as a decimal string, e.g. 500 becomes "500".
            /// </summary>
            public UInt32 RefreshTimeout;
            public UInt32 MaxDataFlow;

            private List<ExportPlcVariableItem> m_variables;

            /// <summary>
            /// Creating the list here lets AddVariable and WriteTo work on a freshly built item.
            /// </summary>
            public ExportPlcCommunicationItemAbstract()
            {
                m_variables = new List<ExportPlcVariableItem>();
            }

            public void AddVariable(ExportPlcVariableItem variable)
            {
                m_variables.Add(variable);
            }

            /// <summary>
            /// Returns how many variables have been added so far.
            /// </summary>
            public int GetVariablesCount()
            {
                return m_variables.Count;
            }

            public string DefaultName
            {
                get { return "plc"; }
            }

            public virtual void ReadFrom(IReader reader)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Reads the SerializationGuid attribute of the runtime type, so a Tcp item reports the
            /// GUID on ExportPlcCommunicationItem_Tcp rather than one shared by the base.
            /// </summary>
            public virtual Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
            }

            /// <summary>
            /// Writes the shared attributes, then the variable list, then history_id; subclasses
            /// call this first, so their own attributes follow history_id.
            /// </summary>
            public virtual void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute(mainSpace, "plcName", PlcKey);
                writer.WriteValueAsAttribute(mainSpace, "user", User);
                writer.WriteValueAsAttribute(mainSpace, "password", Password);
                writer.WriteValueAsAttribute(mainSpace, "sscpSlaveAddress", SscpSlaveAddress);
                // ConnType is already a string, so ToString returns the same value.
                writer.WriteValueAsAttribute(mainSpace, "communicationType", ConnType.ToString());
                writer.WriteValueAsAttribute(mainSpace, "refreshTimeout", RefreshTimeout.ToString());
                writer.WriteValueAsAttribute(mainSpace, "maxDataFlow", MaxDataFlow.ToString());
                // Uses the plain list writer because every element is an ExportPlcVariableItem.
                writer.WriteListOfObjects(mainSpace, "variableList", m_variables);
                writer.WriteValueAsAttribute(mainSpace, "history_id", HistoryId);
            }
        }

        /// <summary>
        /// This GUID is what TypeId returns for proxy items.
        /// </summary>
        [SerializationGuid("E4E285E8-A1AC-4228-AC37-BCD1506DC70D")]
        public sealed class ExportPlcCommunicationItem_Proxy : ExportPlcCommunicationItemAbstract
        {
            public String ProxyId;
            public String ProxyUri;
            public String ProxyHost;
            public Int32 ProxyPort;

            /// <summary>
            /// Adds the proxy id, uri, host and port after the shared attributes.
            /// </summary>
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
                writer.WriteValueAsAttribute(mainSpace, "id", ProxyId);
                writer.WriteValueAsAttribute(mainSpace, "uri", ProxyUri);
                writer.WriteValueAsAttribute(mainSpace, "host", ProxyHost);
                // The Int32 port is passed as a number, unlike the base fields that go through
                // ToString.
                writer.WriteValueAsAttribute(mainSpace, "port", ProxyPort);
            }
        }

        /// <summary>
        /// This GUID is what TypeId returns for TCP items.
        /// </summary>
        [SerializationGuid("F0F6A023-050A-4F0D-A1DC-AC715E0F2019")]
        public sealed class ExportPlcCommunicationItem_Tcp : ExportPlcCommunicationItemAbstract
        {
            public String TcpHost;
            public Int32 TcpPort;

            public override void WriteTo(IWriter writer)
            {
                // Host and port are written after all shared attributes, including history_id.
                base.WriteTo(writer);
                writer.WriteValueAsAttribute(mainSpace, "host", TcpHost);
                writer.WriteValueAsAttribute(mainSpace, "port", TcpPort);
            }
        }

        /// <summary>
        /// Adds no fields; only its distinct GUID sets it apart from the other connection kinds.
        /// </summary>
        [SerializationGuid("FC43A125-EFA5-401E-BFCC-98C43ED9C1C5")]
        public sealed class ExportPlcCommunicationItem_Serial : ExportPlcCommunicationItemAbstract
        {
            public override void WriteTo(IWriter writer)
            {
                base.WriteTo(writer);
            }
        }

        /// <summary>
        /// One PLC variable with fixed attributes and an open list of extra attributes.
        /// </summary>
        public class ExportPlcVariableItem : IRalrovoSerializable
        {
            private string m_variableName;
            private string m_variableType;
            private string m_variableKind;
            private Boolean m_isWritable;
            private UInt32 m_commUid;
            private UInt32 m_offset;
            private UInt32 m_length;
            private List<ExportOtherVarialbeAttrib> m_otherAttribs;

            /// <summary>
            /// Chains to the parameterless constructor so the extra-attribute list exists before it
            /// is needed; the parameter order differs from the order WriteTo uses.
            /// </summary>
            public ExportPlcVariableItem(string variableName, Boolean isWritable, string variableType, uint commUid, uint offset, uint length, string variableKind)
                : this()
            {
                m_variableName = variableName;
                m_isWritable = isWritable;
                m_variableType = variableType;
                m_commUid = commUid;
                m_offset = offset;
                m_length = length;
                m_variableKind = variableKind;
            }

            /// <summary>
            /// Leaves the strings null and the numbers and the flag at their defaults, so only the
            /// empty extra-attribute list is set.
            /// </summary>
            public ExportPlcVariableItem()
            {
                m_otherAttribs = new List<ExportOtherVarialbeAttrib>();
            }

            public void addOtherAttrib(ExportOtherVarialbeAttrib attrib)
            {
                m_otherAttribs.Add(attrib);
            }

            public string DefaultName
            {
                get { return "variable"; }
            }

            public void ReadFrom(IReader reader)
            {
                throw new NotImplementedException();
            }

            public Guid TypeId
            {
                get { throw new NotImplementedException(); }
            }

            /// <summary>
            /// Writes the fixed attributes in this order and then the extra attributes; a variable
            /// with no extras still passes its empty list.
            /// </summary>
            public void WriteTo(IWriter writer)
            {
                writer.WriteValueAsAttribute(mainSpace, "name", m_variableName);
                writer.WriteValueAsAttribute(mainSpace, "isWritable", m_isWritable);
                writer.WriteValueAsAttribute(mainSpace, "type", m_variableType);
                writer.WriteValueAsAttribute(mainSpace, "commUid", m_commUid);
                writer.WriteValueAsAttribute(mainSpace, "offset", m_offset);
                writer.WriteValueAsAttribute(mainSpace, "length", m_length);
                writer.WriteValueAsAttribute(mainSpace, "kind", m_variableKind);
                writer.WriteListOfObjects(mainSpace, "variableAttribList", m_otherAttribs);
            }
        }

        /// <summary>
        /// One extra variable attribute, identified by an AttribID value and carrying a string
        /// value.
        /// </summary>
        public class ExportOtherVarialbeAttrib : IRalrovoSerializable
        {
            public ExportOtherVarialbeAttrib(AttribID attribID, string value)
            {
                m_attribID = attribID;
                m_value = value;
            }

            public string DefaultName
            {
                get { return "variableAttrib"; }
            }

            public void ReadFrom(IReader reader)
            {
                throw new NotImplementedException();
            }

            public Guid TypeId
            {
                get { throw new NotImplementedException(); }
            }

            public void WriteTo(IWriter writer)
            {
                // The id is the enum's numeric value, e.g. Unit gives 5003.
                writer.WriteValueAsAttribute(mainSpace, "id", (uint)m_attribID);
                // The name comes from the enum's ToString, e.g. Unit gives "Unit"; a value outside
                // the enum would be written as its digits.
                writer.WriteValueAsAttribute(mainSpace, "name", m_attribID.ToString());
                writer.WriteValueAsAttribute(mainSpace, "description", m_attribID.ToString());
                writer.WriteValueAsAttribute(mainSpace, "value", m_value);
            }

            private AttribID m_attribID;
            private string m_value;
            /// <summary>
            /// Values run consecutively from 5001 to 5004.
            /// </summary>
            public enum AttribID : uint
            {
                InitialValue = 5001,
                Note = 5002,
                Unit = 5003,
                HistoryId = 5004
            }
        }

        /// <summary>
        /// Namespace passed to every write call in this file.
        /// </summary>
        public const string mainSpace = "opcExport";
    }
}
