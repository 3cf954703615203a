/*
 * Rewrites datapoint mapping definitions so they follow renamed variables. PerformChanges gathers
 * every changed VariableRefactorChunk into a map keyed by both its old and new full-name
 * identifiers. Inside the UI context it then builds a NodeMapping for each solution item in the
 * "datapoint" category, parsing the stored forward and reverse mapping strings into identifiers.
 * ReflectChanges swaps each identifier found in the map for the chunk's refactored name and writes
 * the changed arrays back to the datapoint. The result is the set of datapoints that were
 * rewritten, or nothing if an earlier task failed.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class MappingEditorRefactorTask
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPerformChangesTask",
            "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorPrepareTask", "RALROVO.SharkPLC.IDE.Definitions.Tasks.RefactorCreateUnitsTask")]
        private static IEnumerable<Item> PerformChanges(RefactorChunk rootchunk, IEnumerable<Item> units)
        {
            // If a prior task failed, no mapping is touched and an empty result is returned.
            if (TaskInstance.Current.SomeFailed())
                return new Item[0];

            var affectedItems = new List<Item>();

            var allchunks = rootchunk.DescendantsAndSelf().OfType<VariableRefactorChunk>();

            // Each renamed chunk is stored under both its old and new identifier. A mapping that
            // already uses the new name therefore also resolves, and is rewritten to the same
            // value. For example, renaming A.x to A.y adds keys A.x and A.y, and a mapping "A.x"
            // becomes A.y. A later chunk with the same key overwrites an earlier one.
            var chunkMap = new Dictionary<ICompoundIdentifier, VariableRefactorChunk>();
            foreach (var renamedchunk in allchunks)
            {
                // Chunks with no original, or whose original equals the refactored value, are not
                // renames and are skipped.
                if (renamedchunk.Original != null && !Equals(renamedchunk.Original, renamedchunk.Refactored))
                {
                    // A library element reference supplies its own full name. Otherwise the
                    // identifier comes from the element the original refers to, and if neither
                    // exists only the new identifier is mapped.
                    ICompoundIdentifier oldIdent = (renamedchunk.Original as LibraryElementReference)?.FullNameIdentifier ??
                                                   renamedchunk.Original.Element?.FullNameIdentifier;
                    if (oldIdent != null)
                        chunkMap[oldIdent] = renamedchunk;

                    ICompoundIdentifier newIdent = renamedchunk.Refactored?.FullNameIdentifier ??
                                                   renamedchunk.Refactored?.Element?.FullNameIdentifier;
                    if (newIdent != null)
                        chunkMap[newIdent] = renamedchunk;
                }
            }

            if (chunkMap.Count > 0)
            {
                // Datapoint lookup and property writes run inside the UI context. The returned
                // list is read after this call, so it holds only what the callback had added by
                // then.
                GlobalContext.UIContext.SendInContext(_ =>
                {
                    var nodemaps = GlobalContext.LookupManager.GlobalLookup["solution_items"].WhereIsItem("datapoint")
                        .OfType<Item>().Select(CreateMappingNode).ToArray();
                    affectedItems.AddRange(ReflectChanges(chunkMap, nodemaps));
                });
            }

            return affectedItems.Distinct();
        }

        /// <summary>
        /// Each stored mapping string is parsed into a compound identifier so it can be compared
        /// with the chunk map's keys.
        /// </summary>
        private static NodeMapping CreateMappingNode(Item datapoint) =>
            new NodeMapping
            {
                DataPoint = datapoint,
                MappingDefinitions = DataPointProperties.MappingDefinition.Get(datapoint)
                    .Select(mapping => (ICompoundIdentifier)IdentifierHelpers.Parse(mapping)).ToArray(),
                RevMappingDefinitions = DataPointProperties.RevMappingDefinition.Get(datapoint)
                    .Select(mapping => (ICompoundIdentifier)IdentifierHelpers.Parse(mapping)).ToArray()
            };

        private static IEnumerable<Item> ReflectChanges(Dictionary<ICompoundIdentifier, VariableRefactorChunk> chunkMap,
            NodeMapping[] nodeMappings)
        {
            var processedDatapoints = new HashSet<Item>();
            foreach (var nodeMapping in nodeMappings)
            {
                bool processed = false;
                for (int i = 0; i < nodeMapping.MappingDefinitions.Length; ++i)
                {
                    if (chunkMap.TryGetValue(nodeMapping.MappingDefinitions[i], out var renamedchunk))
                    {
                        // The array is changed in place. The value written is always the chunk's
                        // refactored name, even when the match was on the new identifier.
                        nodeMapping.MappingDefinitions[i] = renamedchunk.Refactored.FullNameIdentifier;
                        processed = true;
                    }
                }

                for (int i = 0; i < nodeMapping.RevMappingDefinitions.Length; ++i)
                {
                    if (chunkMap.TryGetValue(nodeMapping.RevMappingDefinitions[i], out var renamedchunk))
                    {
                        nodeMapping.RevMappingDefinitions[i] = renamedchunk.Refactored.FullNameIdentifier;
                        processed = true;
                    }
                }

                // Properties are written back only when at least one identifier matched. This
                // leaves untouched datapoints out of the result.
                if (processed)
                {
                    // An empty array is never written back, so a property with no entries stays as
                    // it was.
                    if (nodeMapping.MappingDefinitions.Length > 0)
                        nodeMapping.DataPoint.Set(DataPointProperties.MappingDefinition,
                            nodeMapping.MappingDefinitions.Select(ident => ident.OptEscapedValue).ToArray());
                    if (nodeMapping.RevMappingDefinitions.Length > 0)
                        nodeMapping.DataPoint.Set(DataPointProperties.RevMappingDefinition,
                            nodeMapping.RevMappingDefinitions.Select(ident => ident.OptEscapedValue).ToArray());
                    processedDatapoints.Add(nodeMapping.DataPoint);
                }
            }
            
            return processedDatapoints;
        }

        /// <summary>
        /// Mutable working copy of one datapoint's mappings; ReflectChanges edits its arrays before
        /// saving them.
        /// </summary>
        public class NodeMapping
        {
            public Item DataPoint;
            public ICompoundIdentifier[] MappingDefinitions;
            public ICompoundIdentifier[] RevMappingDefinitions;
        }
    }
}
