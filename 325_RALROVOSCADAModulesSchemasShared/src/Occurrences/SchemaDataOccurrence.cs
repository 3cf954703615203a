/*
 * Records one schema that uses a data item, with the controls on it that reference that item.
 * Schema id, name, optional URI and the control list are serialized. DataId is kept in memory only
 * and is used by DataOccurrencesRoot to find existing entries.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Occurrences
{
    [SerializationGuid ("133B5815-2D48-4284-BE99-ADE7F1369612")]
    public class SchemaDataOccurrence : IRalrovoSerializable, IDataOccurrence
    {
        private Guid m_DataId;
        public Guid SchemaId;
        public string SchemaName;
        public Uri SchemaUri;
        public List<ControlDataOccurrence> ControlOccurrences;

        public string DefaultName
        {
            get { return "schemaDataOccurrence"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
        }

        public void ReadFrom (IReader reader)
        {
            SchemaId = reader.ReadValueAsAttribute<Guid> ("http://dev.vendor.example/scada/schemas", "sId", Guid.Empty);
            SchemaName = reader.ReadValueAsAttribute<string> ("http://dev.vendor.example/scada/schemas", "sName", "");
            // If the sUri attribute cannot be read, the failure is swallowed and SchemaUri stays
            // null, so the rest of the record still loads.
            try
            {
                SchemaUri = reader.ReadValueAsAttribute<Uri> ("http://dev.vendor.example/scada/schemas", "sUri", null);
            }
            catch
            { }
            IList<ControlDataOccurrence> cdos = reader.ReadListOfObjects<ControlDataOccurrence> ("http://dev.vendor.example/scada/schemas", "cdos", "cdo");
            // Without a cdos element, ControlOccurrences stays null rather than becoming an empty
            // list.
            if (cdos != null)
                ControlOccurrences = new List<ControlDataOccurrence> (cdos);
        }

        public void WriteTo (IWriter writer)
        {
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "sId", SchemaId);
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "sName", SchemaName);
            // A null URI writes no sUri attribute, which reads back as null.
            if (SchemaUri != null)
                writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "sUri", SchemaUri);
            if (ControlOccurrences != null)
                writer.WriteListOfObjects<ControlDataOccurrence> ("http://dev.vendor.example/scada/schemas", "cdos", "cdo", ControlOccurrences);
        }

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
    }
}
