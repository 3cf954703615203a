/*
 * Maps fully qualified names to 32-bit history ids with case-insensitive keys, done by lowercasing
 * every name on add and lookup. The map persists itself as an XML document: StoreTo writes the
 * entries under one namespace, and LoadFrom reads that namespace first, then retries a second one.
 * A metadata registration attaches the map as a standalone part of controller items through the
 * persistent property in HistoryCompilationProperties.
 */
using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Infrastructure.Document.Serializers;

using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.Core.Persistence.SerializationHelpers;

namespace RALROVO.SharkPLC.IDE.Definitions.CompilationModel
{
    public class HistoryIdMap : Dictionary<string, UInt32>, IPersistentDocument
    {
        #region IDocument Members

        public void LoadFrom(System.IO.Stream documentData)
        {
            try
            {
                // A null result triggers a second read of the same stream from its start under the
                // other namespace; resetting Position needs a seekable stream.
                PersistentHashtable<string, UInt32> idMap = new RalrovoXmlSerializer(documentData, null).ReadRoot<PersistentHashtable<string, UInt32>>("http://schemas.example/shark-ide-2", "historyIdMap");
                if (idMap == null)
                {
                    documentData.Position = 0;
                    idMap = new RalrovoXmlSerializer(documentData, null).ReadRoot<PersistentHashtable<string, UInt32>>("todo_namespace", "historyIdMap");
                }
                // Existing entries are dropped before loaded ones are added, so a failure from
                // here on leaves the map empty or partly filled.
                this.Clear();
                foreach (KeyValuePair<string, UInt32> entry in idMap)
                {
                    if (!this.ContainsKey(entry.Key))
                        this.Add(entry.Key.ToLowerInvariant(), entry.Value);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through the trace and not rethrown, so LoadFrom returns
                // normally.
                Tasks.CommonTaskHelpers.EmitTrace(Core.Logging.SharkIdeInfTraceTags.RuntimeEngine, Core.Gettext.GT._("Load"), Core.Gettext.GT._("Cannot load the id map document for the project {0}"), ex.Message);
            }
        }

        public void StoreTo(System.IO.Stream documentData)
        {
            var serializer = new RalrovoXmlSerializer(documentData, null);
            PersistentHashtable<string, UInt64> idMap = new PersistentHashtable<string, UInt64>();
            foreach (KeyValuePair<string, UInt32> entry in this)
            {
                // Keys are lowercased and values widened to UInt64, so Main.Counter with id 7 is
                // written as main.counter with 7.
                idMap.Add(entry.Key.ToLowerInvariant(), (UInt64)entry.Value);
            }
            serializer.WriteRoot("http://schemas.example/shark-ide-2", "historyIdMap", idMap);
        }

        #endregion

        /// <summary>
        /// Main.Counter and main.counter find the same entry; a null name throws
        /// NullReferenceException.
        /// </summary>
        public bool GetHistoryId(string fqName, out UInt32 historyId)
        {
            return this.TryGetValue(fqName.ToLowerInvariant(), out historyId);
        }

        /// <summary>
        /// Scans every value, so the cost grows with the number of entries.
        /// </summary>
        public bool HistoryIdExists(UInt32 historyId)
        {
            return this.ContainsValue(historyId);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the lowercased name is already present;
        /// AddOrReplaceHistoryId overwrites instead.
        /// </summary>
        public void AddHistoryId(string fqName, UInt32 historyId)
        {
            this.Add(fqName.ToLowerInvariant(), historyId);
        }

        public void AddOrReplaceHistoryId(string fqName, UInt32 historyId)
        {
            if (this.ContainsKey(fqName.ToLowerInvariant()))
                this[fqName.ToLowerInvariant()] = historyId;
            else
                this.Add(fqName.ToLowerInvariant(), historyId);
        }
    }

    static class HistoryItemMetadata
    {
        #region controller
        [ItemDefinition, Definition(typeof(Item))]
        static readonly MetadataDefinition m_ControllerStandalonePartsMetadata =
                MetadataDefinition.Create("controller",
                    RALROVO.SharkPLC.IDE.Definitions.MetadataProperties.StandaloneParts,
                    new RALROVO.ApplicationModel.Infrastructure.Document.StandalonePartMetadata[]{
                                                                RALROVO.ApplicationModel.Infrastructure.Document.StandalonePartMetadata.Create<HistoryIdMap>("histidmap",
                                                                    HistoryCompilationProperties.PersistentHistoryIdMapProperty,
                                                                    true)});
        #endregion
    }
}
