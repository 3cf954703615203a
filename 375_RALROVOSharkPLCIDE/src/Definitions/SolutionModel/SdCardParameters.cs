/*
 * Declares the SD card settings as two property definitions without typed wrappers, so callers go
 * through their Get and Set.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class SdCardParameters : Parameters
	{
		#region Properties

		[ItemDefinition]
		[Definition(typeof(SdCardParameters))]
		public readonly static PropertyDefinitionBase<StorageForHistory> UseForHistoryProperty =
			PropertyDefinitions.DefineSimple("SdCardProperties.StorageForHistory",
												StorageForHistory.Internal);

		/// <summary>
		/// DefineSimple infers int from the default. StoragePropertiesMetadata labels this value in
		/// MB, so a new card starts at 16 MB.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SdCardParameters))]
		public readonly static PropertyDefinitionBase<int> HistorySizeProperty =
			PropertyDefinitions.DefineSimple("SdCardProperties.HistorySize",
												16);
		#endregion
	}
}
