/*
 * Supplies localized display names for two enums through type-targeted metadata definitions:
 * LibraryElementStatus and the variable Kind. Each definition maps enum values to GT-translated
 * text under the LocalizationDictionary property, so that readable labels stand in for raw enum
 * values. The composition attributes register both definitions, and the fields are not read
 * directly.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using System.Collections.Generic;
using static RALROVO.ApplicationModel.Definitions.MetadataBaseProperties;
using static RALROVO.SharkPLC.Compiler.STLib.Variable;
using static RALROVO.SharkPLC.IDE.Definitions.LibraryModel.LibraryElementStatus;
using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;
using Kind = RALROVO.SharkPLC.Compiler.STLib.Variable.Kind;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    internal static class StatusMetadata
    {
        /// <summary>
        /// Lists the six status values, from Development to Unsupported. Unlike the Kind definition
        /// below, no LocalizationFallback is set for this enum.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition m_LibraryElementStatusMetadata = MetadataDefinition.Create(
            target: typeof(LibraryElementStatus),
            LocalizationDictionary, new Dictionary<object, string>
            {
                [Development] = GT._("Development"),
                [Test] = GT._("Test"),
                [Release] = GT._("Release"),
                [Obsolete] = GT._("Obsolete"),
                [Broken] = GT._("Broken"),
                [Unsupported] = GT._("Unsupported")
            });

        /// <summary>
        /// Kind.Default maps to an empty string, so default variables get no label.
        /// LocalizationFallback supplies a deliberately loud text for any Kind value missing from
        /// the dictionary, which makes a new enum member without a translation easy to notice.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition m_VariableKindMetadata = MetadataDefinition.Create(
            target: typeof(Kind),
            LocalizationDictionary, new Dictionary<object, string>
            {
                [Kind.Default]          = string.Empty,
                [Kind.Local]            = GT._("Local"),
                [Kind.VarInput]         = GT._("Input"),
                [Kind.VarOutput]        = GT._("Output"),
                [Kind.VarInOut]         = GT._("Input/Output"),
                [Kind.VarTemp]          = GT._("Temporary"),
                [Kind.Global]           = GT._("Global"),
                [Kind.External]         = GT._("External")
            },
            LocalizationFallback, "?! UNKNOWN VARIABLE KIND (FIX LOCALIZATION) !?");
    }
}
