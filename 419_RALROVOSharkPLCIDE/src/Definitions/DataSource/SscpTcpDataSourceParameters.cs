/*
 * Declares the settings of an SSCP-over-TCP data source as static, aggregable property definitions
 * and attaches property-grid metadata to each of them. SscpTcpDataSourceParameters binds to its
 * protocol through DefiningProtocol, which returns the shared SscpTcpDataSourceProtocol.Key
 * object. Every definition gets a default value and a key made of the class name, a dot and a
 * suffix, and the ItemDefinition and Definition attributes register it. The internal metadata
 * class pairs each definition with a translated display name, a hint and a grid order. It also
 * gives the type itself a group name and sets its hide-in-property-grid flag.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DataSource
{
	public class SscpTcpDataSourceParameters : DeviceParameters
	{
		#region properties

		public override Protocol DefiningProtocol => m_DefiningProtocol;

		#endregion Properties

		#region Fields
		/// <summary>
		/// Initialized from the static Key, so every instance reports that same shared protocol
		/// object rather than one of its own.
		/// </summary>
		private Protocol m_DefiningProtocol = SscpTcpDataSourceProtocol.Key;
		#endregion Fields

		#region definitions

		[ItemDefinition]
		[Definition(typeof(SscpTcpDataSourceParameters))]
		public static readonly PropertyDefinitionBase<string> Host = PropertyDefinitions.DefineAggregable<string>($"{nameof(SscpTcpDataSourceParameters)}.host", "localhost");
		[ItemDefinition]
		[Definition(typeof(SscpTcpDataSourceParameters))]
		public static readonly PropertyDefinitionBase<int> TcpPort = PropertyDefinitions.DefineAggregable<int>($"{nameof(SscpTcpDataSourceParameters)}.port", 12346);
		/// <summary>
		/// SSL is off by default, and ValidateCertificate below also defaults to false.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpTcpDataSourceParameters))]
		public static readonly PropertyDefinitionBase<bool> UseSsl = PropertyDefinitions.DefineAggregable<bool>($"{nameof(SscpTcpDataSourceParameters)}.ssl", false);
		[ItemDefinition]
		[Definition(typeof(SscpTcpDataSourceParameters))]
		public static readonly PropertyDefinitionBase<bool> ValidateCertificate = PropertyDefinitions.DefineAggregable<bool>($"{nameof(SscpTcpDataSourceParameters)}.validateCertificate", false);
		/// <summary>
		/// Typed as byte, so the address is limited to 0 through 255; the default is 1.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(SscpTcpDataSourceParameters))]
		public static readonly PropertyDefinitionBase<byte> SlaveAddress = PropertyDefinitions.DefineAggregable<byte>($"{nameof(SscpTcpDataSourceParameters)}.slaveaddress", 1);
		[ItemDefinition]
		[Definition(typeof(SscpTcpDataSourceParameters))]
		public static readonly PropertyDefinitionBase<string> ProxyId = PropertyDefinitions.DefineAggregable<string>($"{nameof(SscpTcpDataSourceParameters)}.proxyid", "");

		#endregion definitions
	}
	internal static class SscpTcpDataSourceParametersMetadata
	{
		/// <summary>
		/// Keyed by the Type rather than by a property definition, so the group name and hide flag
		/// apply to the SscpTcpDataSourceParameters type as a whole.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(Type))]
		static readonly MetadataDefinition m_SscpParametersTypeMetadata = MetadataDefinition.Create(typeof(SscpTcpDataSourceParameters),
			 MetadataProperties.PropertyGridGroupName, GT._("SSCP Parameters"),
			 MetadataProperties.HideInPropertyGrid, true);

		/// <summary>
		/// The orders run 40, 50, 55, 57, 60 and 70 for host, port, SSL, certificate check, address
		/// and proxy ID, so the two SSL settings fall between the port and the address.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SscpHostPropertyMetadata = MetadataDefinition.Create(SscpTcpDataSourceParameters.Host,
			MetadataProperties.DisplayName, GT._("Host"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridOrder, 40
		 );

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SscpTcpPortPropertyMetadata = MetadataDefinition.Create(SscpTcpDataSourceParameters.TcpPort,
			MetadataProperties.DisplayName, GT._("TCP Port"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridOrder, 50
		 );

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SscpUseSslPropertyMetadata = MetadataDefinition.Create(SscpTcpDataSourceParameters.UseSsl,
			MetadataProperties.DisplayName, GT._("SSL Enabled"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridOrder, 55
		 );

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SscpValidateCertificatePropertyMetadata = MetadataDefinition.Create(SscpTcpDataSourceParameters.ValidateCertificate,
			MetadataProperties.DisplayName, GT._("Validate Certificate"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridOrder, 57
		 );

		/// <summary>
		/// The grid labels SlaveAddress as "SSCP Address", so searching the UI text will not find
		/// the field name.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SscpSlaveAddressPropertyMetadata = MetadataDefinition.Create(SscpTcpDataSourceParameters.SlaveAddress,
			MetadataProperties.DisplayName, GT._("SSCP Address"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridOrder, 60
		 );

		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		static readonly MetadataDefinition m_SscpProxyIdPropertyMetadata = MetadataDefinition.Create(SscpTcpDataSourceParameters.ProxyId,
			MetadataProperties.DisplayName, GT._("Proxy ID"),
			MetadataProperties.Hint, GT._(""),
			MetadataProperties.PropertyGridOrder, 70
		 );

	}
}
