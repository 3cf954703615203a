/*
 * Indexes one user's cached variables four ways and answers key-based queries over them. Each
 * variable is found by a cache key built from its keys, by VariableId through an inner int id, by
 * inner id directly, and through a per-key-id KeyReferences reverse index from key values to inner
 * ids. Add and Remove keep all four maps in step. GetVariables narrows each requested key set to a
 * small candidate list, checks every key id and value pair on those candidates, sorts the matches
 * by id, merges duplicates when several key sets were given, and returns a page of copies.
 */
using RALROVO.Db.Server.Infrastructure;
using RALROVO.Db.Server.Infrastructure.Variables;
using RALROVO.Db.Server.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace RALROVO.Db.Server.Engine.Variables {
	// not thread safe!
	internal class VariableCache {
		public VariableCache(Guid userId, INameCache keyCache) {
			if (keyCache == null) {
				throw new ArgumentException("keyCache");
			}
			m_UserId = userId;
			m_KeyCache = keyCache;
			m_CacheKeyMapping = new Dictionary<string, CachedVariable>();
			m_VariableIdMap = new Dictionary<VariableId, int>();
			m_VariablesById = new Dictionary<int, CachedVariable>();
			m_KeyReferences = new Dictionary<int, KeyReferences>();
		}
		public int Count {
			get {
				return m_CacheKeyMapping.Count;
			}
		}
		internal IEnumerable<CachedVariable> AllVariables {
			get {
				return m_CacheKeyMapping.Values;
			}
		}
		/// <summary>
		/// Sums what each KeyReferences reports from its own TrimExcess; what that count means is
		/// decided by KeyReferences.
		/// </summary>
		internal int TrimExcess() {
			int count = 0;
			foreach (KeyReferences kr in m_KeyReferences.Values) {
				count += kr.TrimExcess();
			}
			return count;
		}
		/// <summary>
		/// A VariableId counts only when it maps to an inner id that still has a variable in
		/// m_VariablesById.
		/// </summary>
		public bool Exists(VariableId variableId) {
			if (m_VariableIdMap.ContainsKey(variableId)) {
				Int32 innerId = m_VariableIdMap[variableId];
				return m_VariablesById.ContainsKey(innerId);
			}
			return false;
		}
		public bool ExistsCacheKey(string cacheKey) {
			return m_CacheKeyMapping.ContainsKey(cacheKey);
		}
		public bool TryGetVariableByCacheKey(string cacheKey, out CachedVariable cached) {
			if (m_CacheKeyMapping.TryGetValue(cacheKey, out cached)) {
				return true;
			}
			cached = default(CachedVariable);
			return false;
		}
		/// <summary>
		/// The key comes from the variable keys alone, with an empty first argument; the return
		/// value of GetCacheKey is used and its out value is discarded.
		/// </summary>
		public static string CreateCacheKey(KeyValuePair[] variableKeys) {
			string cacheKey;
			return ValueRecord.GetCacheKey(String.Empty, variableKeys, out cacheKey);
		}
		private string CreateCacheKey(CachedVariable cached) {
			return CreateCacheKey(cached.Variable.Keys);
		}
		/// <summary>
		/// A duplicate cache key throws before any map is touched. Otherwise the variable gets the
		/// next inner id and is entered in every map, and each of its key ids gets a KeyReferences
		/// the first time that id is seen.
		/// </summary>
		internal void Add(CachedVariable variable) {
			string cacheKey = CreateCacheKey(variable);
			if (!m_CacheKeyMapping.ContainsKey(cacheKey)) {
				m_CacheKeyMapping.Add(cacheKey, variable);
				int innerId = m_NextVariableId++;
				m_VariableIdMap.Add(variable.Id, innerId);
				m_VariablesById.Add(innerId, variable);
				if (variable.Keys != null) {
					for (int i = 0; i < variable.Keys.Length; i++) {
						KeyIdValue kv = variable.Keys[i];
						KeyReferences kr;
						if (!m_KeyReferences.TryGetValue(kv.KeyId, out kr)) {
							kr = new KeyReferences(kv.KeyId);
							m_KeyReferences.Add(kr.KeyId, kr);
						}
						kr.AddVariable(kv, innerId);
					}
				}
			} else {
				throw new NotImplementedException("Existuji dve promenne se stejnym cacheKey (chyba pri tvoreni promennych). Reseni - promennou smazat nebo treba dodat klic, aby se lisila?");
			}
		}
		/// <summary>
		/// The cache key is rebuilt from the variable's keys, so they must match those it was added
		/// with. A KeyReferences whose ValueCount drops to zero is taken out of m_KeyReferences.
		/// </summary>
		internal void Remove(CachedVariable variable) {
			string cacheKey = CreateCacheKey(variable);
			m_CacheKeyMapping.Remove(cacheKey);
			int innerId;
			if (m_VariableIdMap.TryGetValue(variable.Id, out innerId)) {
				m_VariableIdMap.Remove(variable.Id);
				m_VariablesById.Remove(innerId);
				if (variable.Keys != null) {
					for (int i = 0; i < variable.Keys.Length; i++) {
						KeyIdValue kv = variable.Keys[i];
						KeyReferences kr;
						if (m_KeyReferences.TryGetValue(kv.KeyId, out kr)) {
							kr.RemoveVariable(kv, innerId);
							if (kr.ValueCount == 0) {
								m_KeyReferences.Remove(kr.KeyId);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Each KeyValuePair[] in keyValues is one alternative, and the matches of all alternatives
		/// are appended to one list. A null or empty condition returns every variable, in
		/// m_CacheKeyMapping order.
		/// </summary>
		public List<Variable> GetVariables(VariableCollection allVariables, List<KeyValuePair[]> keyValues, int variableOffset, int variableCount, out int nextVariableOffset) {
			if ((keyValues == null) || KeyValuePair.EmptyCondition(keyValues)) {
				// no filter - return all variables
				return RetrieveCopiesOfVariables(m_CacheKeyMapping.Values, variableOffset, variableCount, out nextVariableOffset);
			}
			DateTime start = System.DateTime.Now;
			List<CachedVariable> selected = new List<CachedVariable>();
			int visited = 0;
			List<CachedVariable> variablesToScan = new List<CachedVariable>();
			foreach (KeyValuePair[] keys in keyValues) {
				KeyIdValue[] keyIds = null;
				IEnumerable<CachedVariable> variablesSubSet = null;
				// An inner-id key owned by this user makes that one variable the only candidate;
				// otherwise the reverse index picks candidates. If neither finds any, this key set
				// adds nothing, because no full scan is done.
				if (PreselectVariableByInnerId(allVariables, keys, variablesToScan)) {
					keyIds = m_KeyCache.ConvertKeys(keys, true);
					variablesSubSet = variablesToScan;
				} else {
					keyIds = m_KeyCache.ConvertKeys(keys, false);
					if (PreselectVariablesByKeyIdValues(keyIds, variablesToScan)) {
						variablesSubSet = variablesToScan;
					}
				}
				if (variablesSubSet != null) {
					foreach (CachedVariable variable in variablesSubSet) {
						visited++;
						// jsou v cachi takove klice?
						bool match = true;
						// Every searched pair must appear among the variable's own keys. KeyId -1
						// means the name cache does not know the key, so nothing can match.
						foreach (KeyIdValue search in keyIds) {
							if (search.KeyId == -1) {
								// tento klic neni v cachi
								match = false;
								break;
							} else {
								bool found = false;
								foreach (KeyIdValue have in variable.Keys) {
									// v dodanych keyValues mam i zadanou dvojici
									if ((have.KeyId == search.KeyId) && (have.Value == search.Value)) {
										found = true;
										break;
									}
								}
								if (!found) {
									match = false;
									break;
								}
							}
						}
						if (match) {
							selected.Add(variable);
						}
					}
				}
			}
			RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Selected after: {0}s", (DateTime.Now - start).TotalSeconds);

			// Sorting by id puts a variable matched by several key sets next to its copies, which
			// CompressResults needs. With one key set no duplicates can arise, so compression is
			// skipped.
			selected.Sort(CachedVariableIdComparer.Default);
			RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Checked variables:    {0}", visited);
			RalrovoDbTraceSource.Engine.TraceEvent(TraceEventType.Verbose, 0, "Identified variables: {0} First: {1} Last: {2}", selected.Count, selected.Count > 0 ? selected[0].Id.Value : "", selected.Count > 0 ? selected[selected.Count - 1].Id.Value : "");
			if (keyValues.Count > 1) {
				CompressResults(selected);
			}
			return RetrieveCopiesOfVariables(selected, variableOffset, variableCount, out nextVariableOffset);
		}
		/// <summary>
		/// Takes the first inner-id key that resolves in allVariables to a variable of m_UserId.
		/// Inner ids of other users are passed over, and the search goes on to the next key.
		/// </summary>
		private bool PreselectVariableByInnerId(VariableCollection allVariables, KeyValuePair[] keys, List<CachedVariable> variablesToScan) {
			variablesToScan.Clear();

			// find only one value by inner Id if possible - maximum of data are same for all variables, so inner Id will filter the most of variables
			for (int i = 0; i < keys.Length; i++) {
				KeyValuePair search = keys[i];
				if (search == null || search.Value == null) {
					continue;
				}
				if (KeyValuePair.IsInnerId(search)) {
					CachedVariable cv;
					if (allVariables.TryGetCached(new VariableId(search.Value), out cv)) {
						if (cv.UserId == m_UserId) {
							variablesToScan.Add(cv);
							return true;
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Keeps the shortest reference list among keys that have a known KeyId and a value. For
		/// example, if key A lists 500 inner ids and key B lists 3, only 3 variables are scanned.
		/// It returns false when no list is found or the shortest list is empty.
		/// </summary>
		private bool PreselectVariablesByKeyIdValues(KeyIdValue[] keyIds, List<CachedVariable> variablesToScan) {
			variablesToScan.Clear();

			// find variable subset
			IList<int> foundInnerIds = null;
			for (int i = 0; i < keyIds.Length; i++) {
				KeyIdValue idv = keyIds[i];
				if (idv.KeyId != -1 && idv.Value != null) {
					KeyReferences refs;
					if (m_KeyReferences.TryGetValue(idv.KeyId, out refs)) {
						IList<int> refVars = refs.GetReferences(idv.Value);
						if (refVars != null) {
							if (foundInnerIds == null || foundInnerIds.Count > refVars.Count) {
								foundInnerIds = refVars;
							}
						}
					}
				}
			}

			if (foundInnerIds != null && foundInnerIds.Count > 0) {
				for (int i = 0; i < foundInnerIds.Count; i++) {
					CachedVariable cv;
					if (m_VariablesById.TryGetValue(foundInnerIds[i], out cv)) {
						variablesToScan.Add(cv);
					}
				}
				return true;
			}

			return false;
		}
		/// <summary>
		/// Searches every value from startIndex in every KeyReferences and keeps the smallest
		/// non-empty list. Unlike the other preselect methods, it adds to variablesToScan without
		/// clearing it first.
		/// </summary>
		internal void PreselectVariablesByKeyValues(List<CachedVariable> variablesToScan, String[] searchValues, Int32 startIndex) {
			if (searchValues != null && searchValues.Length > 0) {
				// find variable subset
				IList<int> foundInnerIds = null;
				int foundInnerIdsCount = 0;
				for (int i = startIndex; i < searchValues.Length; i++) {
					string search = searchValues[i];
					foreach (KeyReferences refs in m_KeyReferences.Values) {
						var foundIds = refs.GetReferences(search);
						if (foundIds != null && foundIds.Count > 0) {
							if (foundInnerIds == null || foundIds.Count < foundInnerIdsCount) {
								foundInnerIds = foundIds;
								foundInnerIdsCount = foundIds.Count;
							}
						}
					}
				}

				if (foundInnerIds != null && foundInnerIds.Count > 0) {
					for (int i = 0; i < foundInnerIds.Count; i++) {
						CachedVariable cv;
						if (m_VariablesById.TryGetValue(foundInnerIds[i], out cv)) {
							variablesToScan.Add(cv);
						}
					}
				}
			}
		}
		/// <summary>
		/// Drops adjacent entries with equal Id in place, keeping the first of each run, so the
		/// list must already be sorted. Trace: ids [1,1,2,3,3] become [1,2,3,3,3] with current=2,
		/// and the list is then cut to 3 items.
		/// </summary>
		internal static void CompressResults(List<CachedVariable> list) {
			if (list.Count > 0) {
				int current = 0;
				for (int i = 0; i < list.Count; i++) {
					var a = list[current];
					var b = list[i];
					if (a.Id != b.Id) {
						current++;
						if (current < i) {
							list[current] = b;
						}
					}
				}
				current++;
				while (list.Count > current) {
					list.RemoveAt(list.Count - 1);
				}
			}
		}
		/// <summary>
		/// Returns at most variableCount items starting at variableOffset, where -1 means all the
		/// rest. nextVariableOffset stays -1 unless more remain. Example: with 10 variables, offset
		/// 4 and count 3, items 4–6 come back and next is 7; offset 8 and count 5 is cut to 2 items
		/// and next is -1.
		/// </summary>
		private List<Variable> RetrieveCopiesOfVariables(ICollection<CachedVariable> variables, int variableOffset, int variableCount, out int nextVariableOffset) {
			nextVariableOffset = -1;
			if (variableOffset >= variables.Count) {
				return new List<Variable>();
			}
			if (variableCount == -1) {
				variableCount = variables.Count - variableOffset;
			}
			if (variableOffset + variableCount > variables.Count) {
				variableCount = variables.Count - variableOffset;
			}
			List<Variable> result = new List<Variable>(variableCount);
			foreach (CachedVariable cached in variables.Skip(variableOffset)) {
				// Callers get a DeepClone copy, not the cached instance.
				Variable clone = cached.Variable.DeepClone();
				result.Add(clone);
				if (result.Count == variableCount) {
					break;
				}
			}
			if (variableOffset + variableCount < variables.Count) {
				nextVariableOffset = variableOffset + variableCount;
			}
			return result;
		}
		private readonly Guid m_UserId;
		private readonly INameCache m_KeyCache;
		private readonly System.Collections.Generic.Dictionary<string, CachedVariable> m_CacheKeyMapping;
		/// <summary>
		/// Maps VariableId to the inner id, and m_VariablesById maps that inner id back to the
		/// variable; the reverse index stores only inner ids.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<VariableId, int> m_VariableIdMap;
		private readonly System.Collections.Generic.Dictionary<int, CachedVariable> m_VariablesById;
		/// <summary>
		/// Maps a key id to its KeyReferences, the reverse index from key values to inner ids.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<int, KeyReferences> m_KeyReferences;
		/// <summary>
		/// Starts at 1 and only grows, so an inner id is never reused after Remove.
		/// </summary>
		private int m_NextVariableId = 1;
	}
}
