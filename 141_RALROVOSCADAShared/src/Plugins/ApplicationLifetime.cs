/*
 * Defines the contract through which plugin code reaches server data. One call hands a
 * caller-supplied action the data context of a project, and the others fetch data-point history
 * for a time range or a reference time. Each history query takes a value offset and a value count.
 * GetHistorySpecific and GetHistoryTransformed each come in one overload with credentials and
 * forceUrl and one without.
 */
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Plugins
{
	public enum DelegateCallOrigin { FromWithinOfLock, OutsideOfLock }


	/// <summary>
	/// Same shape as the Action&lt;DataOperationContext&gt; that DoOperationWithDataAsync takes.
	/// </summary>
	public delegate void ProjectCallDelegate(DataOperationContext projectCallContext);
	/// <summary>
	/// For data access
	/// </summary>
	public interface IServerDataAccess
	{
		Task DoOperationWithDataAsync(ServerCredentials credentials, System.Guid projectId, Action<DataOperationContext> operation);
		Task<DPValueProperty> GetHistory(ServerCredentials credentials, string forceUrl, System.Guid providerId, System.Guid projectId, System.Guid dpGuid, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount);
		Task<DPValuePropertyCollection> GetHistorySpecific(ServerCredentials credentials, string forceUrl, System.Guid providerId, System.Guid projectId, List<System.Guid> dpGuids, System.DateTime refTime, int dataSpecification, int valueOffset, int valueCount);
		/// <summary>
		/// Same query as the overload above, but without credentials or forceUrl.
		/// </summary>
		Task<DPValuePropertyCollection> GetHistorySpecific(System.Guid providerId, System.Guid projectId, List<System.Guid> dpGuids, System.DateTime refTime, int dataSpecification, int valueOffset, int valueCount);
		/// <summary>
		/// Takes aggregation parameters where GetHistorySpecific takes a reference time and a data
		/// specification.
		/// </summary>
		Task<DPValuePropertyCollection> GetHistoryTransformed(ServerCredentials credentials, string forceUrl, System.Guid providerId, System.Guid projectId, List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount);
		Task<DPValuePropertyCollection> GetHistoryTransformed(System.Guid providerId, System.Guid projectId, List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount);
	}
}
