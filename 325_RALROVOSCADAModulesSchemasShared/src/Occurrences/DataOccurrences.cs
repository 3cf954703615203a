/*
 * Groups every occurrence of one data item, identified by its id, its URI and its
 * OccurrenceDataType. The occurrences are a list of IDataOccurrence items stored as abstract
 * objects, so each element keeps its concrete type.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Occurrences
{
    [SerializationGuid ("3868A1DE-D54A-4C38-8987-70421253E6F8")]
    public class DataOccurrences : IRalrovoSerializable
    {
        public OccurrenceDataType DataType;
        [Obsolete ("Use DataUri.")]
        public Guid DataId;
        public Uri DataUri;
        public List<IDataOccurrence> Occurrences;

        public string DefaultName
        {
            get { return "dataOccurrences"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid (GetType ()); }
        }

        public void ReadFrom (IReader reader)
        {
            DataId = reader.ReadValueAsAttribute<Guid> ("http://dev.vendor.example/scada/schemas", "dId", Guid.Empty);
            DataUri = reader.ReadValueAsAttribute<Uri> ("http://dev.vendor.example/scada/schemas", "dUri", null);
            // A missing dType attribute defaults to DataPoint.
            DataType = reader.ReadValueAsAttribute<OccurrenceDataType> ("http://dev.vendor.example/scada/schemas", "dType", OccurrenceDataType.DataPoint);
            IList<IRalrovoSerializable> objs = reader.ReadListOfAbstractObjects ("http://dev.vendor.example/scada/schemas", "dos", "do");
            // Occurrences is always non-null after reading; with no dos list it is empty.
            Occurrences = new List<IDataOccurrence> ();
            if (objs != null)
            {
                foreach (IRalrovoSerializable o in objs)
                    Occurrences.Add ((IDataOccurrence)o);
            }
        }

        public void WriteTo (IWriter writer)
        {
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "dId", DataId);
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "dUri", DataUri);
            writer.WriteValueAsAttribute ("http://dev.vendor.example/scada/schemas", "dType", DataType);
            // A null list writes no dos element, which reads back as an empty list.
            if (Occurrences != null)
                writer.WriteListOfAbstractObjects<IDataOccurrence> ("http://dev.vendor.example/scada/schemas", "dos", "do", Occurrences);
        }
    }
}
