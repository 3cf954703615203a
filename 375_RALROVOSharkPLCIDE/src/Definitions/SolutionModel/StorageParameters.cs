/*
 * Groups storage settings: a nested SdCardParameters object and a flag for holding history in RAM.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;


namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public sealed class StorageParameters : Parameters
	{
		#region Properties

		/// <summary>
		/// An initializer lambda is given instead of a fixed default, so each call creates a new
		/// SdCardParameters rather than reusing one shared object. The lambda ignores its argument
		/// x.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(StorageParameters))]
		public readonly static PropertyDefinitionBase<SdCardParameters> SdCardProperty =
			PropertyDefinitions.DefineSimple<SdCardParameters>("RuntimePart.Storage", initializer: (x) => new SdCardParameters());

		/// <summary>(written from the controller's property grid rules): keep the history in RAM; off by default.</summary>
		[ItemDefinition]
		[Definition(typeof(StorageParameters))]
		public readonly static PropertyDefinitionBase<bool> UseHistoryInRamProperty =
			PropertyDefinitions.DefineSimple<bool>("RuntimePart.Storage.HistoryInRam", false);
		#endregion
	}
}
