/*
 * Pairs an id with a subid. The constructor is private, so every key comes from Create, which
 * looks it up through a static two-level dictionary indexed by id and then subid.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Definitions.Events;

namespace RALROVO.Core.Logging
{

	public class TraceKey : Tuple<string, string>
	{
		#region Cache
		/// <summary>
		/// The outer key is the id, the inner key the subid, and the value is the key built for
		/// that pair.
		/// </summary>
		private static readonly Dictionary<string, Dictionary<string, TraceKey>> m_Cache = new Dictionary<string, Dictionary<string, TraceKey>>();
		#endregion

		#region Constructor

		private TraceKey(string id, string subid)
			: base(id, subid)
		{ }

		#endregion

		#region Creation

		public static TraceKey Create(string id, string subid)
		{
			return m_Cache.GetCreate(id).GetCreate(subid, () => new TraceKey(id, subid));
		}

		#endregion
	}
}
