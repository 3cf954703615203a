/*
 * Registers a property for "deploy" items whose value is an HmiDeployParameters set, created by
 * the factory lambda; that set holds two integer LCD text length limits.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	public static class DeployPropertiesHmiEditor
	{
		/// <summary>
		/// The factory lambda ignores its argument and returns a new, empty parameter set each
		/// time.
		/// </summary>
		[ItemDefinition]
		[Definition("deploy")]
		public static readonly PropertyDefinitionBase<HmiDeployParameters> 
			HmiParams = PropertyDefinitions.DefineSimple
			(
				"Deploy.Hmi", 
				null, 
				_ => new HmiDeployParameters()
			);
	}

	public sealed class HmiDeployParameters : Parameters
	{
		/// <summary>
		/// Warning threshold in characters, defaulting to 16.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(HmiDeployParameters))]
		public static readonly SimplePropertyDefinition<int> LcdWarningLength
			= new SimplePropertyDefinition<int>("Deploy.Hmi.LcdWarningLength", 16, null, false, false);

		/// <summary>
		/// Error threshold in characters, defaulting to 127.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(HmiDeployParameters))]
		public static readonly SimplePropertyDefinition<int> LcdErrorLength
			= new SimplePropertyDefinition<int>("Deploy.Hmi.LcdErrorLength", 127, null, false, false);
	}
}
