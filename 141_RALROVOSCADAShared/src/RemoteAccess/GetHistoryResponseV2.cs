/*
 * Writes a version 2 history response through the project's serialization writer. Paging offsets,
 * the count and state strings go out as attributes, followed by one entry per provider, and each
 * entry holds a provider id and its data point histories. Both the response and the nested
 * provider entry can only be written, because reading either one throws NotSupportedException.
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
			// Starts with an empty provider list and a zero count, so WriteTo has a list to write
			// even when no provider was added.
			this.ProvidersHistories = new List<ProviderHistories>();
			this.Count = 0;
		}

		public string DefaultName
		{
			get { return "getHistoryRespV2"; }
		}

		public Guid TypeId
		{
			get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}
		
		public void ReadFrom(IReader reader)
		{
			throw new NotSupportedException();
		}
		
		public void WriteTo(IWriter writer)
		{
			// count, nextOffset, nextDataPointOffset and nextHistoryState are always written, and
			// nextHistoryState is written even when it is null. serverState is written only when
			// it is set.
			writer.WriteValueAsAttribute(ResponseXmlNamespace, "count", this.Count);
			writer.WriteValueAsAttribute(ResponseXmlNamespace, "nextOffset", this.NextOffset);
			writer.WriteValueAsAttribute(ResponseXmlNamespace, "nextDataPointOffset", this.NextDpOffset);
			writer.WriteValueAsAttribute(ResponseXmlNamespace, "nextHistoryState", this.HistoryState);

			if (this.ServerState != null)
				writer.WriteValueAsAttribute(ResponseXmlNamespace, "serverState", this.ServerState);

			writer.WriteListOfAbstractObjects(ResponseXmlNamespace, "providers", this.ProvidersHistories);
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
				get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
			}
			
			public void ReadFrom(IReader reader)
			{
				throw new NotSupportedException();
			}
			
			public void WriteTo(IWriter writer)
			{
				// The isHistoryV2 flag goes into the writer's shared serialization parameters
				// before the data point list is written, so it is already set when each entry is
				// written.
				writer.SerializationParameters.SetData("isHistoryV2", true);

				writer.WriteValueAsAttribute(ResponseXmlNamespace, "providerId", this.ProviderId);
				// Each DPValueProperty is written as a dataPointHistory element inside dataPoints.
				writer.WriteListOfAbstractObjects(ResponseXmlNamespace, "dataPoints", "dataPointHistory", this.DpHistories);
			}
		}
	}
}
