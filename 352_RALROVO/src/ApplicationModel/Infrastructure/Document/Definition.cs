/*
 * Builds a definition by merging metadata chunks, each a map from a category name to an array of
 * entries, then copies the property and command entries into lookup collections. The metadata
 * comes either from definition parts that DefinitionManager finds by subtype id, or from chunks
 * placed in MetadataDefinitions before Initialize runs. LocalMetadata stays null until Initialize
 * runs, so Metadata cannot be read before that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.ApplicationModel.Infrastructure.Document {
    public class Definition {
        private readonly IEnumerable<string> m_SubtypeId;
        internal DefinitionChunk LocalMetadata { get; private set; }

        public IDictionary<string, object[]> Metadata { get { return LocalMetadata.LocalMetadata; } }
        public readonly Dictionary<string, PropertyDefinitionBase> AssignedProperties = new Dictionary<string, PropertyDefinitionBase>();
        public readonly IList<ICommandPrototype> AssignedCommands = new List<ICommandPrototype>();

        internal readonly IList<DefinitionChunk> MetadataDefinitions = new List<DefinitionChunk>();
        public Definition() { }
        internal Definition(IEnumerable<string> subtypes) {
            m_SubtypeId = subtypes;
            Initialize();
        }

        internal void Initialize() {
            if(m_SubtypeId != null) {
                var manager = DefinitionManager.Current;
                // Subtype ids with no registered part are dropped rather than causing a failure.
                LocalMetadata = DefinitionChunk.Merge(m_SubtypeId.Select(x => manager.GetDefinitionPart(x)).Where(x => x != null).Select(x => x.LocalMetadata));
                ProcessMetadata();
            }
            else {
                LocalMetadata = DefinitionChunk.Merge(MetadataDefinitions);
                ProcessMetadata();
            }
        }

        private void ProcessMetadata() {
            // Runs before the category lookups below, which index the dictionary directly and need
            // both category keys to be present.
            DefinitionManager.Current.SetEmptyCategories(Metadata);
            foreach(PropertyDefinitionBase prop in Metadata[typeof(PropertyDefinitionBase).ToString()]) {
                // When two properties share a name, the first one merged wins; commands, unlike
                // properties, are appended with no duplicate check.
                if(!AssignedProperties.ContainsKey(prop.Name)) {
                    AssignedProperties.Add(prop.Name, prop);
                }
            }
            foreach(ICommandPrototype item in Metadata[typeof(ICommandPrototype).ToString()]) {
                AssignedCommands.Add(item);
            }
        }

        public override string ToString() {
            StringBuilder lines = new StringBuilder();
            foreach(var category in Metadata) {
                lines.AppendLine(String.Format("\t{0}:", category.Key));
                foreach(var item in category.Value) {
                    lines.AppendLine(String.Format("\t\t{0}", item));
                }
            }
            return lines.ToString();
        }
    }

    internal class DefinitionChunk {
        internal readonly IDictionary<string, object[]> LocalMetadata = new Dictionary<string, object[]>();
        private DefinitionChunk() { }

        public static DefinitionChunk Create(params IDefinitionChunk[] values) {
            DefinitionChunk res = new DefinitionChunk();
            // GroupBy yields each category once, so Add never meets a duplicate key.
            foreach(var grp in values.Select((x, i) => new { x = DefinitionManager.Current.GetCategory(x), val = x }).GroupBy(x => x.x, x => x.val)) {
                res.LocalMetadata.Add(grp.Key, grp.ToArray());
            }
            return res;
        }

        public static DefinitionChunk Merge(IEnumerable<DefinitionChunk> metadataList) {
            DefinitionChunk res = new DefinitionChunk();
            foreach(var grp in from mitem in metadataList
                               from item in mitem.LocalMetadata
                               from value in item.Value
                               group new { mitem, item, value } by item.Key into g
                               select g) {
                // Entries are concatenated in chunk order: merging {P:[a1]} with {P:[b1,b2],
                // C:[c1]} gives {P:[a1,b1,b2], C:[c1]}. A category whose arrays are all empty
                // forms no group and is left out.
                res.LocalMetadata[grp.Key] = grp.Select(x => x.value).ToArray();
            }
            return res;
        }
    }
}
