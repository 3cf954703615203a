/*
 * Attaches a localization dictionary to the ProcessorType enum, pairing each listed value with an
 * English label wrapped in the gettext call.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    internal static class ProessorTypeMetadata
    {
        /// <summary>
        /// The dictionary is keyed by enum value and covers only the three values listed. Any other
        /// ProcessorType value gets no entry here.
        /// </summary>
        [ItemDefinition, Definition(typeof(Type))]
        static readonly MetadataDefinition ProcessorTypeEnumMetadata = MetadataDefinition.Create(
            typeof(ProcessorType),
            MetadataBaseProperties.LocalizationDictionary,
            new Dictionary<object, string>()
            {
                { ProcessorType.Raw, GT._("Raw") },
                { ProcessorType.SimpleJPath, GT._("Simple JPath") },
                { ProcessorType.TextFormatter, GT._("Text formatter") }
            }
        );
    }
}
