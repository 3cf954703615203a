/*
 * Indexes variable Ids by the value they hold for one key Id, so a lookup by key value returns the
 * Ids of matching variables. AddVariable and RemoveVariable keep the index in step with the
 * variables, reject KeyIdValue entries for another key or without a value, and drop value lists
 * once they empty.
 */
using RALROVO.Db.Server.Infrastructure.Variables;
using System;
using System.Collections.Generic;

namespace RALROVO.Db.Server.Engine.Variables
{
    /// <summary>
    /// Keeps track of key-value references for a particular key.
    /// </summary>
    internal class KeyReferences
    {
        private readonly int m_KeyId;
        /// <summary>
        /// Maps each key value to the variable Ids holding it; RemoveVariable never leaves an empty
        /// list behind.
        /// </summary>
        private readonly Dictionary<string, List<int>> m_VarsByKeyValue;
        

        public KeyReferences(int keyId)
        {
            m_KeyId = keyId;
            m_VarsByKeyValue = new Dictionary<string, List<int>>();
        }

        internal int KeyId { get { return m_KeyId; } }
        internal int ValueCount { get { return m_VarsByKeyValue.Count; } }

        /// <summary>
        /// Shrinks every list's capacity to its count and returns the number of unused slots
        /// released; a list with Count 3 and Capacity 8 adds 5.
        /// </summary>
        internal int TrimExcess()
        {
            int cntTrimmed = 0;

            foreach (var lst in m_VarsByKeyValue.Values)
            {
                if (lst.Count < lst.Capacity)
                {
                    cntTrimmed += lst.Capacity - lst.Count;
                    lst.Capacity = lst.Count;
                }
            }

            return cntTrimmed;
        }

        internal void AddVariable(KeyIdValue kiv, int variableId)
        {
            if (kiv.KeyId != m_KeyId)
                throw new InvalidOperationException("KeyIdValue has different KeyId.");

            if (kiv.Value == null)
                throw new InvalidOperationException("KeyIdValue without value.");

            string value = kiv.Value;
            List<int> lst;
            if (!m_VarsByKeyValue.TryGetValue(value, out lst))
            {
                lst = new List<int>();
                m_VarsByKeyValue.Add(value, lst);
            }

            // The same variable Id can be added twice under one value, and List.Remove in
            // RemoveVariable takes out only the first occurrence.
            lst.Add(variableId);
        }

        internal void RemoveVariable(KeyIdValue kiv, int variableId)
        {
            if (kiv.KeyId != m_KeyId)
                throw new InvalidOperationException("KeyIdValue has different KeyId.");

            if (kiv.Value == null)
                throw new InvalidOperationException("KeyIdValue without value.");

            string value = kiv.Value;

            List<int> lst;
            // Removing from an unknown value, or removing an Id not in the list, does nothing.
            if (m_VarsByKeyValue.TryGetValue(value, out lst))
            {
                lst.Remove(variableId);
                if (lst.Count == 0)
                {
                    m_VarsByKeyValue.Remove(value);
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so later adds and removes show through it;
        /// null means no variable holds this value.
        /// </summary>
        internal IList<int> GetReferences(string keyValue)
        {
            List<int> lst;
            if (m_VarsByKeyValue.TryGetValue(keyValue, out lst))
            {
                return lst;
            }

            return null;
        }
    }
}
