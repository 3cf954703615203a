using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    // Not part of properties because definition elements can't be graphs
    public static class CommonMetadataPropertiesBase
    {
        /// <summary>
        /// Each base property is registered for the four library metadata definitions, so every
        /// kind of library element (vmodel, call, parameter, common) carries the same set and a
        /// variable can inherit from any of them.
        /// </summary>
        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<string> TrueTextProperty =
            PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.TrueText", "True",
                flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                       PropertyFlags.SaveGraphLibrary);

        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<string> FalseTextProperty =
            PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.FalseText", "False",
                flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                       PropertyFlags.SaveGraphLibrary);

        /// <summary>
        /// Min, Max and Step are doubles with defaults 0, 100 and 1, so a numeric element with no
        /// metadata gets the range 0 to 100 in steps of 1.
        /// </summary>
        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<double> MinProperty =
            PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.Min", 0.0,
                flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                       PropertyFlags.SaveGraphLibrary);

        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<double> MaxProperty =
            PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.Max", 100.0,
                flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                       PropertyFlags.SaveGraphLibrary);

        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<double> StepProperty =
            PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.Step", 1.0,
                flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                       PropertyFlags.SaveGraphLibrary);

        /// <summary>
        /// The extra null argument is passed only here; the ushort default of 1 means one decimal
        /// place unless the element sets another.
        /// </summary>
        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<ushort> DecimalPlacesProperty =
            PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.DecimalPlaces", (ushort)1, null,
                flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                       PropertyFlags.SaveGraphLibrary);


        /// <summary>
        /// The default is null rather than empty, so an unset time zone source reads as absent when
        /// inherited.
        /// </summary>
        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")]
        public static readonly PropertyDefinitionBase<string> TimeZoneSourceProperty =
            PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.TimeZoneSource", (string)null,
                flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                       PropertyFlags.SaveGraphLibrary);
        
        /// <summary>
        /// Description defaults to an empty string, unlike TimeZoneSource, so the inherited getter
        /// never yields null for it.
        /// </summary>
        [ItemDefinition,
         Definition("library.metadata.vmodel"),
         Definition("library.metadata.call"),
         Definition("library.metadata.parameter"),
         Definition("library.metadata.common")] public static readonly PropertyDefinitionBase<string> DescriptionProperty =
        PropertyDefinitions.DefineSimple("RALROVO.SharkPLC.IDE.Definitions.CommonMetadata.Description", String.Empty,
            flags: PropertyFlags.SaveSerialization | PropertyFlags.SaveProject | // Should not be shown in UI but needs to be serialized into parameter
                   PropertyFlags.SaveGraphLibrary);

    }
}
