using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.Core.Extensions;
using RALROVO.Core.Logging;
using RALROVO.Core.Gettext;

using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Semantics;

using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;

namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
	/// <summary>
	/// Metadata properties providing saving data to the library files.
	/// </summary>
	public static class MetadataPropertiesExportImportOpc
	{
		/// <summary>
		/// Wrapped property: Metadata holder for IsWritableInOpcExport
		/// The source property IsWritableInOpcExport in source VMODEL file is accessed through this property.
		/// Every subsequent property can use the Get() method to get the value already parsed.
		/// </summary>
		[ItemDefinition]
		[Definition("library.metadata.vmodel")]
		public static readonly PropertyDefinitionBase<bool> IsWritableInOpcExport =
			PropertyDefinitions.DefineSimple<bool>(
				"Library.Metadata.IsWritableInOpcExport",
				false);

		/// <summary>
		/// Wrapped property: Metadata holder for IncludePlcInOpcExport
		/// The source property IncludePlcInExport in source VMODEL file is accessed through this property.
		/// Every subsequent property can use
		/// the Get() method to get the value already parsed.
		/// </summary>
		[ItemDefinition]
		[Definition("library.metadata.vmodel")]
		public static readonly PropertyDefinitionBase<ItemReference[]> IncludePlcInOpcExport = PropertyDefinitions.DefineSimple<ItemReference[]>(
			"Library.Metadata.Opc.IncludePlcInOpcExport",
			(new ItemReference[0]));
	}
}
