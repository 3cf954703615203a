/*
 * Supplies property-grid entries for a selection of FBD nodes, and caches the last result so an
 * unchanged selection is not rebuilt. The generator turns each node into either its variable
 * element or the underlying STLib variable. It then checks the cache using an order-independent
 * hash plus an item-by-item comparison. On a miss it asks VariablePropertyManager for fresh
 * properties, passing OnInvalidated and receiving a subscription. When that subscription fires,
 * the cache is dropped so the next call rebuilds. The cache fields are shared by the generator and
 * OnInvalidated and guarded by m_Locker.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    public static class PropertyGridRulesVariableTemporaryPropertiesFbdEditor
    {
        private static object m_Locker = new object();
        /// <summary>
        /// Starts at -1 with m_PreviousItems null, so the first call always misses even if a real
        /// hash happens to equal -1.
        /// </summary>
        private static int m_PreviousHash = -1;
        private static List<object> m_PreviousItems;
        private static IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase> m_CachedResult;
        private static IDisposable m_InvalidatedSubscription;

        private static void OnInvalidated() // Delegate for when the properties are invalidated and need to be rebuilt
        {
            System.Threading.Monitor.Enter(m_Locker);

            if (m_InvalidatedSubscription != null) // If the subscription hasnt already fired...
            {
                // Clearing the result makes the next generator call miss, because a null cached
                // value is never returned as a hit.
                m_CachedResult = null;

                m_InvalidatedSubscription.Dispose();  // Stop listening for the subscribed event
                m_InvalidatedSubscription = null;
            }

            System.Threading.Monitor.Exit(m_Locker);
        }

        /// <summary>
        /// Compares as multisets, ignoring order but counting duplicates: for a=[x,x,y] and
        /// b=[x,y,y] the counts match, but the second Remove(x) fails, so the result is false.
        /// </summary>
        private static bool SameItems(List<object> a, List<object> b)
        {
            if (b == null || a.Count != b.Count) return false;
            List<object> rest = new List<object>(b);
            foreach (var x in a) if (!rest.Remove(x)) return false;
            return true;
        }

        #region Entry Point

        [Definition(new Type[] { typeof(FbdNode) })]
        [ItemDefinition]
        static SimplePropertyGridPart m_VariableModelEntryGenerator = SimplePropertyGridEntryGenerator.Create(
            new Func<object[], object[], IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase>>((targetsource, targets) =>
            {
                if (targets.All(t => t is FbdNode))
                {
                    // All() is true for an empty array, so an empty selection reaches this branch.
                    if (targets.Length == 0)
                        return VariablePropertyManager.EmptyProperties;
                    else
                    {
                        // The lambda clears this flag, and ToList forces every lambda to run
                        // before the flag is checked below.
                        bool resolved = true;

                        List<object> prime = targets.Cast<FbdNode>().Select(t => {

                            VariableModelReference vardef = t.GetVariableModel(null);
                            if (vardef != null && vardef.Element != null)
                            {
                                RALROVO.SharkPLC.Compiler.STLib.Variable storage = vardef.Element.Variable as RALROVO.SharkPLC.Compiler.STLib.Variable;
                                if(storage != null)
                                {
                                    // Temporaries and variables owned by a Program are shown
                                    // through their model element; any other variable is shown as
                                    // the storage object itself.
                                    if( (storage.VarKind == RALROVO.SharkPLC.Compiler.STLib.Variable.Kind.VarTemp)
                                            || (storage.ParentElement is RALROVO.SharkPLC.Compiler.STLib.Program))
                                        return (object)vardef.Element;
                                    else
                                        return storage;
                                }
                            }

                            resolved = false;
                            return null;

                        }).ToList();

                        if (!resolved)
                            return VariablePropertyManager.EmptyProperties;

                        // XOR ignores order, so [p,q] and [q,p] hash alike; duplicates cancel, so
                        // [p,p] hashes to 0, which is why SameItems still confirms a hit.
                        int hash = prime[0].GetHashCode(); foreach (var x in prime.Skip(1)) hash ^= x.GetHashCode(); 
                        IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.PropertyDefinitionBase> enumerator = null;

                        System.Threading.Monitor.Enter(m_Locker); // Lock to retrieve the cache to look up or not iterate the generator again

                        // A hit is used only while m_CachedResult is non-null; after an
                        // invalidation it falls through and rebuilds.
                        if (hash == m_PreviousHash && SameItems(prime, m_PreviousItems))
                            enumerator = m_CachedResult;
                        else if (m_InvalidatedSubscription != null)
                        {
                            m_InvalidatedSubscription.Dispose(); // Cancel the subscription of the previous selection
                            m_InvalidatedSubscription = null;
                        }

                        if (enumerator != null)
                        {
                            // Monitor is used directly, so every return path must exit the lock
                            // itself.
                            System.Threading.Monitor.Exit(m_Locker);
                            return enumerator; // If the cached result is still available
                        }

                        // The subscription is an out argument, so GetProperties stores the new
                        // one, and OnInvalidated runs when it fires. This runs under the lock.
                        enumerator = VariablePropertyManager.Current.GetProperties(prime, "RALROVO.SharkPLC.IDE.Definitions.VariablePropertyManager.AddToPropertyGrid", OnInvalidated, out m_InvalidatedSubscription);

                        // A null result leaves the previous hash, items and result untouched.
                        if (enumerator != null)
                        {
                            m_CachedResult = enumerator;
                            m_PreviousHash = hash;
                            m_PreviousItems = prime;
                        }

                        System.Threading.Monitor.Exit(m_Locker);

                        return m_CachedResult;
                    }
                }

                return VariablePropertyManager.EmptyProperties;

            }));

        #endregion
    }
}
