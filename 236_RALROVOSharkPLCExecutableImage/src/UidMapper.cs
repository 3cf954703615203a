/*
 * Maps lowercase fully qualified names to numeric UIDs and back. Names are lowercased on both
 * insert and lookup. Lookups also pass the name through TryToEscapeFqName, which wraps each
 * dot-separated segment in dollar signs unless it already lies inside a dollar-delimited run, so a
 * name is found only if it was added in that escaped form. Reverse lookup scans every entry.
 */
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class UidMapper
    {
        Dictionary<string, uint> m_FqNameUidMapping;

        public UidMapper()
        {
            m_FqNameUidMapping = new Dictionary<string, uint>();
        }

        internal void AddUidByFqName(string fqName,uint uid)
        {
            fqName = fqName.ToLowerInvariant();

            // Dictionary.Add throws if the lowercased name is already present.
            m_FqNameUidMapping.Add(fqName, uid);
        }

        /// <summary>
        /// Example: "a.b" becomes "$a$.$b$", while "$x.y$.z" keeps its escaped run and becomes
        /// "$x.y$.$z$".
        /// </summary>
        private string TryToEscapeFqName(string fqName)
        {
            var tokens = fqName.Split('.');
            bool escape = false;
            string ret = "";

            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i].StartsWith("$"))
                {
                    escape = true;
                }
                if (tokens[i].EndsWith("$"))
                {
                    escape = false;
                }

                if (ret != "")
                {
                    ret += ".";
                }

                if (!escape && !tokens[i].StartsWith("$") && !tokens[i].EndsWith("$"))
                {
                    ret += "$" + tokens[i] + "$";
                }
                else
                {
                    ret += tokens[i];
                }
            }

            return ret;
        }

        private uint GetUidByFqNamePrivate(string fqName, uint? defaultValue)
        {
            // A null or empty name skips the lookup and falls through to the default value or the
            // exception.
            if (!String.IsNullOrEmpty(fqName) && m_FqNameUidMapping.TryGetValue(TryToEscapeFqName(fqName.ToLowerInvariant()), out uint res))
            {
                return res;
            }
            else if (defaultValue.HasValue)
            {
                return defaultValue.Value;
            }

            throw new ArgumentException(String.Format("FqName {0} does not exist.", fqName));
        }

        public uint GetUidByFqName(string fqName)
        {
            return GetUidByFqNamePrivate(fqName, null);
        }

        public uint GetUidByFqName(string fqName, uint defaultIfNotPresent)
        {
            return GetUidByFqNamePrivate(fqName, defaultIfNotPresent);
        }

        /// <summary>
        /// Returns the first key with this UID in dictionary order, already lowercased, or an empty
        /// string when none matches.
        /// </summary>
        public string TryGetFqNameByUid(uint uid)
        {
            foreach (KeyValuePair<string, uint> item in m_FqNameUidMapping)
            {
                if (item.Value == uid)
                {
                    return item.Key;
                }
            }

            return "";
        }
    }
}
