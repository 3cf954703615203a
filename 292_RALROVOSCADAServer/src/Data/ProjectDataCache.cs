using System.Collections.Generic;
using System.Linq;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Kernel.Rights;
using RALROVO.SCADA.Shared.RemoteAccess;

namespace RALROVO.SCADA.Server.Data
{
    /// <summary>
    /// The data points of a project one principal may see (all of them without a rights table),
    /// as descriptors with the actions and alarm operations the table grants; built once per
    /// principal by ActiveProjectInfo and read by the value, alarm and filter calls.
    /// </summary>
    internal class ProjectDataCache
    {
        private readonly DataPointDescriptor[] m_AvailableDataPoints;

        public ProjectDataCache(DataPointsCollection dps, GenericEffectiveRightsTable rightsTable)
        {
            m_AvailableDataPoints = (dps == null ? Enumerable.Empty<DataPoint>() : dps.DataPoints)
                .Where(dp => rightsTable == null || rightsTable.PermissionGranted(dp, DataPointPermissionItem.ViewDataPointItem))
                .Select(dp => new DataPointDescriptor(dp,
                    rightsTable == null || rightsTable.PermissionGranted(dp, DataPointPermissionItem.UseActionPropertiesItem),
                    rightsTable == null || rightsTable.PermissionGranted(dp, DataPointPermissionItem.ExecuteAlarmActionsItem)))
                .ToArray();
        }

        /// <summary>
        /// The cached array itself: callers read it and must not change it.
        /// </summary>
        public DataPointDescriptor[] GetReferenceToAvailableDataPointDescriptions()
        {
            return m_AvailableDataPoints;
        }

        /// <summary>
        /// Adds the descriptors from the offset on that pass (alarm data points only, when asked)
        /// and the filter (every one without a filter), up to count; offsetOut is the index after
        /// the last one added.
        /// </summary>
        public void FillFilteredDpDescriptors(List<ExtendedDpDescriptor> result, bool alarmDpsOnly, int offset, ref int offsetOut, int count, IDataFilter filter)
        {
            for (int i = offset; i < m_AvailableDataPoints.Length && result.Count < count; i++)
            {
                var descriptor = m_AvailableDataPoints[i];
                if (alarmDpsOnly && descriptor.Dp.Alarm == null)
                    continue;
                ISuitabilityResult[] suitability = null;
                if (filter != null)
                {
                    suitability = filter.IsSuitable(descriptor.Dp);
                    if (suitability == null || suitability.Length == 0)
                        continue;
                }
                result.Add(new ExtendedDpDescriptor { Descriptor = descriptor, SuitabilityResult = suitability });
                offsetOut = i + 1;
            }
        }
    }
}
