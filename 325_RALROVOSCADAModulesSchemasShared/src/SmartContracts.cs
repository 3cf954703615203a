/*
 * Defines serializable structs for the data points and properties a project uses, and for data
 * point values and ids per project. Each type has a fixed SerializationGuid and a default element
 * name. Each writes the project id as a "projId" attribute followed by its list or object, all in
 * one shared datapoints namespace. Because these are structs, assignment copies them, but the
 * copies still share the same list objects.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared
{
    using RALROVO.Core.Extensions;
    using RALROVO.SCADA.Shared.Data;
    using RALROVO.SCADA.Shared.RemoteAccess;
    using System;
    using System.Collections.Generic;

    [SerializationGuid("E49ECECF-2637-452A-91F9-593F429F887B")]
	public partial struct DataPointUsedProperties : IRalrovoSerializable
    {
        /// <summary>
        /// DpId is written as an attribute even when PropertyNames is null, so the element keeps
        /// its id.
        /// </summary>
        public Guid DpId;
        public List<string> PropertyNames;

        public String DefaultName
        {
            get
            {
                return "dataPointUsedProperties";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// The propNames list is written only when it is not null.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "dpId",
                DpId);

            // "propNames" wraps one "propName" element per name. A null list writes nothing, while
            // an empty list is passed on to the writer.
            if (PropertyNames != null)
                writer.WriteListOfValues(
                    "http://dev.jalmedor.eu/scada/datapoints",
                    "propNames",
                    "propName",
                    PropertyNames);
        }
    }

    [SerializationGuid("8C961140-03C3-486B-AA86-EB8937398CD5")]
	public partial struct ProjectUsedProperties : IRalrovoSerializable
    {
        public Guid ProjectId;
        /// <summary>
        /// Each entry is written by its own WriteTo as a "dpp" element under "dpProps".
        /// </summary>
        public List<DataPointUsedProperties> DataPointProperties;

        public string DefaultName
        {
            get
            {
                return "projectUsedProperties";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "projId",
                ProjectId);

            // As with property names, a null list is skipped and an empty one is handed to the
            // writer.
            if (DataPointProperties != null)
                writer.WriteListOfObjects(
                    "http://dev.jalmedor.eu/scada/datapoints",
                    "dpProps",
                    "dpp",
                    DataPointProperties);
        }
    }

    [SerializationGuid("18B228E7-8F4F-4796-8A71-940652C34C8A")]
	public struct ProjectUsedDataPoints : IRalrovoSerializable
    {
        public Guid ProjectId;
        public List<DataPointDescriptor> DataPoints;

        public string DefaultName
        {
            get
            {
                return "projectUsedDataPoints";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Reads back what WriteTo writes: the "projId" attribute and the "dps" list of "dp"
        /// elements.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "projId",
                Guid.Empty);

            var dataPoints = reader.ReadListOfObjects<DataPointDescriptor>(
                "http://dev.jalmedor.eu/scada/datapoints",
                "dps",
                "dp");
            // Cleared first so that, when the input has no list, a struct that already held data
            // points does not keep the old ones. A list that is present is copied into a new List.
            DataPoints = null;
            if (dataPoints != null)
                DataPoints = new List<DataPointDescriptor>(dataPoints);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "projId",
                ProjectId);

            if (DataPoints != null)
                writer.WriteListOfObjects(
                    "http://dev.jalmedor.eu/scada/datapoints",
                    "dps",
                    "dp",
                    DataPoints);
        }
    }

    [SerializationGuid("3A2E855E-6709-46AD-990B-D91E3AB8D95D")]
	public struct ProjectDataPointValues : IRalrovoSerializable
    {
        public Guid ProjectId;
        /// <summary>
        /// A single object under "dpVals". Unlike the list-holding structs, WriteTo writes it with
        /// no null check.
        /// </summary>
        public DataPointValues DPValues;

        public string DefaultName
        {
            get
            {
                return "projectDataPointValues";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "projId",
                Guid.Empty);

            DPValues = reader.ReadObject<DataPointValues>(
                "http://dev.jalmedor.eu/scada/datapoints",
                "dpVals");
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "projId",
                ProjectId);

            writer.WriteObject(
                "http://dev.jalmedor.eu/scada/datapoints",
                "dpVals",
                DPValues);
        }
    }

    [SerializationGuid("B4F9FDFF-2BC1-48D8-A857-3A092703523D")]
    public struct ProjectDataPointIds : IRalrovoSerializable
    {
        public Guid ProjectId;
        public List<Guid> DpIds;

        public string DefaultName
        {
            get
            {
                return "projectDataPointIds";
            }
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        public void ReadFrom(IReader reader)
        {
            ProjectId = reader.ReadValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "projId",
                Guid.Empty);

            var dpIds = reader.ReadListOfValues<Guid>(
                    "http://dev.jalmedor.eu/scada/datapoints",
                    "dpIds",
                    "dpId");

            // When no list is read, DpIds keeps whatever it held before, because it is not reset
            // here as in ProjectUsedDataPoints.
            if (dpIds != null)
                DpIds = new List<Guid>(dpIds);
        }

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(
                "http://dev.jalmedor.eu/scada/datapoints",
                "projId",
                ProjectId);

            // DpIds is passed to the writer with no null check, unlike the other lists in this
            // file.
            writer.WriteListOfValues(
                    "http://dev.jalmedor.eu/scada/datapoints",
                    "dpIds",
                    "dpId",
                    DpIds);
        }
    }
}
