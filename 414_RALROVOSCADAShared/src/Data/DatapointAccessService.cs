using System;
using RALROVO.Core.Access.Control;
using RALROVO.SCADA.Shared.Kernel.Rights;

namespace RALROVO.SCADA.Shared.Data
{
    /// <summary>
    /// Finds a project's data points for a call and tells what its rights table lets the caller
    /// do with each (a data operation context hands it out).
    /// </summary>
    public class DatapointAccessService
    {
        private readonly DataPointsCollection m_DataPoints;
        private readonly GenericEffectiveRightsTable m_RightsTable;

        public DatapointAccessService(DataPointsCollection dataPoints, GenericEffectiveRightsTable rightsTable)
        {
            m_DataPoints = dataPoints;
            m_RightsTable = rightsTable;
        }

        /// <summary>
        /// False when the project holds no data point of that id.
        /// </summary>
        public bool TryGet(Guid dpId, out DatapointAccessor accessor)
        {
            DataPoint dp = m_DataPoints?[dpId];
            accessor = dp == null ? null : new DatapointAccessor(dp, m_RightsTable);
            return accessor != null;
        }
    }

    /// <summary>
    /// One data point with the caller's rights on it.
    /// </summary>
    public class DatapointAccessor
    {
        private readonly DataPoint m_DataPoint;
        private readonly GenericEffectiveRightsTable m_RightsTable;

        public DatapointAccessor(DataPoint dataPoint, GenericEffectiveRightsTable rightsTable)
        {
            m_DataPoint = dataPoint;
            m_RightsTable = rightsTable;
        }

        public Guid Id => m_DataPoint.Id;

        /// <summary>
        /// The caller may view the data point.
        /// </summary>
        public bool IsReadable => m_RightsTable.PermissionGranted(m_DataPoint, DataPointPermissionItem.ViewDataPointItem);
    }
}
