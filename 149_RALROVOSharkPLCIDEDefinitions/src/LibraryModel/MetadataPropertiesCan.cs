/*
 * Declares four serialized, non-editable, virtual metadata properties, each registered under the
 * "library.metadata.vmodel" definition, that describe how a variable is exported to a CAN server.
 * The CAN server deploy reads IncludePlcInCanServer and CanAssignedDevice as parallel arrays: the
 * index of a controller in the first picks the device at the same index in the second.
 * CanVariableOrder and CanVariableKind supply the per-variable address values.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.ExecutableImage.Can.Communications.Drivers.Server.FenteVoCanVariableAddress;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    public static class MetadataPropertiesCan
    {
        /// <summary>
        /// Controllers whose CAN server export includes the variable. The empty default means no
        /// controller picks the variable up, because the deploy filter looks for the controller in
        /// this array.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<ItemReference[]> IncludePlcInCanServer = PropertyDefinitions.DefineSimple<ItemReference[]>
            (
                name: "Library.Metadata.CanServer.IncludeInCanServerExport",
                defaultValue: new ItemReference[0],
                null,
                PropertyFlags.NonEditing | PropertyFlags.Serialize | PropertyFlags.Virtual
            );

        /// <summary>
        /// Devices assigned per controller, by position. Entry i is the device used for the
        /// controller at index i of IncludePlcInCanServer. If this array is shorter than that one,
        /// the deploy for the uncovered controllers flags an error.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<ItemReference[]> CanAssignedDevice = PropertyDefinitions.DefineSimple<ItemReference[]>
            (
                name: "Library.Metadata.CanServer.CanServerAssignedDevice",
                defaultValue: new ItemReference[0],
                null,
                PropertyFlags.NonEditing | PropertyFlags.Serialize | PropertyFlags.Virtual
            );
        /// <summary>
        /// Order value passed to the FenteVo CAN variable address.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<byte> CanVariableOrder = PropertyDefinitions.DefineSimple<byte>
            (
                name: "Library.Metadata.CanServer.VariableOrder",
                defaultValue: 0,
                null,
                PropertyFlags.NonEditing | PropertyFlags.Serialize | PropertyFlags.Virtual
            );

        /// <summary>
        /// Variable kind passed to the FenteVo CAN variable address; the default is a data variable.
        /// </summary>
        [ItemDefinition]
        [Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<FenteVoCanVariableAddress.VariableKind> CanVariableKind = PropertyDefinitions.DefineSimple<FenteVoCanVariableAddress.VariableKind>
            (
                name: "Library.Metadata.CanServer.VariableKind",
                defaultValue: FenteVoCanVariableAddress.VariableKind.Data,
                null,
                PropertyFlags.NonEditing | PropertyFlags.Serialize | PropertyFlags.Virtual
            );
    }
}
