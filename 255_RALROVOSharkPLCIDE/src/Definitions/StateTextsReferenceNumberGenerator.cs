using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.BacnetTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Hands out reference numbers in first-request order: the first distinct identifier gets 0,
    /// the next 1, and so on. Repeating an identifier returns the number it already has.
    /// </summary>
    internal class StateTextsReferenceNumberGenerator : IDisposable
    {
        private Dictionary<String, uint> m_Identifiers;
        private Object m_Identifiers_Lock = new object();
        private StateTextsReferenceNumberGenerator()
        {
            m_Identifiers = new Dictionary<string, uint>();
        }

        /// <summary>
        /// Create a new reference number generator
        /// </summary>
        public static StateTextsReferenceNumberGenerator GetGenerator()
        {
            // Each call returns a fresh generator with its own empty map, so numbers are only
            // stable within one instance.
            return new StateTextsReferenceNumberGenerator();
        }

        /// <summary>
        /// Get the next reference number for an identifier
        /// </summary>
        /// <remarks>Protected by internal lock</remarks>
        public uint GetReferenceNumber(string identifier)
        {
            // This method can be called by a thread pool so we have to make sure its thread safe
            lock (m_Identifiers)
            {
                if (!m_Identifiers.ContainsKey(identifier))
                {
                    // The new number equals the count before the add, so numbers stay dense and
                    // unique while entries are only added. After Dispose clears the map, numbering
                    // restarts at 0.
                    m_Identifiers.Add(identifier, (uint)m_Identifiers.Count());
                }

                return m_Identifiers[identifier];
            }
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        public void Dispose()
        {
            m_Identifiers.Clear();
        }
    }
}
