/*
 * Marks the FunctionBlockType, Function and Program types as editable in the property grid, with
 * one type-targeted metadata definition for each. The composition attributes make these
 * definitions discoverable; the private fields themselves are never read in this class.
 */
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using static RALROVO.SharkPLC.Compiler.STLib.Variable;
using static RALROVO.SharkPLC.IDE.Definitions.LibraryModel.LibraryElementStatus;
using static RALROVO.SharkPLC.IDE.Definitions.MetadataProperties;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    public static class LibraryElementMetadata
    {
        /// <summary>
        /// Each definition pairs a target type with EditableInPropertyGrid set to true. To make
        /// another type editable, add another field of the same shape.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition propertymetadata = MetadataDefinition.Create(
            target: typeof(FunctionBlockType),
            EditableInPropertyGrid, true);

		[ItemDefinition]
		[Definition(typeof(System.Type))]
		private static readonly MetadataDefinition propertymetadata2 = MetadataDefinition.Create(
			target: typeof(Function),
			EditableInPropertyGrid, true);

		[ItemDefinition]
		[Definition(typeof(System.Type))]
		private static readonly MetadataDefinition propertymetadata3 = MetadataDefinition.Create(
			target: typeof(Program),
			EditableInPropertyGrid, true);
	}
}
