/*
 * Write-only serializable response for paged history reads: ReadFrom throws, and WriteTo emits the
 * paging counters and states as attributes, then the per-provider histories as a list of abstract
 * objects. Each ProviderHistories item in turn writes its provider id and its data point values.
 * Type identity comes from the SerializationGuid attribute on each class, so changing a guid
 * changes the TypeId the serializer sees.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("D70D8BCB-04A7-4BCA-A626-4F6DD466C6E0")]
    public class GetHistoryResponseV2 : IRalrovoSerializable
    {
        public const string ResponseXmlNamespace = "http://dev.vendor.example/scada/getHistoryV2/response";

        [DataMember]
        public int NextOffset;

        [DataMember]
        public int Count;

        [DataMember]
        public int NextDpOffset;

        [DataMember]
        public List<ProviderHistories> ProvidersHistories;

        [DataMember]
        public string HistoryState;

        [DataMember]
        public string ServerState;

        public GetHistoryResponseV2()
        {
            // Starting with an empty list lets WriteTo emit an empty providers list when nothing
            // was added.
            ProvidersHistories = new List<ProviderHistories>();
            Count = 0;
        }

        public string DefaultName
        {
            get { return "getHistoryRespV2"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            throw new NotSupportedException("Reading of this response is not supported.");
        }

        public void WriteTo(IWriter writer)
        {
            // Attributes are written in a fixed order. HistoryState is written even when null,
            // while ServerState is left out entirely when null.
            writer.WriteValueAsAttribute(ResponseXmlNamespace, "count", Count);
            writer.WriteValueAsAttribute(ResponseXmlNamespace, "nextOffset", NextOffset);
            writer.WriteValueAsAttribute(ResponseXmlNamespace, "nextDataPointOffset", NextDpOffset);
            writer.WriteValueAsAttribute(ResponseXmlNamespace, "nextHistoryState", HistoryState);
            if (ServerState != null)
            {
                writer.WriteValueAsAttribute(ResponseXmlNamespace, "serverState", ServerState);
            }
            writer.WriteListOfAbstractObjects(ResponseXmlNamespace, "providers", ProvidersHistories);
        }

        [SerializationGuid("267DB634-857B-428A-B0B2-B0E9803EAEC5")]
        [DataContract(Name = "providerHistories")]
        public class ProviderHistories : IRalrovoSerializable
        {
            [DataMember]
            public Guid ProviderId { get; set; }
            [DataMember]
            public List<DPValueProperty> DpHistories { get; set; }

            public string DefaultName
            {
                get { return "providerHistories"; }
            }

            public Guid TypeId
            {
                get { return SerializationGuidAttribute.GetTypeGuid(GetType()); }
            }

            public void ReadFrom(IReader reader)
            {
                throw new NotSupportedException("Reading of provider histories is not supported.");
            }

            public void WriteTo(IWriter writer)
            {
                // The isHistoryV2 flag is set on the writer's serialization parameters before the
                // data point list is written, so it is already in place while each DPValueProperty
                // item serializes.
                writer.SerializationParameters.SetData("isHistoryV2", true);
                writer.WriteValueAsAttribute(ResponseXmlNamespace, "providerId", ProviderId);
                // Each data point is written as a dataPointHistory element inside the dataPoints
                // list.
                writer.WriteListOfAbstractObjects(ResponseXmlNamespace, "dataPoints", "dataPointHistory", DpHistories);
            }
        }
    }
}
