/*
 * Defines two MEF export attributes. Marking a property or field with the first exports it as a
 * PropertyDefinitionBase under a fixed contract name, with its code page, token id, part name,
 * priority, attribute flag and optional formatter key exposed as export metadata. The second
 * exports a MetadataPropertyValueFormatter under its own contract name, carrying a formatter key.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure.Search;
using RALROVO.SharkPLC.Compiler.Predicates;
using RALROVO.SharkPLC.Compiler.VariableAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    [MetadataAttribute]
    public class VariableMetadataSectionPropertyAttribute : ExportAttribute
    {
        /// <summary>
        /// Importers must use this exact contract name to receive the marked members; AllowMultiple
        /// false limits each member to one such attribute.
        /// </summary>
        internal const string MetadataSectionPropertyKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.MetadataSectionProperty";

        public int CodePage { get; private set; }
        public byte TokenId { get; private set; }
        public string PartName { get; private set; }
        public string ValueFormatterKey { get; private set; }
        public int Priority { get; private set; }
        public bool Attribute { get; private set; }

        /// <summary>
        /// With this constructor ValueFormatterKey stays null, and Attribute defaults to true.
        /// </summary>
        public VariableMetadataSectionPropertyAttribute(int codePage, byte tokenId, string partName, int priority,
            bool attribute = true)
            : base(MetadataSectionPropertyKey, typeof(PropertyDefinitionBase))
        {
            CodePage = codePage;
            TokenId = tokenId;
            PartName = partName;
            Priority = priority;
            Attribute = attribute;
        }

        /// <summary>
        /// Runs the other constructor first, then adds the formatter key.
        /// </summary>
        public VariableMetadataSectionPropertyAttribute(int codePage, byte tokenId, string partName, string valueFormatterKey, int priority,
            bool attribute = true)
            : this(codePage, tokenId, partName, priority, attribute)
        {
            ValueFormatterKey = valueFormatterKey;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    [MetadataAttribute]
    public class VariableMetadataSectionPropertyFormatterAttribute : ExportAttribute
    {
        /// <summary>
        /// A separate contract name, so formatters and properties are imported independently of
        /// each other.
        /// </summary>
        internal const string MetadataSectionPropertyFormatterKey = "RALROVO.SharkPLC.IDE.Definitions.Tasks.MetadataSectionPropertyFormatter";
        public string FormatterKey { get; private set; }

        public VariableMetadataSectionPropertyFormatterAttribute(string formatterKey)
            : base(MetadataSectionPropertyFormatterKey, typeof(MetadataPropertyValueFormatter))
        {
            FormatterKey = formatterKey;
        }
    }
}
