/*
 * Holds OEM parameter values keyed by the 64-bit FNV-1 hash of their ASCII names. GetData maps an
 * OemParam to a hash through the given mapping and returns the stored value.
 */
using RALROVO.Core.Hashes;
using System;
using System.Collections.Generic;
using System.Text;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class OemParametersStorage
    {
        private readonly Dictionary<UInt64, object> m_Parameters;

        public OemParametersStorage(Dictionary<string, object> paramsByName)
        {
            m_Parameters = new Dictionary<UInt64, object>();

            if (paramsByName != null)
            {
                foreach (var kv in paramsByName)
                {
                    AddParamByName(kv.Key, kv.Value);
                }
            }
        }

        public void AddParamByName(string paramName, object paramValue)
        {
            // Assigns through the indexer, so reusing a name replaces its value rather than
            // throwing.
            m_Parameters[FNV1.String64Bit(paramName, Encoding.ASCII)] = paramValue;
        }

        public bool GetData<T>(OemParam paramId, OemParametersMapping parametersMapping, out T result)
        {
            UInt64 paramHash;
            object resultG;

            if (parametersMapping.TryGetHash(paramId, out paramHash) && m_Parameters.TryGetValue(paramHash, out resultG))
            {
                // Only string, Int32 and bool may be requested; other types throw even when the
                // parameter exists, while a missing parameter returns false and default with no
                // type check. The cast unboxes, so a stored value of another type throws
                // InvalidCastException.
                if ((typeof(T) == typeof(string)) || (typeof(T) == typeof(Int32)) || (typeof(T) == typeof(bool)))
                {
                    result = (T)resultG;
                }
                else
                {
                    throw new ArgumentException(string.Format("Invalid type {0}", typeof(T)));
                }
                return true;
            }
            else
            {
                result = default(T);
                return false;
            }
        }
    }
}
