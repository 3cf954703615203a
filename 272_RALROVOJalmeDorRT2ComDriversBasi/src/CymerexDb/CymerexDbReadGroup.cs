/*
 * A read group that also carries the request batches the driver computes once in InitRuntime and
 * reuses on every read cycle.
 */
using System;
using System.Collections.Generic;

using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Db.Server.Shared;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.CymerexDb
{
	[SerializationGuid("DC074579-8F24-41C7-B4BF-81EAF23CFDC9")]
	public class CymerexDbReadGroup : ReadGroup<CymerexDbReadElement>
	{
		/// <summary>
		/// One dictionary per server request, mapping an element index to that element's key pairs.
		/// It is null until InitRuntime runs.
		/// </summary>
		internal List<Dictionary<int, KeyValuePair[]>> m_PrecalculatedPairs;

		public CymerexDbReadGroup()
			: base()
		{
		}

		public CymerexDbReadGroup(TimeSpan updatePeriod)
			: base(updatePeriod)
		{
		}
	}
}
