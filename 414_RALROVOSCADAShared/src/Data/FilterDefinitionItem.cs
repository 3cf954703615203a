/*
 * One filter entry of a request: an optional reference id, a filter id and an optional abstract
 * DataFilterParameter. They are serialized as attributes and a nested object in the request
 * namespace.
 */
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuidAttribute("FF5D4F1C-2E4E-46B7-B59C-9C20DDA4EC9E")]
    public struct FilterDefinitionItem : IRalrovoSerializable
    {
        public int? ReferenceId;
        public Guid FilterId;

        public DataFilterParameter Parameter;

        public string DefaultName
        {
            get { return "fdi"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            ReferenceId = reader.ReadValueAsAttribute<int>(Ns.SCADARequestNs, "refId", null);
            FilterId = reader.ReadValueAsAttribute<Guid>(Ns.SCADARequestNs, "filterId", Guid.Empty);

            // A stored object that is not a DataFilterParameter becomes null here because of the
            // 'as' cast.
            Parameter = reader.ReadAbstractObject(Ns.SCADARequestNs, "parameter") as DataFilterParameter;
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<int?>(Ns.SCADARequestNs, "refId", ReferenceId, null);
            writer.WriteValueAsAttribute<Guid>(Ns.SCADARequestNs, "filterId", FilterId);
            // The parameter object is written only when it is set, while FilterId is always
            // written.
            if (Parameter != null) 
            {
                writer.WriteAbstractObject(Ns.SCADARequestNs, "parameter", Parameter);
            }
        }
    }
}
