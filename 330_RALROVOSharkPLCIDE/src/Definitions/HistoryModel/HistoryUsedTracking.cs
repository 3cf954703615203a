/*
 * Tracks which variables are referenced by the probes of history log items, so callers can use an
 * extension method to ask whether a variable is used in history. Update collects the probe
 * variable references of every history log item in the global solution lookup. Under a lock, it
 * then compares them with the current set, builds a fresh set and swaps it into a volatile field.
 * Readers never take the lock and only query whichever set is current; a published set is not
 * modified afterwards. Variables that were added or removed get their UsedInHistoryLog temporary
 * property refreshed on the UI context.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Search;
using RALROVO.Core.Extensions;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
	public static class HistoryUsedTracking
	{
		/// <summary>
		/// Serializes updates only; IsUsedInHistory reads m_HistoryUsedVariables without locking.
		/// </summary>
		private static readonly object m_UpdateLock = new object();
		/// <summary>
		/// Volatile because updates replace the whole set instead of editing it, so reader threads
		/// see the latest reference.
		/// </summary>
		private static volatile HashSet<VariableModelReference> m_HistoryUsedVariables
			= new HashSet<VariableModelReference>();

		/// <summary>
		/// Per-variable flags used by the comparison: IsPresent means a probe references the
		/// variable now, and WasPresent means it is in the current set.
		/// </summary>
		private class MergeNode
		{
			public bool IsPresent;
			public bool WasPresent;
		}

		/// <summary>
		/// Determines if a variable is used in the history log.
		/// </summary>
		/// <param name="variableModelRefrence">The variable model reference.</param>
		/// <returns>Is the variable <paramref name="variableModelRefrence"/> used in history engine.</returns>
		public static bool IsUsedInHistory(this VariableModelReference variableModelRefrence)
		{
			return m_HistoryUsedVariables.Contains(variableModelRefrence);
		}

		internal static void Update()
		{
			// Gathered before the lock is taken; ToArray materializes the query so the comparison
			// works on a fixed snapshot.
			VariableModelReference[] activeProbes = ((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["solution_items"])
				.OfType<Item>()  // all items
				.WhereIsItem("historylog") // all history log items
				.SelectMany(historyLog => HistoryLogProperties.Probes.Get(historyLog)) // all linked variable probes
				.Select(probe => probe.VariableRef) // all variables
				.ToArray();

			lock (m_UpdateLock)
			{
				Update_NeedsLock(activeProbes);
			}
		}

		/// <summary>
		/// Must be called while holding m_UpdateLock. If both lists are empty, nothing changes. If
		/// only one is empty, the comparison is skipped and everything is either added or removed.
		/// </summary>
		private static void Update_NeedsLock(IReadOnlyList<VariableModelReference> activeProbes)
		{
			// update the list of variables used by the history engine
			if (m_HistoryUsedVariables.Count > 0 || activeProbes.Count > 0)
			{
				if (m_HistoryUsedVariables.Count > 0 && activeProbes.Count > 0)
				{
					// Example: current {A, B} and probes {B, C} give common B, added C and removed
					// A. Duplicate probe references collapse into one key.
					var mergedVariablesLists = new Dictionary<VariableModelReference, MergeNode>();
					foreach (VariableModelReference file in activeProbes)
					{
						mergedVariablesLists.GetCreate(file).IsPresent = true;
					}
					foreach (VariableModelReference file in m_HistoryUsedVariables)
					{
						mergedVariablesLists.GetCreate(file).WasPresent = true;
					}
					var toAdd = new List<VariableModelReference>();
					var toRemove = new List<VariableModelReference>();
					var common = new List<VariableModelReference>();
					foreach (KeyValuePair<VariableModelReference, MergeNode> pair in mergedVariablesLists)
					{
						if (pair.Value.IsPresent && pair.Value.WasPresent)
						{
							common.Add(pair.Key);
						}
						else if (pair.Value.IsPresent)
						{
							toAdd.Add(pair.Key);
						}
						else
						{
							toRemove.Add(pair.Key);
						}
					}
					// Same variables as before, so the existing set is kept and no refresh is
					// posted.
					if (toAdd.Count == 0 && toRemove.Count == 0)
						return;
					UpdateVariableList(toAdd, toRemove, common);
				}
				else if (activeProbes.Count > 0)
				{
					UpdateVariableList(activeProbes, Array.Empty<VariableModelReference>(), Array.Empty<VariableModelReference>());
				}
				else
				{
					// No probes remain, so every current variable is removed and the field becomes
					// an empty set.
					UpdateVariableList(Array.Empty<VariableModelReference>(), m_HistoryUsedVariables, Array.Empty<VariableModelReference>());
				}
			}
		}

		/// <summary>
		/// Builds the replacement set from the common and added references. Added and removed
		/// variables whose Element is not null are refreshed. A reference with a null Element still
		/// goes into the set but is not refreshed.
		/// </summary>
		private static void UpdateVariableList(IReadOnlyList<VariableModelReference> toAdd, ICollection<VariableModelReference> toRemove, IReadOnlyList<VariableModelReference> common)
		{
			// Create new shared set
			var newList = new HashSet<VariableModelReference>(toAdd.Count + common.Count);
			List<VariableModel> linkedItems = new List<VariableModel>();

			// Keep common items, collect removed items for refresh
			newList.AddRange(common);
			foreach (VariableModelReference variableModelReference in toRemove)
			{
				VariableModel variableModel = variableModelReference.Element;
				if (variableModel != null)
					linkedItems.Add(variableModel);
			}

			// Add new items to list
			for (int i = 0; i < toAdd.Count; i++)
			{
				VariableModelReference variableModelReference = toAdd[i];
				VariableModel variableModel = variableModelReference.Element;
				if (variableModel != null)
					linkedItems.Add(variableModel);
				newList.Add(variableModelReference);
			}

			if (linkedItems.Count > 0)
			{
				// The refresh calls are posted to the UI context, with linkedItems passed as the
				// state argument.
				GlobalContext.UIContext.Post(state =>
				{
					var items = (List<VariableModel>)state;
					for (int i = 0; i < items.Count; i++)
						HistoryTemporaryProperties.UsedInHistoryLog.Refresh(items[i]);
				}, linkedItems);  // Publish event
			}

			// A single reference write publishes the finished set, so readers see either the old
			// set or the new one, never a partly built set.
			m_HistoryUsedVariables = newList;
		}

	}
}
