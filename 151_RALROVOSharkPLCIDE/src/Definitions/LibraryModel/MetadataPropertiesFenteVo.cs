/*
 * Declares eight read-only property definitions, all registered under "library.metadata.vmodel",
 * that annotate program variables for export to the FenteVo server. They cover the inclusion and
 * device references, the communication object type and number, the access mode, decimal places,
 * and display names for a variable and for its bits. Every one carries the flags ReadOnly,
 * AlwaysTransfer and HasUiVisibility.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    using System.Collections.Generic;

    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure.Document;
    using RALROVO.Core.Gettext;
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
    using RALROVO.SharkPLC.IDE.Definitions.Tasks;

    using RALROVO.FenteVo.UnitConfiguration;

    /// <summary>
    /// Read-only metadata properties that mark program variables for export to the FenteVo server
    /// and describe how each one is exposed there.
    /// </summary>
    public static class MetadataPropertiesFenteVo
    {
        /// <summary>
        /// The default is one zero-length array, created once when the definition is built and held
        /// as this definition's default.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<ItemReference[]> IncludePlcInFenteVoServer = PropertyDefinitions
            .DefineSimple<ItemReference[]>(
                "Library.Metadata.FenteVoServer.IncludeInFenteVoServerExport",
                new ItemReference[0],
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);

        /// <summary>
        /// Built the same way as the inclusion list, with a zero-length array as its default, so an
        /// unassigned variable reads as an empty reference list.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<ItemReference[]> FenteVoAssignedDevice = PropertyDefinitions
            .DefineSimple<ItemReference[]>(
                "Library.Metadata.FenteVoServer.FenteVoServerAssignedDevice",
                new ItemReference[0],
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);

        /// <summary>
        /// Defaults to FenteVoComObjType.None.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<FenteVoComObjType> ComObjType = PropertyDefinitions
            .DefineSimple<FenteVoComObjType>(
                "Library.Metadata.FenteVoServer.FenteVoServerComObjType",
                FenteVoComObjType.None,
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);

        /// <summary>
        /// A ushort, so the number is limited to 0 through 65535, with 0 as the default.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<ushort> ComObjNumber = PropertyDefinitions
            .DefineSimple<ushort>(
                "Library.Metadata.FenteVoServer.FenteVoServerComObjNumber",
                0,
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);

        /// <summary>
        /// The default here is the enum member FenteVoVarAccess.ReadOnly, which sets the variable's
        /// access on the server. It is separate from PropertyFlags.ReadOnly, which applies to the
        /// property definition itself.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<FenteVoVarAccess> VarAccess = PropertyDefinitions
            .DefineSimple<FenteVoVarAccess>(
                "Library.Metadata.FenteVoServer.FenteVoVarAccess",
                FenteVoVarAccess.ReadOnly,
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);

        /// <summary>
        /// A ushort defaulting to 0, so an unset variable carries zero decimal places.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<ushort> DecimalPlaces = PropertyDefinitions
            .DefineSimple<ushort>(
                "Library.Metadata.FenteVoServer.DecimalPlaces",
                0,
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);

        /// <summary>
        /// The default is null, not an empty string, so an unset name reads as null.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<string> UserFriendlyName = PropertyDefinitions
            .DefineSimple<string>(
                "Library.Metadata.FenteVoServer.FenteVoUserFriendlyName",
                null,
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);

        /// <summary>
        /// Typed as IEnumerable&lt;string&gt; with a null default, so an unset variable carries no
        /// sequence at all, as opposed to an empty one.
        /// </summary>
        [ItemDefinition, Definition("library.metadata.vmodel")]
        public static readonly PropertyDefinitionBase<IEnumerable<string>> BitsUserFriendlyName = PropertyDefinitions
            .DefineSimple<IEnumerable<string>>(
                "Library.Metadata.FenteVoServer.FenteVoBitsUserFriendlyName",
                null,
                flags: PropertyFlags.ReadOnly
                    | PropertyFlags.AlwaysTransfer
                    | PropertyFlags.HasUiVisibility);
    }
}
