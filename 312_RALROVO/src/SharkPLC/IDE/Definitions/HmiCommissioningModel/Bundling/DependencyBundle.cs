/*
 * Holds a set of item copies that travel together and serializes them as a single list named
 * Dependencies. TryAdd wraps each item in a DependencyItem, and duplicates are judged by
 * DependencyItem equality, which compares Ids.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel.Bundling
{
    [SerializationGuid("F72DAF1F-561A-4874-8BCB-3A774562FB24")]
    public sealed class DependencyBundle : IRalrovoSerializable
    {
        private const string SerializationNamespace = "http://dev.example/shark-ide-2";

        private readonly HashSet<DependencyItem> m_Dependencies;

        public DependencyBundle()
        {
            m_Dependencies = new HashSet<DependencyItem>();
        }

        public string DefaultName => "DependencyBundle";
        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(typeof(DependencyBundle));

        public IEnumerable<DependencyItem> Dependencies => m_Dependencies;
        /// <summary>
        /// Returns false for null, or when an item with the same non-empty Id is already present.
        /// Items with an empty Id are always added, because they never compare equal to another
        /// entry.
        /// </summary>
        public bool TryAdd(Item item)
        {
            if (item == null)
                return false;

            var dependencyItem = new DependencyItem(item);
            return m_Dependencies.Add(dependencyItem);
        }

        /// <summary>
        /// Adds the entries it reads to whatever the set already holds instead of replacing them.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            var deps = reader.ReadListOfObjects<DependencyItem>(
                SerializationNamespace,
                nameof(Dependencies)
            );

            foreach (var dep in deps)
                m_Dependencies.Add(dep);
        }

        public void WriteTo(IWriter writer)
        {
            // An empty bundle writes no list at all.
            if (m_Dependencies.Count > 0)
            {
                // process the collection of specs
                writer.WriteListOfObjects(SerializationNamespace,
                    nameof(Dependencies), Dependencies);
            }
        }
    }
}
