/*
 * Describes the Sscp runtime settings: slave address, group sizes, a TCP listener, a serial line,
 * a router serial line, optional SSL, and a nested set of interface users. Every setting is a
 * static definition tagged with one or both of two string keys. The constructor chooses which key
 * the instance is registered under, so one class serves both a plain and an SSL-capable variant.
 * Definitions tagged with both keys belong to either variant, while the two SSL definitions carry
 * only the SSL key. Instance properties forward to the definitions with this object as owner.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public sealed class SscpParameters : ItemParameters
    {
        /// <summary>
        /// The first key is chosen when SSL support is off and the second when it is on. Each
        /// definition lists the keys it belongs to in its Definition attributes, so adding a
        /// setting to one variant only means tagging it with one key.
        /// </summary>
        public const string SscpParametersKey = "config.param.sscpparameters";
        public const string SscpParametersSslKey = "config.param.sscpparametersssl";

        /// <summary>
        /// Address and both counts are bytes, limiting them to 0..255. Their defaults are 1, 5 and
        /// 20.
        /// </summary>
        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<byte> SlaveAddressProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.SlaveAddress",
                (byte)1,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<byte> GroupsCountProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.GroupsCount",
                (byte)5,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<byte> GroupVariableCountProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.GroupVariableCount",
                (byte)20,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> TcpEnableProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Tcp.TcpEnable",
                true,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Both network ports are signed shorts, so only values up to 32767 fit. The TCP default
        /// 12346 and the SSL default 12347 are separate definitions, and changing one does not move
        /// the other.
        /// </summary>
        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<short> TcpPortProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Tcp.TcpPort",
                (short)12346,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Serial settings default to disabled, port 1, CBR_115200 and Mode485. The two enum types
        /// come from RALROVO.SharkPLC.ExecutableImage, which is why that namespace is imported.
        /// </summary>
        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> SerialEnableProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Serial.SrEnable",
                false,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// SerialPort and RouterPort are ushort and so cover 0..65535, unlike the short-typed TCP
        /// and SSL ports.
        /// </summary>
        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<ushort> SerialPortProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Serial.SrPort",
                (ushort)1,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<SerialPortBaudRates> SerialBaudrateProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Serial.SrBaudrate",
                SerialPortBaudRates.CBR_115200,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<SerialPortMode> SerialModeProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Serial.SrMode",
                SerialPortMode.Mode485,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Router settings mirror the serial ones, with their own definitions and the same
        /// defaults, so the two lines are configured independently. The class declares no wrapper
        /// properties for them, so they are read and written through RouterEnableProperty and its
        /// siblings.
        /// </summary>
        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> RouterEnableProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Router.RouterEnable",
                false,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<ushort> RouterPortProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Router.RouterPort",
                (ushort)1,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<SerialPortBaudRates> RouterBaudrateProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Router.RouterBaudrate",
                SerialPortBaudRates.CBR_115200,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<SerialPortMode> RouterSerialModeProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Router.RouterSrMode",
                SerialPortMode.Mode485,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Only the SSL key is attached here. SslEnable and SslPort therefore belong only to
        /// instances built with supportSsl true, because the plain key does not list them.
        /// </summary>
        [ItemDefinition]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<bool> SslEnableProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.SSL.SslEnable",
                false,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        [ItemDefinition]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<short> SslPortProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.SSL.SslPort",
                (short)12347,
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// The default is null, and the initializer lambda ignores its argument and returns a new
        /// InterfaceUsersParameters on each call, so owners do not share one user set through it.
        /// No wrapper property exists for it, so it is reached through UsersProperty.
        /// </summary>
        [ItemDefinition]
        [Definition(SscpParametersKey)]
        [Definition(SscpParametersSslKey)]
        public static readonly PropertyDefinitionBase<InterfaceUsersParameters> UsersProperty =
            PropertyDefinitions.DefineSimple(
                "RuntimePart.Sscp.Users",
                defaultValue: null,
                initializer: x => new InterfaceUsersParameters(),
                flags: PropertyFlags.Item | PropertyFlags.Xml | PropertyFlags.Load | PropertyFlags.Notify);

        /// <summary>
        /// Chains to the SSL variant, so new SscpParameters() is registered under
        /// SscpParametersSslKey and includes the two SSL definitions.
        /// </summary>
        public SscpParameters()
            : this(true)
        {
        }

        /// <summary>
        /// supportSsl only picks the key handed to ItemParameters. For example, false gives
        /// config.param.sscpparameters and true gives config.param.sscpparametersssl.
        /// </summary>
        public SscpParameters(bool supportSsl)
            : base(supportSsl ? SscpParametersSslKey : SscpParametersKey)
        {
        }

        /// <summary>
        /// Assigning SlaveAddress = 3 is the same call as SlaveAddressProperty.Set(this, 3). Every
        /// wrapper below follows this pattern.
        /// </summary>
        public byte SlaveAddress
        {
            get { return SlaveAddressProperty.Get(this); }
            set { SlaveAddressProperty.Set(this, value); }
        }

        public byte GroupsCount
        {
            get { return GroupsCountProperty.Get(this); }
            set { GroupsCountProperty.Set(this, value); }
        }

        public byte GroupVariableCount
        {
            get { return GroupVariableCountProperty.Get(this); }
            set { GroupVariableCountProperty.Set(this, value); }
        }

        public bool TcpEnable
        {
            get { return TcpEnableProperty.Get(this); }
            set { TcpEnableProperty.Set(this, value); }
        }

        /// <summary>
        /// Because the type is short, a port above 32767 needs a cast that wraps. For example,
        /// (short)40000 yields 40000 − 65536 = −25536.
        /// </summary>
        public short TcpPort
        {
            get { return TcpPortProperty.Get(this); }
            set { TcpPortProperty.Set(this, value); }
        }

        public bool SerialEnable
        {
            get { return SerialEnableProperty.Get(this); }
            set { SerialEnableProperty.Set(this, value); }
        }

        public ushort SerialPort
        {
            get { return SerialPortProperty.Get(this); }
            set { SerialPortProperty.Set(this, value); }
        }

        public SerialPortBaudRates SerialBaudrate
        {
            get { return SerialBaudrateProperty.Get(this); }
            set { SerialBaudrateProperty.Set(this, value); }
        }

        public SerialPortMode SerialMode
        {
            get { return SerialModeProperty.Get(this); }
            set { SerialModeProperty.Set(this, value); }
        }

        /// <summary>
        /// These two wrappers exist on every instance, but their definitions carry only the SSL
        /// key. They match instances created with supportSsl true, including those made by the
        /// parameterless constructor.
        /// </summary>
        public bool SslEnable
        {
            get { return SslEnableProperty.Get(this); }
            set { SslEnableProperty.Set(this, value); }
        }

        public short SslPort
        {
            get { return SslPortProperty.Get(this); }
            set { SslPortProperty.Set(this, value); }
        }
    }
}
