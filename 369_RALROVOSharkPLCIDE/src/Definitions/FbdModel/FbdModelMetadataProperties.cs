/*
 * Declares SkipRecompileOnChange, a metadata flag that defaults to false, is not saved, and is
 * looked up on an item's MetadataDefinition.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.FbdModel
{
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Infrastructure.Document;

	public static class FbdModelMetadataProperties
	{
		/// <summary>
		/// The getter lambda refers to the field itself, which works because the lambda runs only
		/// after the field has been initialized.
		/// </summary>
		[Definition(typeof (PropertyDefinitionBase))]
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<bool> SkipRecompileOnChange
			= PropertyDefinitions.DefineSimple
				(
				 "Metadata.FbdModel.SkipRecompileOnChange",
				 false,
				 x => MetadataDefinition.GetValue(x, SkipRecompileOnChange),
				 PropertyFlags.NotSaved
				);
	}
}
