/*
 * Maps key names to small integer ids, handed out from 0 upward in insertion order, and converts
 * key arrays into KeyIdValue arrays using those ids. The methods that add names change the
 * dictionary and the counter with no locking of their own, so callers must keep them from running
 * alongside each other or alongside lookups. Names are never removed, so an id stays bound to its
 * name for the lifetime of the cache.
 */
using System;
using System.Collections.Generic;

using RALROVO.Db.Server.Shared;

namespace RALROVO.Db.Server.Infrastructure.Variables
{
    internal struct NameId
    {
        internal readonly string Name;
        internal readonly int Id;

        internal NameId(string name, int id)
        {
            this.Name = name;
            this.Id = id;
        }
    }

    /// <summary>
    /// Strings dictionary.
    /// </summary>    
    public class NameCache: INameCache
    {
        /// <summary>
        /// GetIdByName returns this for a name that was never added; it is never assigned to a
        /// name, since ids start at 0.
        /// </summary>
        internal const int UnknownId = -1;

        /// <summary>
        /// Next id available
        /// </summary>
        private int m_NextId;


        private readonly Dictionary<string, NameId> m_Names;

        /// <summary>
        /// Initializing constructor
        /// </summary>
        public NameCache()
        {
            m_Names = new Dictionary<string, NameId>();
        }

        public bool NameExists(string name)
        {
            return m_Names.ContainsKey(name);
        }

        /// <summary>
        /// Adding a name that already exists changes nothing and uses up no id; adding "a", "b",
        /// "a" yields a=0, b=1 and m_NextId 2.
        /// </summary>
        public void AddUniqueName_ReqWriteLock(string name)
        {
            if (!m_Names.ContainsKey(name))
            {
                m_Names.Add(name, new NameId(name, m_NextId));
                ++m_NextId;
            }
        }       

        /// <summary>
        /// Returns the instance stored first for an equal string, so repeated names share one
        /// string object; a new name is added and returned as given.
        /// </summary>
        public string GetUniqueName_ReqWriteLock(string name)
        {
            NameId nameId;
            if (m_Names.TryGetValue(name, out nameId))
            {
                return nameId.Name;
            }
            m_Names.Add(name, new NameId(name, m_NextId));
            ++m_NextId;
            return name;
        }

        /// <summary>
        /// Null arrays and null items are skipped, as are items that KeyValuePair.IsInnerId
        /// reports, so those keys receive no id.
        /// </summary>
        public void EnsureKeyNames_ReqWriteLock(KeyValuePair[] keys)
        {
            if (keys != null)
            {
                for (int i = 0; i < keys.Length; ++i)
                {
                    KeyValuePair item = keys[i];
                    if (item != null)
                    {
                        if (!KeyValuePair.IsInnerId(item))
                        {
                            AddUniqueName_ReqWriteLock(item.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With mustExist false, an unknown name returns UnknownId instead of throwing.
        /// </summary>
        public int GetIdByName(string name, bool mustExist)
        {
            NameId nameId;
            bool exists = m_Names.TryGetValue(name, out nameId);
            if (exists)
            {
                return nameId.Id;
            }
            else if (mustExist)
            {
                throw new InvalidOperationException("Unknown Name: " + name);
            }
            else
            {
                return UnknownId;
            }
        }

        /// <summary>
        /// Keeps the input order but drops null items and, when removeInnerId is set, inner-id
        /// items, so the result can be shorter than the input. Names never added get key id -1; for
        /// example, [k1, null, k2] with only k1 known at id 0 gives ids [0, -1].
        /// </summary>
        public KeyIdValue[] ConvertKeys(KeyValuePair[] keys, bool removeInnerId)
        {
            if (keys != null)
            {
                System.Collections.Generic.List<KeyIdValue> list = new System.Collections.Generic.List<KeyIdValue>(keys.Length);
                for (int i = 0, z = keys.Length; i < z; ++i)
                {
                    KeyValuePair kvp = keys[i];
                    if (kvp != null)
                    {
                        if (!removeInnerId || !KeyValuePair.IsInnerId(kvp))
                        {
                            int keyId = GetIdByName(kvp.Key, false);
                            list.Add(new KeyIdValue(kvp.IsId, keyId, kvp.Value));
                        }
                    }
                }
                return list.ToArray();
            }
            else
            {
                return null;
            }
        }
    }
}
