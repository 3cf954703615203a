using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
	/// <summary>
	/// Provides the mechanism for clients of the compiler to provide a fixed set of <see cref="IdentifierMapCompileStage"/>
	/// output (aka the document which describes all identifiers used when generating code).
	/// </summary>
	public class IdFixture
	{

		/// <summary>
		/// Tells the compiler what to do with identifiers already assigned when this fixture is
		/// used.
		/// </summary>
		public enum Behavior
		{
			DoNothing,
			ClearCurrentIdsAndRecreateEverything,
			// (340's variable id map): the fixture is not looked into (the extractors' default when none is
			// given), and ids are kept with new ones above the current maximum (the id map's default); new values
			DoNotInspect,
			MinIdBoundary,
			// (330's history ids): the fixture gives every id (below MinAutomaticId, new ones above it); a new value
			FullyDefine
		}

		/// <summary>
		/// Outer key selects an identifier entry and inner key one named parameter of that entry;
		/// values are untyped and are checked on read.
		/// </summary>
		private Dictionary<string,Dictionary<string,object>> m_Fixtures;
		public Behavior Influence;

		public IdFixture()
		{
			m_Fixtures = new Dictionary<string, Dictionary<string, object>>();
		}

		/// <summary>
		/// Gathers the UInt32 stored under the given parameter key from every entry; entries that
		/// lack the key or hold another type are skipped, so the result may be empty but is never
		/// null.
		/// </summary>
		public IEnumerable<UInt32> ExtractIds(string key)
		{
			var coll = new List<UInt32>(20);
			foreach(var kvp in m_Fixtures)
			{
				object obj;
				if( kvp.Value.TryGetValue(key, out obj) && obj is UInt32)
					coll.Add((UInt32) obj);
			}
			return coll;
		}

		/// <summary>
		/// Returns false with the default of T when the dictionary is null, the key is missing or
		/// the value has another type; nothing is thrown in those cases.
		/// </summary>
		public static bool ExtractValue<T>(Dictionary<string, object> parms, string paramKey, out T result)
		{
			object obj;
			if (parms != null && parms.TryGetValue(paramKey, out obj) && obj is T)
			{
				result = (T)obj;
				return true;
			}
			else
			{
				result = default(T);
				return false;
			}
		}

		public UInt32 MinAutomaticId { get; set; }

		public bool ExtractValue<T>(string key, string paramKey, out T result)
		{
			Dictionary<string, object> parms;
			// A missing entry leaves parms null, which the static overload turns into a false
			// result.
			m_Fixtures.TryGetValue(key, out parms);
			return ExtractValue<T>(parms, paramKey, out result);
		}

		public void Add(string key, string paramKey, object paramValue)
		{
			Dictionary<string, object> parms;
			if(!m_Fixtures.TryGetValue(key, out parms))
			{
				parms = new Dictionary<string, object>();
				m_Fixtures.Add(key, parms);
			}
			// Throws when the parameter already exists for this key; use AddOrReplace when the
			// value may be set more than once.
			parms.Add(paramKey, paramValue);
		}

		public void AddOrReplace(string key, string paramKey, object paramValue)
		{
			Dictionary<string, object> parms;
			if (!m_Fixtures.TryGetValue(key, out parms))
			{
				parms = new Dictionary<string, object>();
				m_Fixtures.Add(key, parms);
			}
			if(parms.ContainsKey(paramKey))
				parms[paramKey] = paramValue;
			else
				parms.Add(paramKey, paramValue);
		}

	}
}
