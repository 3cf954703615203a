/*
 * Contract that a history source implements to read and change stored values of data points. Reads
 * come in three shapes: a time range for one point, a reference time with a dataSpecification code
 * for several points, and an AggregationRequestParameters transform for several points. Each read
 * is paged by valueOffset and valueCount, and each has a second overload with a historyState
 * string. Writes pass a Stream: SetHistoryAsync with a format name, ReplaceHistoryAsync without
 * one.
 */
using RALROVO.SCADA.Shared.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.History
{
    public interface IValuePropertyHistoryProvider
    {
        Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount);
        Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState);

        Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount);
        Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState);

        Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount);
        Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount, string historyState);

        Task SetHistoryAsync(DataPoint dataPoint, Stream requestStream, string format);

        Task DeleteHistoryAsync(DataPoint dataPoint, bool deleteVariable, DateTime utcFrom, DateTime utcTo);

        Task ReplaceHistoryAsync(DataPoint dataPoint, Stream requestStream);

        /// <summary>
        /// Synchronous, unlike every other member here, so implementations cannot await inside it.
        /// </summary>
        bool HasHistorySetFor(List<DataPoint> dataPoints);



    }
}
