using System.Collections.Generic;
using System.IO;
using RALROVO.ApplicationModel.Definitions;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    /// <summary>
    /// List of properties for controller connection config on Tcp/Udp and Serial port
    /// These properties simply describe the plc configuration, can be used for deployment and compilation
    /// </summary>
    public static class ConnectionProperties
    {
        static readonly System.Func<object, object, bool> m_IsOfType = (target, typeid) => target.IsItem((string)typeid);

        #region Tcp settings
        /// <summary>
        /// Ip address of the device
        /// </summary>
        [ItemDefinition, Definition("Tcp")]
        public static readonly PropertyDefinitionBase<string> Host = PropertyDefinitions.DefineAggregable("Connection.Tcp.host", "localhost", null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);

        /// <summary>
        /// Port of the device
        /// </summary>
        [ItemDefinition, Definition("Tcp")]
        public static readonly PropertyDefinitionBase<int> TcpPort = PropertyDefinitions.DefineAggregable("Connection.Tcp.port", 12346, null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);
        
        /// <summary>
        /// Option to use SSL encryption
        /// </summary>
        [ItemDefinition, Definition("Tcp")]
        public static readonly PropertyDefinitionBase<bool> SslEnabled = PropertyDefinitions.DefineAggregable("Connection.Tcp.sslEnabled", false, null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);

        /// <summary>
        /// Option to enable certificate validity checking for server
        /// </summary>
        [ItemDefinition, Definition("Tcp")]
        public static readonly PropertyDefinitionBase<bool> CertificateValidation = PropertyDefinitions.DefineAggregable("Connection.Tcp.certificateValidation", false, null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);

        #endregion

        #region Serial port settings
        /// <summary>
        /// Serial port of the device
        /// </summary>
        [ItemDefinition, Definition("Serial")]
        public static readonly PropertyDefinitionBase<string> SerialPort = PropertyDefinitions.DefineAggregable("Connection.Serial.serialPort", "COM1", null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);
        
        /// <summary>
        /// Bit rate
        /// </summary>
        [ItemDefinition, Definition("Serial")]
        public static readonly PropertyDefinitionBase<int> BaudRate = PropertyDefinitions.DefineAggregable("Connection.Serial.baudRate", 9600, null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);

        /// <summary>
        /// Parity
        /// </summary>
        [ItemDefinition, Definition("Serial")]
        public static readonly PropertyDefinitionBase<System.IO.Ports.Parity> Parity = PropertyDefinitions.DefineAggregable("Connection.Serial.parity", System.IO.Ports.Parity.None, null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);

        /// <summary>
        /// Data bits
        /// </summary>
        [ItemDefinition, Definition("Serial")]
        public static readonly PropertyDefinitionBase<byte> DataBits = PropertyDefinitions.DefineAggregable("Connection.Serial.dataBits", (byte)8, null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);

        /// <summary>
        /// Stop bits
        /// </summary>
        [ItemDefinition, Definition("Serial")]
        public static readonly PropertyDefinitionBase<System.IO.Ports.StopBits> StopBits = PropertyDefinitions.DefineAggregable("Connection.Serial.stopBits", System.IO.Ports.StopBits.One, null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);

        #endregion
        
        #region Proxy settings
        /// <summary>
        /// Uri of a proxy service
        /// </summary>
        [ItemDefinition, Definition("Proxy")]
        public static readonly PropertyDefinitionBase<string> ProxyUri = PropertyDefinitions.DefineAggregable("Connection.Proxy.uri", "tcps://plcproxy.example:12358", null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);
        
        /// <summary>
        /// Identification of the device to a proxy
        /// </summary>
        [ItemDefinition, Definition("Proxy")]
        public static readonly PropertyDefinitionBase<string> ProxyId = PropertyDefinitions.DefineAggregable("Connection.Proxy.proxyid", "", null,
            PropertyFlags.Browsable | PropertyFlags.Searchable | PropertyFlags.Mandatory);
        #endregion
    }

    internal static class ConnectionPropertiesMetadata
    {
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_HostMetadata = MetadataDefinition.Create(ConnectionProperties.Host, new object[]
        {
            MetadataProperties.DisplayName, GT._("Server"),
            MetadataProperties.Hint, GT._("Host for TCP connection"),
            MetadataProperties.PropertyGridOrder, 30,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_TcpPortMetadata = MetadataDefinition.Create(ConnectionProperties.TcpPort, new object[]
        {
            MetadataProperties.DisplayName, GT._("Port"),
            MetadataProperties.Hint, GT._("Destination port for TCP connection"),
            MetadataProperties.PropertyGridOrder, 40,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_SslEnabledMetadata = MetadataDefinition.Create(ConnectionProperties.SslEnabled, new object[]
        {
            MetadataProperties.DisplayName, GT._("SSL Enabled"),
            MetadataProperties.Hint, GT._("Use SSL encryption for connection"),
            MetadataProperties.PropertyGridOrder, 41,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_CertificateValidationMetadata = MetadataDefinition.Create(ConnectionProperties.CertificateValidation, new object[]
        {
            MetadataProperties.DisplayName, GT._("Certificate Validation"),
            MetadataProperties.Hint, GT._("Certificate Validation"),
            MetadataProperties.PropertyGridOrder, 43,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_SerialPortMetadata = MetadataDefinition.Create(ConnectionProperties.SerialPort, new object[]
        {
            MetadataProperties.DisplayName, GT._("Serial Port"),
            MetadataProperties.Hint, GT._("Serial Port"),
            MetadataProperties.PropertyGridOrder, 50,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_BaudRateMetadata = MetadataDefinition.Create(ConnectionProperties.BaudRate, new object[]
        {
            MetadataProperties.DisplayName, GT._("Baud Rate"),
            MetadataProperties.Hint, GT._("Baud rate"),
            MetadataProperties.PropertyGridOrder, 51,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ParityMetadata = MetadataDefinition.Create(ConnectionProperties.Parity, new object[]
        {
            MetadataProperties.DisplayName, GT._("Parity"),
            MetadataProperties.Hint, GT._("Parity"),
            MetadataProperties.PropertyGridOrder, 52,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_DataBitsMetadata = MetadataDefinition.Create(ConnectionProperties.DataBits, new object[]
        {
            MetadataProperties.DisplayName, GT._("Data Bits"),
            MetadataProperties.Hint, GT._("The number of bits in a telegram carrying the data"),
            MetadataProperties.PropertyGridOrder, 53,
        });
        
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_StopBitsMetadata = MetadataDefinition.Create(ConnectionProperties.StopBits, new object[]
        {
            MetadataProperties.DisplayName, GT._("Stop Bits"),
            MetadataProperties.Hint, GT._("The number of bits used as mark of the end of a telegram"),
            MetadataProperties.PropertyGridOrder, 54,
        });

        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ProxyUriMetadata = MetadataDefinition.Create(ConnectionProperties.ProxyUri, new object[]
        {
            MetadataProperties.DisplayName, GT._("URI"),
            MetadataProperties.Hint, GT._("In form of [tcp/tcps://]hostname or IP address[:port]\nExample: plcproxy.example:12348 or tcp://plcproxy.example:12348 or tcps://plcproxy.example:12349"),
            MetadataProperties.PropertyGridOrder, 55,
        });
        [ItemDefinition, Definition(typeof(PropertyDefinitionBase))]
        static readonly MetadataDefinition m_ProxyIdMetadata = MetadataDefinition.Create(ConnectionProperties.ProxyId, new object[]
        {
            MetadataProperties.DisplayName, GT._("Proxy ID"),
            MetadataProperties.Hint, GT._("The identification of a device to a proxy"),
            MetadataProperties.PropertyGridOrder, 65,
        });
        [ItemDefinition, Definition(typeof(System.Type))]
        static readonly MetadataDefinition m_EventTaskTriggerConditionMetadata = MetadataDefinition.Create(typeof(EventTaskTriggerCondition), new object[]
        {
            MetadataBaseProperties.LocalizationDictionary,
            new Dictionary<object, string>()
            {
                { EventTaskTriggerCondition.RisingEdge, GT._("Rising Edge") },
                { EventTaskTriggerCondition.FallingEdge, GT._("Falling Edge") },
                { EventTaskTriggerCondition.HighLevel, GT._("High Level") },
                { EventTaskTriggerCondition.LowLevel, GT._("Low Level") },
                { EventTaskTriggerCondition.ChangedByCommunication, GT._("Change by comm") }
            }
        });
    }
}
