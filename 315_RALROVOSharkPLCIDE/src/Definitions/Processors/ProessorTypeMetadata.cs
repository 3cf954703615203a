/*
 * Attaches translatable display names to the three ProcessorType values by building a metadata
 * definition that maps each enum value to its gettext-wrapped label under the localization
 * dictionary property.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    static class ProessorTypeMetadata
    {
        /// <summary>
        /// The dictionary is keyed by the enum values themselves, boxed as objects, so any
        /// ProcessorType member not listed here has no label entry.
        /// </summary>
        [Definition(typeof(Type))]
        [ItemDefinition]
        static readonly MetadataDefinition ProcessorTypeEnumMetadata = MetadataDefinition.Create(typeof(ProcessorType),
            MetadataBaseProperties.LocalizationDictionary,
                new Dictionary<object, string> {
                    { ProcessorType.Raw, GT._("Raw") },
                    { ProcessorType.SimpleJPath, GT._("Simple JPath") },
                    { ProcessorType.TextFormatter, GT._("Text formatter") }
                }
        );
    }
}
