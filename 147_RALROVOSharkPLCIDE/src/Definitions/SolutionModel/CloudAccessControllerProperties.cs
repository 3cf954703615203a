/*
 * Defines the two controller-level properties that hold the cloud-access web and networking
 * parameter objects. Each pairs a null constant with a lambda creating a fresh instance and uses
 * the same flags.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	public static class CloudAccessControllerProperties
	{
		[ItemDefinition]
		[Definition("controller")]
		public static readonly PropertyDefinitionBase<CloudAccessWebParameters> WebParametersProperty =
			PropertyDefinitions.DefineSimple<CloudAccessWebParameters>(
				"Controller.CloudAccess.WebParameters",
				null,
				_ => new CloudAccessWebParameters(),
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead |
				PropertyFlags.PublicWrite);

		/// <summary>
		/// Unlike WebParametersProperty, this one carries no Definition attribute with the
		/// controller key.
		/// </summary>
		[ItemDefinition]
		public static readonly PropertyDefinitionBase<CloudAccessNetworkingParameters> NetworkingParametersProperty =
			PropertyDefinitions.DefineSimple<CloudAccessNetworkingParameters>(
				"Controller.CloudAccess.NetworkingParameters",
				null,
				_ => new CloudAccessNetworkingParameters(),
				PropertyFlags.NoCopy | PropertyFlags.Required | PropertyFlags.Validatable | PropertyFlags.PublicRead |
				PropertyFlags.PublicWrite);
	}
}
