/*
 * History reads and data operations for plugins, addressed by project and data point Guids rather
 * than by DataPoint objects. providerId names the history provider that answers.
 * GetHistorySpecific and GetHistoryTransformed each come in two forms: one with ServerCredentials
 * and forceUrl, and one without.
 */
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RALROVO.SCADA.Shared.Plugins
{
    public interface IServerDataAccess
    {
        /// <summary>
        /// operation is an Action, so an async lambda passed here becomes async void and is not
        /// awaited by the returned Task.
        /// </summary>
        Task DoOperationWithDataAsync(ServerCredentials credentials, Guid projectId, Action<DataOperationContext> operation);
        Task<DPValueProperty> GetHistory(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, Guid dpGuid, DateTime utcFrom, DateTime utcTo, int valueOffset, int valueCount);
        Task<DPValuePropertyCollection> GetHistorySpecific(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, List<Guid> dpGuids, DateTime refTime, int dataSpecification, int valueOffset, int valueCount);
        /// <summary>
        /// Same read as the one above, but without credentials or forceUrl.
        /// </summary>
        Task<DPValuePropertyCollection> GetHistorySpecific(Guid providerId, Guid projectId, List<Guid> dpGuids, DateTime refTime, int dataSpecification, int valueOffset, int valueCount);
        Task<DPValuePropertyCollection> GetHistoryTransformed(ServerCredentials credentials, string forceUrl, Guid providerId, Guid projectId, List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount);
        Task<DPValuePropertyCollection> GetHistoryTransformed(Guid providerId, Guid projectId, List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount);
    }
}
