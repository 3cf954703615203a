using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RALROVO.SCADA.Shared.Data;


namespace RALROVO.SCADA.Shared.History
{
	/// <summary>
	/// Provides historical data of the source <see cref="DataPoint"/>.
	/// </summary>
	public interface IValuePropertyHistoryProvider
	{
        /// <summary>
        /// With a null historyState, presumably the same as the overload below.
        /// </summary>
        Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount);

        /// <summary>
        /// valueOffset and valueCount page the values within the utcFrom–utcTo range. historyState
        /// is passed on to the provider unchanged.
        /// </summary>
        Task<DPValueProperty> GetHistoryAsync(string forceUrl, DataPoint dataPoint, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount, string historyState);

        /// <MetaDataID>1720</MetaDataID>
        Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount);

        /// <summary>
        /// Fetches history for several data points at once around refTime. How dataSpecification is
        /// interpreted is up to the provider.
        /// </summary>
        Task<DPValuePropertyCollection> GetHistorySpecificAsync(string forceUrl, List<DataPoint> dataPoints, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState);

        /// <MetaDataID>1721</MetaDataID>
        Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount);

        /// <summary>
        /// Aggregated history. AggregationRequestParameters gives the time window (From inclusive,
        /// To exclusive), the interpolation method and the aggregation types.
        /// </summary>
        Task<DPValuePropertyCollection> GetHistoryTransformedAsync(string forceUrl, List<DataPoint> dataPoints, AggregationRequestParameters aggregationRequest, int valueOffset, int valueCount, string historyState);

        /// <MetaDataID>1722</MetaDataID>
        /// <summary>
		/// Sets historical data to the specified <see cref="DataPoint"/>.
		/// </summary>
		/// <param name="dataPoint">The <see cref="DataPoint"/> in whose history the data should be stored.</param>
        /// <param name="requestStream"> The stream with the set of values that should be sent to the history</param>
        /// <param name="format">Determines the parser of the data</param>
        Task SetHistoryAsync(DataPoint dataPoint, System.IO.Stream requestStream, string format);

        /// <summary>
        /// Deletes a part of the history in the specific DataPoint.
        /// </summary>
        /// <param name="dataPoint">The DataPoint whose history should be erased.</param>
        /// <param name="utcFrom">The start of the time interval to be deleted.</param>
        /// <param name="utcTo">The end of the time interval to be deleted.</param>
        Task DeleteHistoryAsync(DataPoint dataPoint, bool deleteVariable, DateTime utcFrom, DateTime utcTo);

        /// <MetaDataID>1724</MetaDataID>
        bool HasHistorySetFor(List<DataPoint> dataPoints);
    }
}
