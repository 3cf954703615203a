/*
 * Defines the connection settings for a terminal reached over SSCP on TCP: user, password, slave
 * address, host, port and proxy id. Each setting is a static aggregable property definition with a
 * default value and the same flags, and it is tied to SscpTcpTerminalParameters through
 * attributes. Each key is built from the class name plus a lowercase suffix, such as
 * "SscpTcpTerminalParameters.port", so renaming the class changes every key. A separate internal
 * static class attaches translated display names and property-grid ordering to these definitions
 * and to the type itself.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Terminal
{
    public class SscpTcpTerminalParameters : DeviceParameters
    {
        #region private fields

        /// <summary>
        /// Initialised from SscpTcpTerminalProtocol.Key and never reassigned here, so every
        /// instance reports the SSCP TCP protocol as its defining protocol.
        /// </summary>
        private Protocol m_DefiningProtocol = SscpTcpTerminalProtocol.Key;

        #endregion

        #region Public Properties

        public override Protocol DefiningProtocol => this.m_DefiningProtocol;

        #endregion
    
        #region Public Fields

        /// <summary>
        /// Default user name is "admin".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpTerminalParameters))]
        public static readonly PropertyDefinitionBase<string> User
            = PropertyDefinitions.DefineAggregable<string>(
                nameof(SscpTcpTerminalParameters)+".user",
                "admin",
                null,
                     PropertyFlags.Hidden
                     | PropertyFlags.Publish
                     | PropertyFlags.Bound
                     | PropertyFlags.Display);

        /// <summary>
        /// Default password is "rw".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpTerminalParameters))]
        public static readonly PropertyDefinitionBase<string> Password
            = PropertyDefinitions.DefineAggregable<string>(
                nameof(SscpTcpTerminalParameters)+".password",
                "rw",
                null,
                     PropertyFlags.Hidden
                     | PropertyFlags.Publish
                     | PropertyFlags.Bound
                     | PropertyFlags.Display);

        /// <summary>
        /// Stored as a byte with default 1, so an address can only range from 0 to 255.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpTerminalParameters))]
        public static readonly PropertyDefinitionBase<byte> SlaveAddress
            = PropertyDefinitions.DefineAggregable<byte>(
                nameof(SscpTcpTerminalParameters)+".slaveaddress",
                1,
                null,
                     PropertyFlags.Hidden
                     | PropertyFlags.Publish
                     | PropertyFlags.Bound
                     | PropertyFlags.Display);

        /// <summary>
        /// Defaults to "localhost".
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpTerminalParameters))]
        public static readonly PropertyDefinitionBase<string> Host
            = PropertyDefinitions.DefineAggregable<string>(
                nameof(SscpTcpTerminalParameters)+".host",
                "localhost",
                null,
                     PropertyFlags.Hidden
                     | PropertyFlags.Publish
                     | PropertyFlags.Bound
                     | PropertyFlags.Display);

        /// <summary>
        /// Stored as an int with default 12346.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(SscpTcpTerminalParameters))]
        public static readonly PropertyDefinitionBase<int> TcpPort
            = PropertyDefinitions.DefineAggregable<int>(
                nameof(SscpTcpTerminalParameters)+".port",
                12346,
                null,
                     PropertyFlags.Hidden
                     | PropertyFlags.Publish
                     | PropertyFlags.Bound
                     | PropertyFlags.Display);

        [ItemDefinition]
        [Definition(typeof(SscpTcpTerminalParameters))]
        public static readonly PropertyDefinitionBase<string> ProxyId
            = PropertyDefinitions.DefineAggregable<string>(
                nameof(SscpTcpTerminalParameters)+".proxyid",
                "",
                null,
                     PropertyFlags.Hidden
                     | PropertyFlags.Publish
                     | PropertyFlags.Bound
                     | PropertyFlags.Display);

        #endregion

    }

    /// <summary>
    /// Pairs each parameter definition with a display name translated through GT._ and a grid
    /// order. The orders rise in steps of 10, from 10 for User to 60 for ProxyId, which sets their
    /// display order and leaves gaps where a new entry can be placed between them.
    /// </summary>
    internal static class SscpTcpTerminalParametersMetadata
    {
        #region Private Fields

        /// <summary>
        /// Metadata for the type itself: it puts the SSCP parameters under the "SSCP Parameters"
        /// group and sets HideInPropertyGrid on the type.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(System.Type))]
        private static readonly MetadataDefinition m_SscpParametersTypeMetadata
            = MetadataDefinition.Create(
                typeof(SscpTcpTerminalParameters),
                MetadataProperties.PropertyGridGroupName, 
                GT._("SSCP Parameters"),
                MetadataProperties.HideInPropertyGrid, 
                true
            );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpUsernamePropertyMetadata
            = MetadataDefinition.Create(
                SscpTcpTerminalParameters.User,
                MetadataProperties.DisplayName, 
                GT._("Username"),
                MetadataProperties.Hint, 
                GT._(""),
                MetadataProperties.PropertyGridOrder, 
                10
            );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpPasswordPropertyMetadata
            = MetadataDefinition.Create(
                SscpTcpTerminalParameters.Password,
                MetadataProperties.DisplayName, 
                GT._("Password"),
                MetadataProperties.Hint, 
                GT._(""),
                MetadataProperties.PropertyGridOrder, 
                20
            );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpSlaveAddressPropertyMetadata
            = MetadataDefinition.Create(
                SscpTcpTerminalParameters.SlaveAddress,
                MetadataProperties.DisplayName, 
                GT._("SSCP Address"),
                MetadataProperties.Hint, 
                GT._(""),
                MetadataProperties.PropertyGridOrder, 
                30
            );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpHostPropertyMetadata
            = MetadataDefinition.Create(
                SscpTcpTerminalParameters.Host,
                MetadataProperties.DisplayName, 
                GT._("Host"),
                MetadataProperties.Hint, 
                GT._(""),
                MetadataProperties.PropertyGridOrder, 
                40
            );

        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpTcpPortPropertyMetadata
            = MetadataDefinition.Create(
                SscpTcpTerminalParameters.TcpPort,
                MetadataProperties.DisplayName, 
                GT._("TCP Port"),
                MetadataProperties.Hint, 
                GT._(""),
                MetadataProperties.PropertyGridOrder, 
                50
            );

        /// <summary>
        /// Of the property entries, only ProxyId also sets HideInPropertyGrid on its own metadata.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(PropertyDefinitionBase))]
        private static readonly MetadataDefinition m_SscpProxyIdPropertyMetadata
            = MetadataDefinition.Create(
                SscpTcpTerminalParameters.ProxyId,
                MetadataProperties.DisplayName, 
                GT._("Proxy ID"),
                MetadataProperties.Hint, 
                GT._(""),
                MetadataProperties.PropertyGridOrder, 
                60,
                MetadataProperties.HideInPropertyGrid, 
                true
            );

        #endregion
    }
}
