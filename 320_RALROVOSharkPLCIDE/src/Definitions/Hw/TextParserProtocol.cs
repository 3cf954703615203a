/*
 * Defines the "communication"-kind protocol named "Text Parser (.NET)", exposed through the static
 * Key, which can run over the TCP link or the file link protocol. Its parameter initializers are
 * built once, on first access. Each one pairs a link protocol with a callback that takes an item
 * and a property.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client;
using RALROVO.SharkPLC.ExecutableImage.Repository;
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
	public class TextParserProtocol : Protocol
	{
		public override string Kind => "communication";

		public override string Name => "Text Parser (.NET)";

		/// <summary>
		/// Filled when an instance is constructed, which reads TcpLinkProtocol.Key and
		/// FileLinkProtocol.Key while Key below is being initialised.
		/// </summary>
		private Protocol[] m_SupportedCoProtocols = new[]
		{
			TcpLinkProtocol.Key,
			FileLinkProtocol.Key
		};
		
		public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

		private List<ProtocolParametersInitializer> m_ParametersInitializator;
		protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
		{
			get
			{
				m_ParametersInitializator ??= new List<ProtocolParametersInitializer>
				{
					new ProtocolParametersInitializer
					{
						Protocol = TcpLinkProtocol.Key,
						Initializer = (dp, prop) =>
						{
							if (!prop.Equals(ChannelProperties.LinkProtocol) && prop.Equals(DeviceProperties.DeviceLinkParameters))
							{
								DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(dp, "127.0.0.1");
								DeviceTcpLinkParameters.DevicePortProperty.Set(dp, 80u);
							}
						}
					},
					new ProtocolParametersInitializer
					{
						Protocol = FileLinkProtocol.Key,
						Initializer = (dp, prop) =>
						{
							if (!prop.Equals(ChannelProperties.LinkProtocol) && prop.Equals(DeviceProperties.DeviceLinkParameters))
							{

							}
						}
					}
				};

				return m_ParametersInitializator;
			}
		}

		public static readonly Protocol Key = new TextParserProtocol();
	}
}
