/*
 * Keeps values in two levels, first by principal Guid and then by key, so each principal has its
 * own map of assignments. Add creates a principal's inner map on first use and overwrites an
 * existing key; Get returns default(V) when either the principal or the key is missing.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Server.Runtime
{
    class ActiveProjectAssignments<K, V>
    {
        private Dictionary<Guid, Dictionary<K, V>> m_Assignments;

        public ActiveProjectAssignments()
        {
            m_Assignments = new Dictionary<Guid, Dictionary<K, V>>();
        }

        public void Add(Guid principalId, K key, V value)
        {
            Dictionary<K, V> principalDictionary;
            if (!m_Assignments.TryGetValue(principalId, out principalDictionary))
            {
                principalDictionary = new Dictionary<K, V>();
                m_Assignments.Add(principalId, principalDictionary);
            }

            // The indexer replaces any earlier value for the same key instead of throwing, as Add
            // would.
            principalDictionary[key] = value;
        }

        public V Get(Guid principalId, K key)
        {
            Dictionary<K, V> principalDictionary;
            if (m_Assignments.TryGetValue(principalId, out principalDictionary))
            {
                V result;
                // On a missing key, TryGetValue leaves result as default(V), so a known principal
                // and an unknown principal give the same answer.
                principalDictionary.TryGetValue(key, out result);

                return result;
            }

            return default(V);
        }

    }
}
