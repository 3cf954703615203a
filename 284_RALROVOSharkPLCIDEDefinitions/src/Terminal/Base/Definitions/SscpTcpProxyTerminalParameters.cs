/*
 * Declares the settings for a terminal reached over SSCP through a TCP proxy, and how those
 * settings appear in the property grid. SscpTcpProxyTerminalParameters ties itself to the proxy
 * protocol through DefiningProtocol and declares six aggregable properties, each with a key string
 * and a default value. The metadata class gives each property a display name, an empty hint and a
 * grid order, and sets the group of the type itself. SscpTerminalUploader reads these same
 * properties when it builds its connection data for a proxied terminal.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;


namespace RALROVO.SharkPLC.IDE.Definitions.Terminal.Base.Definitions
{
    /// <summary>
    /// A parameter object whose values are read through the static property definitions below, as
    /// in SscpTcpProxyTerminalParameters.Host.Get(pd), rather than through instance members.
    /// </summary>
    public class SscpTcpProxyTerminalParameters : DeviceParameters
    {
        /// <summary>
        /// Taken from the single shared Key instance, so every instance reports the same protocol
        /// object.
        /// </summary>
        private readonly Protocol m_DefiningProtocol = SscpTcpProxyTerminalProtocol.Key;

        public override Protocol DefiningProtocol
        {
            get
            {
                return m_DefiningProtocol;
            }
        }

        /// <summary>
        /// User
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpProxyTerminalParameters))]
        public static readonly PropertyDefinitionBase<string> User = PropertyDefinitions.DefineAggregable("SscpTcpProxyTerminalParameters.user", "admin");

        /// <summary>
        /// Password
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpProxyTerminalParameters))]
		public static readonly PropertyDefinitionBase<string> Password = PropertyDefinitions.DefineAggregable("SscpTcpProxyTerminalParameters.password", "rw");

        /// <summary>
        /// SSCP adresa
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpProxyTerminalParameters))]
		public static readonly PropertyDefinitionBase<byte> SlaveAddress = PropertyDefinitions.DefineAggregable("SscpTcpProxyTerminalParameters.slaveaddress", (byte)1);

        /// <summary>
        /// Host address
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpProxyTerminalParameters))]
		public static readonly PropertyDefinitionBase<string> Host = PropertyDefinitions.DefineAggregable("SscpTcpProxyTerminalParameters.host", "tcps://plcproxy.example");

        /// <summary>
        /// Tcp Port of controller
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpProxyTerminalParameters))]
		public static readonly PropertyDefinitionBase<int> TcpPort = PropertyDefinitions.DefineAggregable("SscpTcpProxyTerminalParameters.port", 12358);

        /// <summary>
        /// Proxy Id
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpProxyTerminalParameters))]
        public static readonly PropertyDefinitionBase<string> ProxyId = PropertyDefinitions.DefineAggregable("SscpTcpProxyTerminalParameters.proxyid", "");
    }

    /// <summary>
    /// The fields here are private and read nowhere in this code. Each one carries [ItemDefinition]
    /// and a [Definition] attribute naming its target kind: typeof(Type) for the class entry and
    /// typeof(PropertyDefinitionBase) for the property entries.
    /// </summary>
    internal static class SscpTcpProxyTerminalParametersMetadata
    {
        /// <summary>
        /// Applies to the parameter type as a whole: it sets the group name and turns
        /// HideInPropertyGrid on.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Type))]
        private static readonly MetadataDefinition m_SscpParametersTypeMetadata = MetadataDefinition.Create(typeof(SscpTcpProxyTerminalParameters),
                MetadataProperties.PropertyGridGroupName, GT._("SSCP Parameters"),
                MetadataProperties.HideInPropertyGrid, true
                );

        /// <summary>
        /// The grid orders go up in steps of ten: 10 for username, 20 for password, 30 for address,
        /// 40 for host, 50 for port and 60 for proxy id. This leaves room to insert an entry, for
        /// example at 25, without renumbering the rest.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_SscpUsernamePropertyMetadata = MetadataDefinition.Create(SscpTcpProxyTerminalParameters.User,
                MetadataProperties.DisplayName, GT._("Username"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 10
                );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpPasswordPropertyMetadata = MetadataDefinition.Create(SscpTcpProxyTerminalParameters.Password,
                MetadataProperties.DisplayName, GT._("Password"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 20
                );

        /// <summary>
        /// SlaveAddress is a byte, so it can only hold 0 to 255. The uploader passes it to every
        /// login, clear, send, reboot and logout call.
        /// </summary>
        [ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_SscpSlaveAddressPropertyMetadata = MetadataDefinition.Create(SscpTcpProxyTerminalParameters.SlaveAddress,
                MetadataProperties.DisplayName, GT._("SSCP Address"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 30
                );

		/// <summary>
		/// The uploader does not use Host as a plain host name. It parses it with
		/// ConnectionParametersGroup.TryParseProxyConnectionString, and a value that fails to parse
		/// stops the operation with "Unable to parse Host". Only the parsed host part is used, and
		/// the SSL and certificate flags also come from the parsed result.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_SscpHostPropertyMetadata = MetadataDefinition.Create(SscpTcpProxyTerminalParameters.Host,
                MetadataProperties.DisplayName, GT._("Host"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 40
                );

		/// <summary>
		/// The port always comes from this property, even though Host is parsed as a connection
		/// string.
		/// </summary>
		[ItemDefinition]
		[Definition(typeof(PropertyDefinitionBase))]
		private static readonly MetadataDefinition m_SscpTcpPortPropertyMetadata = MetadataDefinition.Create(SscpTcpProxyTerminalParameters.TcpPort,
                MetadataProperties.DisplayName, GT._("TCP Port"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 50
                );

        /// <summary>
        /// The default is empty. The uploader passes the value unchanged to LoginExtended.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpProxyIdPropertyMetadata = MetadataDefinition.Create(SscpTcpProxyTerminalParameters.ProxyId,
                MetadataProperties.DisplayName, GT._("Proxy ID"),
                MetadataProperties.Hint, GT._(""),
                MetadataProperties.PropertyGridOrder, 60
                );
    }
}
