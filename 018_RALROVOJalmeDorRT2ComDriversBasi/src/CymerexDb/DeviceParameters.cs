/*
 * Per-device state held by the driver in its URL-keyed map: the database client.
 */
using RALROVO.Db.ServerAccess;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	internal class DeviceParameters
	{
		public TorsaRixClient DbClient;
	}
}
