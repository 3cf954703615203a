using RALROVO.AlvoTix.DataAccess;

namespace RALROVO.AlvoTix.IDE.VariablesAccess
{
	// Holds information about runtime-provided data
	struct RuntimeInfo
	{
		// Stores the Base Statistics
		public BasicDeviceStatistics DeviceStats;
		// Stores the Device Mode
		public DeviceRunMode DeviceMode;
	}
}
