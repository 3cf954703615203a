/*
 * Declares the HMI property definitions that library metadata items and FBD nodes carry, and
 * re-exposes two shared item properties for HMI project items. Each field is created once during
 * static initialization. Its string key passed to DefineSimple identifies the property, and its
 * Definition attributes list the metadata kinds and the FbdNode type it is tagged for.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.FbdModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    static public class HmiProperties
    {
        /// <summary>
        /// Nullable, so an import choice that was never set stays distinct from an explicit false.
        /// It is flagged both as an item property and for context serialization.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.call")]
        [Definition("library.metadata.parameter")]
        [Definition("library.metadata.common")]
        [Definition(typeof(FbdNode))]
        public static readonly PropertyDefinitionBase<bool?> HmiImport = PropertyDefinitions.DefineSimple<bool?>("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiImport", flags: PropertyFlags.AllowContextSerialization | PropertyFlags.ItemProperty);

        /// <summary>
        /// Unlike the other definitions here, this one is flagged only as dynamic, without the
        /// item-property or context-serialization flags, and no value argument is passed to
        /// DefineSimple.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.call")]
        [Definition("library.metadata.parameter")]
        [Definition("library.metadata.common")]
        [Definition(typeof(FbdNode))]
        public static readonly PropertyDefinitionBase<bool> HmiUsed = PropertyDefinitions.DefineSimple<bool>("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.HmiUsed", flags: PropertyFlags.IsDynamicProperty);

        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.call")]
        [Definition("library.metadata.parameter")]
        [Definition("library.metadata.common")]
        [Definition(typeof(FbdNode))]
        public static readonly PropertyDefinitionBase<string> DefaultDisplayNameLcd = PropertyDefinitions.DefineSimple<string>("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.DefaultDisplayNameLcd", flags: PropertyFlags.AllowContextSerialization | PropertyFlags.ItemProperty);

        /// <summary>
        /// StateMappings.Default is handed to DefineSimple as the value argument, which the simpler
        /// bool and string definitions above omit.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.call")]
        [Definition("library.metadata.parameter")]
        [Definition("library.metadata.common")]
        [Definition(typeof(FbdNode))]
        public static readonly PropertyDefinitionBase<StateMappings> DefaultStatesMapping = PropertyDefinitions.DefineSimple<StateMappings>("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.DefaultStatesMapping", StateMappings.Default, flags: PropertyFlags.AllowContextSerialization | PropertyFlags.ItemProperty);

        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        [Definition("library.metadata.call")]
        [Definition("library.metadata.parameter")]
        [Definition("library.metadata.common")]
        [Definition(typeof(FbdNode))]
        public static readonly PropertyDefinitionBase<string> DefaultFormattingString = PropertyDefinitions.DefineSimple<string>("RALROVO.SharkPLC.IDE.Definitions.Hmi.Base.DefaultFormattingString", "##.#", flags: PropertyFlags.AllowContextSerialization | PropertyFlags.ItemProperty);

        /// <summary>
        /// Re-exposes the general document path definition so that hmi_project items are tagged
        /// with it through this class. It is a get-only definition, so it is read here and never
        /// set.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_project")]
        static public readonly GetPropertyDefinition<string> DocumentPathProperty = ItemProperties.DocumentPathProperty;

        /// <summary>
        /// Private, and referenced by nothing in this class; its attributes are what tag the shared
        /// expanded-state property onto hmi_project and hmi_directory items.
        /// </summary>
        [ItemDefinition]
        [Definition("hmi_project")]
        [Definition("hmi_directory")]
        static private readonly SimplePropertyDefinition<bool?> m_IsExpandedProperty = ItemProperties.IsExpandedProperty;
    }
}
