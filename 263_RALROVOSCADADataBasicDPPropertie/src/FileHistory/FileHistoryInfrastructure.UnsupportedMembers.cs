using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
	// The history provider members the file history does not serve (the part of the class that did not
	// come): the file history only reads values back over a time range (GetHistoryAsync), as its older
	// copy (136) says by throwing for the rest.
	internal partial class FileHistoryInfrastructure
	{
		public Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount)
		{
			throw new NotImplementedException();
		}

		public Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState)
		{
			throw new NotImplementedException();
		}

		public Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount)
		{
			throw new NotImplementedException();
		}

		public Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount, string historyState)
		{
			throw new NotImplementedException();
		}

		public Task SetHistoryAsync(DataPoint dataPoint, Stream requestStream, string format)
		{
			throw new NotImplementedException();
		}

		public Task DeleteHistoryAsync(DataPoint dataPoint, bool deleteVariable, DateTime utcFrom, DateTime utcTo)
		{
			throw new NotImplementedException();
		}

		public Task ReplaceHistoryAsync(DataPoint dataPoint, Stream requestStream)
		{
			throw new NotImplementedException();
		}
	}
}
