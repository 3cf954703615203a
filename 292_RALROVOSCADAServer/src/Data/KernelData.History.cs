/*
 * Multi-point history reads of the SCADA kernel. Both read methods resolve the actual provider id,
 * fetch the provider from the kernel's history register and throw ApplicationException when it is
 * unknown. They then turn the requested ids into DataPoint objects through GetViewableDataPoints,
 * which runs a project call with ViewProjectRightsCheck. Only after that is the read forwarded to
 * the provider, with the paging values and the history state passed through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// History reads over several data points, the way GetHistoryAsync reads one: the provider is
    /// resolved first, then every point must exist and be viewable by the caller.
    /// </summary>
    public partial class KernelData
    {
        /// <summary>
        /// The project with the given id; the caller holds the kernel project data lock (the
        /// project getters are called from within rights calculations that run under it).
        /// </summary>
        internal Project GetProject_ReqKernelProjectDataLock(Guid projectId)
        {
            return m_Projects_ReqKernelProjectDataLock[projectId];
        }

        private List<DataPoint> GetViewableDataPoints(ScadaConnectedPrincipalState principalState, Guid projectId, List<Guid> dpGuids)
        {
            // A successful call adds exactly one point per id in the given order, so the capacity
            // matches. Duplicate ids add the same point twice.
            List<DataPoint> dataPoints = new List<DataPoint>(dpGuids.Count);
            ProjectCallDelegate workingPdc = delegate (DataOperationContext dataContext)
            {
                foreach (Guid dpGuid in dpGuids)
                {
                    DataPoint dp = dataContext.ProjectData[dpGuid];
                    // One missing or unviewable point aborts the whole read with the same
                    // UnauthorizedAccessException. The caller gets no partial list and cannot tell
                    // an unknown id from a forbidden one.
                    if (dp != null && dataContext.DpRightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                        dataPoints.Add(dp);
                    else
                        throw new UnauthorizedAccessException("DP not accessible.");
                }
            };
            // The list returned below holds whatever the delegate added before SetUpProjectCall
            // returned.
            SetUpProjectCall(new ProjectCallParams(principalState, ProjectPermissionItem.ViewProjectRightsCheck, projectId, false,
                                                   DelegateCallOrigin.OutsideOfLock, workingPdc));
            return dataPoints;
        }

        internal async Task<DPValuePropertyCollection> GetHistorySpecificAsync(ScadaConnectedPrincipalState principalState, Guid providerId, string forceUrl, Guid projectId,
            List<Guid> dpGuids, DateTime refTime, int dataSpecification, int valueOffset, int valueCount, string historyState)
        {
            // The provider is resolved before any point is checked, so an unknown provider fails
            // with ApplicationException even when some points would be refused.
            providerId = GetActualProviderId(principalState, providerId, projectId, dpGuids);
            IValuePropertyHistoryProvider provider = Kernel.ValuePropertyHistoryRegister_Typed.GetProvider(providerId);
            if (provider == null)
                throw new ApplicationException("Provider does not exist.");
            List<DataPoint> dataPoints = GetViewableDataPoints(principalState, projectId, dpGuids);
            // The provider receives the already-checked DataPoint objects, not the raw ids.
            return await provider.GetHistorySpecificAsync(forceUrl, dataPoints, refTime, dataSpecification, valueOffset, valueCount, historyState);
        }

        internal async Task<DPValuePropertyCollection> GetHistoryTransformedAsync(ScadaConnectedPrincipalState principalState, Guid providerId, string forceUrl, Guid projectId,
            List<Guid> dpGuids, AggregationRequestParameters parameters, int valueOffset, int valueCount, string historyState)
        {
            providerId = GetActualProviderId(principalState, providerId, projectId, dpGuids);
            IValuePropertyHistoryProvider provider = Kernel.ValuePropertyHistoryRegister_Typed.GetProvider(providerId);
            if (provider == null)
                throw new ApplicationException("Provider does not exist.");
            List<DataPoint> dataPoints = GetViewableDataPoints(principalState, projectId, dpGuids);
            // Same flow as GetHistorySpecificAsync. Only the aggregation parameters take the place
            // of refTime and dataSpecification.
            return await provider.GetHistoryTransformedAsync(forceUrl, dataPoints, parameters, valueOffset, valueCount, historyState);
        }
    }
}
