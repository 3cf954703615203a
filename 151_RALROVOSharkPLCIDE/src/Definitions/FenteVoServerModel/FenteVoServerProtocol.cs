/*
 * Defines the FenteVo server communication protocol: its kind and name strings, the co-protocols
 * it lists, and protocol-level settings for the Airgate connection and the controller's identity.
 * The static Key instance is the value that FenteVoDeviceParameters.DefiningProtocol returns. Each
 * setting is a static property definition whose Definition attribute names this class.
 * FenteVoMetadata supplies labels and grid order for all seven settings.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
namespace RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel
{
    using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

	using Hw;
	using System.Collections.Generic;

    public class FenteVoServerProtocol : Protocol
	{

		public override string Kind 
		{
			get { return "servercommunication"; }
		}
        
        public override string Name 
		{
			get { return "FenteVoServer"; }
		}

        /// <summary>
        /// Hands out the backing array as the sequence. It holds only TcpLinkProtocol.Key, so TCP
        /// link is the single co-protocol this protocol lists.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return this.m_SupportedCoProtocols; }
        }

		/// <summary>
		/// Filled per instance during construction. Because Key constructs an instance,
		/// TcpLinkProtocol.Key is read while this class's static fields are being initialized.
		/// </summary>
		private Protocol[] m_SupportedCoProtocols = new Protocol[] { TcpLinkProtocol.Key };

        /// <summary>
        /// Shared instance that serves as this protocol's identity, for example as the return value
        /// of FenteVoDeviceParameters.DefiningProtocol.
        /// </summary>
        public static readonly Protocol Key = new FenteVoServerProtocol();

		/// <summary>
		/// Property keys such as "ServerProtocol.FenteVo.AirgateUdpPort" identify stored values, so
		/// changing a key string makes existing values unreachable.
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoServerProtocol))]
		public static readonly PropertyDefinitionBase<ushort> AirgateUdpPort
			= PropertyDefinitions.DefineAggregable(
				"ServerProtocol.FenteVo.AirgateUdpPort",
				(ushort)6127,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);

		/// <summary>
		/// The ushort type keeps the port within 0–65535. The TCP port defaults to 23, while the
		/// UDP port above defaults to 6127.
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoServerProtocol))]
		public static readonly PropertyDefinitionBase<ushort> AirgateTcpPort
			= PropertyDefinitions.DefineAggregable(
				"ServerProtocol.FenteVo.AirgateTcpPort",
				(ushort)23,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);

		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoServerProtocol))]
		public static readonly PropertyDefinitionBase<string> AirgateServerAddress
			= PropertyDefinitions.DefineAggregable(
				"ServerProtocol.FenteVo.AirgateServerAddress",
				"airgate.fentevo.cz",
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);


		/// <summary>
		/// ControllerType is the only uint setting here. Its default of 0x100 (256) would not fit
		/// the byte type used for branch, version and application.
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoServerProtocol))]
		public static readonly PropertyDefinitionBase<uint> ControllerType
			= PropertyDefinitions.DefineAggregable(
				"ServerProtocol.FenteVo.ControllerType",
				(uint)0x100,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);

		/// <summary>
		/// Branch, version and application are bytes (0–255), and each defaults to 0.
		/// </summary>
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoServerProtocol))]
		public static readonly PropertyDefinitionBase<byte> ControllerBranch
			= PropertyDefinitions.DefineAggregable(
				"ServerProtocol.FenteVo.ControllerBranch",
				(byte)0,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);

		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoServerProtocol))]
		public static readonly PropertyDefinitionBase<byte> ControllerVersion
			= PropertyDefinitions.DefineAggregable(
				"ServerProtocol.FenteVo.ControllerVersion",
				(byte)0,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);

		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.ItemDefinition]
		[RALROVO.ApplicationModel.Definitions.CompositionAttributes.Definition(typeof(FenteVoServerProtocol))]
		public static readonly PropertyDefinitionBase<byte> ControllerApplication
			= PropertyDefinitions.DefineAggregable(
				"ServerProtocol.FenteVo.ControllerApplication",
				(byte)0,
				null,
				PropertyFlags.TypeConstrainedAny
				| PropertyFlags.TargetConstrainedAny
				| PropertyFlags.CommonInheritForFragments);
    }
}
