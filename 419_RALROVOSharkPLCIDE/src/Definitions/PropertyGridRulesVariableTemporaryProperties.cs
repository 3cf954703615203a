/*
 * Supplies the read-only property-grid entries for a selection of variable models by asking
 * VariablePropertyManager for the properties tagged with AddToPropertyGridKey, and caches the
 * answer for the last selection. All cache state is static and guarded by one lock; the manager
 * hands back a subscription that calls OnInvalidated, which drops the cached result so the next
 * request fetches again.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.Core.Collections;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class PropertyGridRulesVariableTemporaryProperties
	{
		public const string AddToPropertyGridKey = "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid";

		static object m_Locker = new object();
		static IEnumerable<PropertyDefinitionBase> m_CachedResult = null;
		static IDisposable m_InvalidatedSubscription = null;
		static int m_PreviousHash = -1;
		/// <summary>
		/// Copy of the last selection, compared as an unordered multiset when the hashes match.
		/// </summary>
		static List<object> m_PreviousTargets;

		/// <summary>
		/// Acts at most once per fetch: the subscription is disposed and nulled here, so a repeated
		/// notification finds it null and does nothing.
		/// </summary>
		static void OnInvalidated()
		{
			lock(m_Locker)
			{
				if(m_InvalidatedSubscription != null)
				{
					m_CachedResult = null;
					m_InvalidatedSubscription.Dispose();
					m_InvalidatedSubscription = null;
				}
			}
		}

		static bool SameTargets(object[] targets, List<object> previous)
		{
			if(previous == null || targets.Length != previous.Count) return false;
			var rest = new List<object>(previous);
			// Each target must remove one matching entry, so [a, b, a] matches [a, a, b] but [a,
			// a, b] does not match [a, b, b].
			foreach(var x in targets) if(!rest.Remove(x)) return false;
			return true;
		}

		/// <summary>
		/// Non-editable PG settings
		/// Single large entry to reduce config
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(CodeModel.VariableModel))]
		static SimplePropertyGridPart m_VariableModelEntryGenerator = SimplePropertyGridEntryGenerator.Create(
			(targetsource, targets) =>
			{
				if(targets.Length > 0 && targets[0] is CodeModel.VariableModel)
				{
					// The selection is identified by XOR-ing the hashes of its targets, so the same
					// set in any order gives the same key; the targets themselves are compared too.
					int hash = targets[0].GetHashCode();
					for(int i = 1; i < targets.Length; i++)
					{
						if(targets[i] is CodeModel.VariableModel)
						{
							hash ^= targets[i].GetHashCode();
						}
						else
						{
							// A mixed selection containing any non-variable target gets no
							// entries.
							return VariablePropertyManager.EmptyProperties;
						}
					}

					IEnumerable<PropertyDefinitionBase> result = null;
					lock(m_Locker)
					{
						if(hash == m_PreviousHash && SameTargets(targets, m_PreviousTargets))
						{
							result = m_CachedResult;
						}
						else if(m_InvalidatedSubscription != null)
						{
							// A different selection no longer needs change notices for the old
							// one; disposing here keeps a late notice from clearing the new cache.
							m_InvalidatedSubscription.Dispose();
							m_InvalidatedSubscription = null;
						}

						// A cached result that is null, as after invalidation, falls through to a
						// new fetch for the same selection.
						if(result != null) return result;

						result = VariablePropertyManager.Current.GetProperties(targets, AddToPropertyGridKey, OnInvalidated, out m_InvalidatedSubscription);
						// The cache key and stored targets are only updated when the manager
						// returns a result.
						if(result != null)
						{
							m_CachedResult = result;
							m_PreviousHash = hash;
							m_PreviousTargets = new List<object>(targets);
						}

						return m_CachedResult;
					}
				}

				return VariablePropertyManager.EmptyProperties;
			}
		);
	}
}
