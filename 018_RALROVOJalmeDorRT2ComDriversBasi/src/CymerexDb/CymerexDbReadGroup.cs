/*
 * Read group that adds the driver's precomputed request batches to the base group.
 */
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("DC074579-8F24-41C7-B4BF-81EAF23CFDC9")]
	public class CymerexDbReadGroup : ReadGroup<CymerexDbReadElement>
	{
		/// <summary>
		/// Each batch maps element index to key set with at most 1000 entries; built by the driver
		/// at start-up and null before.
		/// </summary>
		internal List<Dictionary<int, KeyValuePair[]>> m_PrecalculatedPairs;
	}
}
