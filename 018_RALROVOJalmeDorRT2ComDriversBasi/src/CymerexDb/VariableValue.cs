/*
 * Last driver result for an element: a value, null when no record matched, and its error flag.
 */
using RALROVO.Db.Server.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	internal struct VariableValue
	{
		internal bool CommError;

		internal ValueItem Value;
	}
}
