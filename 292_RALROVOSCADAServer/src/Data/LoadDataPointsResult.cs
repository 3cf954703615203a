/*
 * Pairs a project data status with a data points collection.
 */
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Server.Data
{
	internal struct LoadDataPointsResult
	{
		public ProjectDataStatus Status;
		public DataPointsCollection DataPointsCollection;
	}
}
