/*
 * Declares three persisted, optional boolean settings for the structured text editor, each
 * registered under a dotted key with a default value and tied to Settings through its attributes.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SettingsModel
{

    public static class StEditorSettingsProperties
    {
        /// <summary>
        /// Whitespace display defaults to false, so it stays off until true is stored.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(Settings))]
        public static readonly PropertyDefinitionBase<bool> ShowWhiteSpace =
            PropertyDefinitions.DefineSimple<bool>("Settings.StEditor.ShowWhiteSpace", false,
            flags: PropertyFlags.Persistent | PropertyFlags.Optional | PropertyFlags.Result);


        /// <summary>
        /// Folding is the only one of the three settings that defaults to true.
        /// </summary>
        [ItemDefinition()]
        [Definition(typeof(Settings))]
        public static readonly PropertyDefinitionBase<bool> EnableFolding =
            PropertyDefinitions.DefineSimple<bool>("Settings.StEditor.EnableFolding", true,
            flags: PropertyFlags.Persistent | PropertyFlags.Optional | PropertyFlags.Result);

        [ItemDefinition()]
        [Definition(typeof(Settings))]
        public static readonly PropertyDefinitionBase<bool> EnableHyperlinks =
            PropertyDefinitions.DefineSimple<bool>("Settings.StEditor.EnableHyperlinks", false,
            flags: PropertyFlags.Persistent | PropertyFlags.Optional | PropertyFlags.Result);
    }
}
