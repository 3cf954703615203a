/*
 * Tracks hardware resources that a controller's configuration claims or uses, each identified by a
 * type and a definition key. HwResource holds one entry with its accumulated Count and its latest
 * Message. ControllerHwResources keeps the entries in one list and locks that list in every public
 * method, so callers on several threads see consistent entries. Each adding method first validates
 * the key for its type, then looks up the pair and either creates an entry or updates the existing
 * one.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class HwResource
    {
        public HwResource()
        {
            Type = HwResourceType.Communication;
            DefinitionKey = "";
        }

        public HwResource(HwResourceType type, string definitionKey, Document.Item[] firstDefinedAt)
        {
            Type = type;
            DefinitionKey = definitionKey;
        }

        public HwResource(HwResourceType type, string definitionKey, Document.Item[]  firstDefinedAt, string message)
        {
            Type = type;
            DefinitionKey =  definitionKey;
            Message = message;
        }

        public HwResource(HwResourceType type, string definitionKey, Document.Item[]  firstDefinedAt, double count)
        {
            Type = type;
            DefinitionKey =  definitionKey;
            Count = count;
        }

        /// <summary>
        /// Overwrites any earlier message, so only the last one set is kept.
        /// </summary>
        public void AddMessage(HwResourceType type, string definitionKey, string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Usage accumulates: adding 2 and then 3 leaves Count at 5.
        /// </summary>
        public void AddResourceUsage(HwResourceType type, string definitionKey, double count)
        {
            Count += count;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Type: {0} Description: {1} Count: {2}", Type, DefinitionKey, Count);
        }

        public HwResourceType Type { get; set; }

        public string DefinitionKey { get; set; }

        public Document.Item[] FirstDefinedAt { get; set; }

        public double Count { get; set; }

        public string Message { get; set; }
    }

    public class ControllerHwResources : Parameters
    {
        /// <summary>
        /// Shared list of entries, also used as the lock object. It holds at most one entry per
        /// type and key pair, because every add first checks FindResource under the lock.
        /// </summary>
        private List<HwResource> m_Resources_ReqLock = new List<HwResource>();

        public ControllerHwResources()
        {
        }

        public void Clear()
        {
            lock (m_Resources_ReqLock)
            {
                m_Resources_ReqLock.Clear();
            }
        }

        /// <summary>
        /// Communication keys must start with a protocol prefix, so "tcp:502" passes and "modbus:1"
        /// fails. The system, licence, memory and counter types accept any key, and any other type
        /// is rejected. A null Communication key throws from StartsWith.
        /// </summary>
        private static bool ValidateDefinitionKey(HwResourceType type, string definitionKey)
        {
            switch (type)
            {
                case HwResourceType.SystemResources:
                case HwResourceType.LicencedFeature:
                    return true;

                case HwResourceType.Ram:
                case HwResourceType.Nvram:
                case HwResourceType.StatCounters:
                    return true;

                case HwResourceType.Communication:
                    return definitionKey.StartsWith("serial:")
                           || definitionKey.StartsWith("tcp:")
                           || definitionKey.StartsWith("udp:")
                           || definitionKey.StartsWith("i2c:")
                           || definitionKey.StartsWith("onewire:")
                           || definitionKey.StartsWith("spi:")
                           || definitionKey.StartsWith("gpio:");

                default:
                    return false;
            }
        }

        /// <summary>
        /// Claims a resource once. Returns true only when a new entry is created, false when the
        /// type and key are already present, and throws ArgumentException for a key that fails
        /// validation.
        /// </summary>
        public bool TryToAlloc(HwResourceType type, string definitionKey, params Document.Item[]  definedAt)
        {
            lock (m_Resources_ReqLock)
            {
                if (ValidateDefinitionKey(type, definitionKey))
                {
                    if (FindResource(type, definitionKey) == null)
                    {
                        m_Resources_ReqLock.Add(new HwResource(type, definitionKey, definedAt));
                        return true;
                    }
                }
                else
                    throw new ArgumentException(string.Format("Invalid format for definition key '{0}'", definitionKey));

                return false;
            }
        }

        /// <summary>
        /// Linear search that matches the key exactly and case-sensitively; callers must already
        /// hold the lock.
        /// </summary>
        private HwResource FindResource(HwResourceType type, string definitionKey)
        {
            return m_Resources_ReqLock.Find(x => x.Type == type && x.DefinitionKey == definitionKey);
        }

        /// <summary>
        /// Creates the entry with the given count or adds to an existing one, so repeated calls
        /// succeed, unlike TryToAlloc. Returns true, or throws on an invalid key.
        /// </summary>
        public bool AddResourceUsage(HwResourceType type, string definitionKey, double count)
        {
            lock (m_Resources_ReqLock)
            {
                if (ValidateDefinitionKey(type, definitionKey))
                {
                    var res = FindResource(type, definitionKey);

                    if (res == null)
                    {
                        m_Resources_ReqLock.Add(new HwResource(type, definitionKey, new Document.Item[0] {}, count));
                    }
                    else
                    {
                        res.AddResourceUsage(type, definitionKey, count);
                    }

                    return true;
                }

                throw new ArgumentException(string.Format("Invalid format for definition key '{0}'", definitionKey));
            }
        }

        public int GetResourceCount(Predicate<HwResource> predicate)
        {
            lock (m_Resources_ReqLock)
            {
                // FindAll builds a new list only to count it; the predicate runs under the lock.
                return m_Resources_ReqLock.FindAll(predicate).Count;
            }
        }

        /// <summary>
        /// The delegate runs while the lock is held and receives null when no entry matches, so it
        /// must handle null.
        /// </summary>
        public T GetResourcesUnderLock<T>(HwResourceType type, string definitionKey, Func<HwResource, T> resourceDelegate)
        {
            lock (m_Resources_ReqLock)
            {
                var res = FindResource(type, definitionKey);

                return resourceDelegate(res);
            }
        }

        /// <summary>
        /// Being an iterator, this takes the lock only when enumeration starts and holds it until
        /// enumeration ends or the enumerator is disposed. Consumer code between items therefore
        /// runs under the lock. Adding entries on the same thread during enumeration makes the next
        /// List step throw.
        /// </summary>
        public IEnumerable<T> GetMultipleResourcesUnderLock<T>(Predicate<HwResource> predicate, Func<HwResource, T> resourceDelegate)
        {
            lock (m_Resources_ReqLock)
            {
                foreach (var i in m_Resources_ReqLock)
                {
                    if (predicate(i))
                        yield return resourceDelegate(i);
                }
            }
        }

        /// <summary>
        /// Works like AddResourceUsage but records a message, creating the entry if needed and
        /// replacing an existing entry's message.
        /// </summary>
        public bool AddMessage(HwResourceType type, string definitionKey, string message)
        {
            lock (m_Resources_ReqLock)
            {
                if (ValidateDefinitionKey(type, definitionKey))
                {
                    var res = FindResource(type, definitionKey);

                    if (res == null)
                    {
                        m_Resources_ReqLock.Add(new HwResource(type, definitionKey, new Document.Item[0] {}, message));
                    }
                    else
                    {
                        res.AddMessage(type, definitionKey, message);
                    }

                    return true;
                }

                throw new ArgumentException(string.Format("Invalid format for definition key '{0}'", definitionKey));
            }
        }
    }
}
