using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	/// <summary>
	/// Represents the group of UniPi configuration properties.
	/// </summary>
	public class UnipiSpecificParameters : Parameters
	{
		#region UnipiSpecific.SshService

		/// <summary>
		/// Defines 'UnipiSpecific.SshService.SshEnable' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(UnipiSpecificParameters))]
		public static readonly PropertyDefinitionBase<bool> SshServerEnableProperty = PropertyDefinitions
			.DefineSimple("UnipiSpecific.SshService.SshEnable", false);

		/// <summary>
		/// Defines 'UnipiSpecific.SshService.SshUnipiPasswordProperty' property.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(UnipiSpecificParameters))]
		public static readonly PropertyDefinitionBase<string> SshUnipiPasswordProperty = PropertyDefinitions
			.DefineSimple("UnipiSpecific.SshService.SshUnipiPasswordProperty", string.Empty);


		#endregion
	}
}
