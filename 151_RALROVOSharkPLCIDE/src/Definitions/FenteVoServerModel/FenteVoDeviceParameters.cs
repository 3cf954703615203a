/*
 * Declares the three per-device settings of a FenteVo server device: controller address, access
 * code and write password. Each is a typed property definition with a string key and a default
 * value, and FenteVoMetadata gives each one a display name and a grid position.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
namespace RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel
{
	using SolutionModel;

	public class FenteVoDeviceParameters : DeviceParameters
	{
		/// <summary>
		/// Returns the shared FenteVoServerProtocol.Key instance, so this parameter class is tied
		/// to the same Protocol object that carries the protocol-level settings.
		/// </summary>
		public override Protocol DefiningProtocol
		{
			get { return FenteVoServerProtocol.Key; }
		}

		/// <summary>
		/// Byte-typed, so the address ranges from 0 to 255; it defaults to 1.
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoDeviceParameters))]
		public static readonly PropertyDefinitionBase<byte> ControllerAddr
			= PropertyDefinitions.DefineAggregable(
				"ServerDevice.FenteVo.ControllerAddr",
				(byte)1,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);

		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoDeviceParameters))]
		public static readonly PropertyDefinitionBase<string> AccessCode
			= PropertyDefinitions.DefineAggregable(
				"ServerDevice.FenteVo.AccessCode",
				"0",
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);

		/// <summary>
		/// Stored as a ushort (0–65535) with a default of 0, whereas AccessCode above is a string
		/// with a default of "0".
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoDeviceParameters))]
		public static readonly PropertyDefinitionBase<ushort> WritePassword
			= PropertyDefinitions.DefineAggregable(
				"ServerDevice.FenteVo.WritePassword",
				(ushort)0,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);
	}
}
