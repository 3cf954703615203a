/*
 * Records one control on a schema that uses a data item, identified by control id and control
 * name. Only those two strings are serialized as attributes. DataId is kept in memory only and
 * reads back as Guid.Empty.
 */
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Occurrences
{
    [SerializationGuid ("385828A6-493B-4999-A143-5C31116FAD98")]
    public class ControlDataOccurrence : IRalrovoSerializable, IDataOccurrence
    {
        public string ControlId;
        public string ControlName;
        private Guid m_DataId;

        public Guid DataId
        {
            get
            {
                return m_DataId;
            }

            set
            {
                m_DataId = value;
            }
        }

        public string DefaultName
        {
            get { return "controlDataOccurrence"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
        }

        public void ReadFrom (IReader reader)
        {
            // Missing cId or cName attributes read as empty strings, never null.
            ControlId = reader.ReadValueAsAttribute<string> ("http://dev.vendor.example/scada/schemas", "cId", "");
            ControlName = reader.ReadValueAsAttribute<string> ("http://dev.vendor.example/scada/schemas", "cName", "");
        }

        public void WriteTo (IWriter writer)
        {
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "cId", ControlId);
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "cName", ControlName);
        }
    }
}
