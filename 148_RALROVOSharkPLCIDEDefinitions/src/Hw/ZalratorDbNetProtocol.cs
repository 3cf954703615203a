/*
 * Declares the ZalraTor DB-Net protocol with a master address and password, device parameters with
 * their own address and password, and group parameters that choose a driver function, WID,
 * variable type and matrix row and column values. Each parameter class reports
 * ZalratorDbNetProtocol.Key as its DefiningProtocol, and MainMenu compares channels against that
 * same Key to offer its import command. Unlike Arion, DB-Net lists both serial line and UDP as
 * co-protocols.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    /// <summary>
    /// Protocol definition for ZalraTor DB-Net, reachable over serial line or UDP.
    /// </summary>
    public class ZalratorDbNetProtocol: Protocol
    {
        /// <summary>
        /// Single shared instance. MainMenu's predicates test a channel's CommunicationProtocol
        /// against it with ==.
        /// </summary>
        public static readonly Protocol Key = new ZalratorDbNetProtocol();

        public override string Kind => "communication";
        public override string Name => "ZalraTor DB-Net";

        /// <summary>
        /// Protocol-level master address byte, defaulting to 31.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorDbNetProtocol))]
        public static readonly PropertyDefinitionBase<byte> MasterAddressProperty =
            PropertyDefinitions.DefineAggregable<byte>(@"Protocol.Zalrator.DbNet.MasterAddress",
                (byte)31);

        /// <summary>
        /// Protocol-level password as a 32-bit unsigned value, default 0. The device class defines
        /// a separate password under its own key, Device.Zalrator.DbNet.Password.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorDbNetProtocol))]
        public static readonly PropertyDefinitionBase<uint> PasswordProperty =
            PropertyDefinitions.DefineAggregable<uint>(@"Protocol.Zalrator.DbNet.Password",
                0);

        /// <summary>
        /// Two co-protocols, serial line then UDP, so a DB-Net channel can run over either link.
        /// </summary>
        private Protocol[] m_SupportedCoProtocols = new Protocol[] { SerialLineLinkProtocol.Key, UdpLinkProtocol.Key };

        public override System.Collections.Generic.IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;
    }

    public class ZalratorDbNetDeviceParameters: DeviceParameters
    {
        public override Protocol DefiningProtocol => ZalratorDbNetProtocol.Key;

        [ItemDefinition, Definition(typeof(ZalratorDbNetDeviceParameters))]
        public static readonly PropertyDefinitionBase<byte> DeviceAddressProperty =
            PropertyDefinitions.DefineAggregable<byte>(@"Device.Zalrator.DbNet.DeviceAddress",
                (byte)0);

        [ItemDefinition, Definition(typeof(ZalratorDbNetDeviceParameters))]
        public static readonly PropertyDefinitionBase<uint> PasswordProperty =
            PropertyDefinitions.DefineAggregable<uint>(@"Device.Zalrator.DbNet.Password",
                0);
    }

    public class ZalratorDbNetGroupParameters: GroupParameters
    {
        public override Protocol DefiningProtocol  => ZalratorDbNetProtocol.Key;
        /// <summary>
        /// Points to ZalratorDbNetDataPointParameters, not to this group class as the Arion group
        /// parameters do.
        /// </summary>
        public override System.Type MatchParameterType => typeof(ZalratorDbNetDataPointParameters);
        
        /// <summary>
        /// The default is the Variable member of ZalratorDbNetFunction from the executable image's
        /// driver namespace, so the IDE property and the driver use the same enum type.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet.ZalratorDbNetFunction> FunctionProperty =
            PropertyDefinitions.DefineSimple<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet.ZalratorDbNetFunction>(@"Group.Zalrator.DbNet.Function",
                RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet.ZalratorDbNetFunction.Variable);

        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<ushort> WIDProperty =
            PropertyDefinitions.DefineSimple<ushort>(@"Group.Zalrator.DbNet.WID",
                (ushort)0);

        /// <summary>
        /// The variable type defaults to Integer from the driver's ZalratorDbnetVariableType enum.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet.ZalratorDbnetVariableType> VariableTypeProperty =
            PropertyDefinitions.DefineSimple<RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet.ZalratorDbnetVariableType>(@"Group.Zalrator.DbNet.VariableType",
                RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.ZalratorDbNet.ZalratorDbnetVariableType.Integer);

        /// <summary>
        /// Matrix column, row and both counts all default to 1, unlike WID, which defaults to 0.
        /// </summary>
        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<ushort> MatrixColumnProperty =
            PropertyDefinitions.DefineSimple<ushort>(@"Group.Zalrator.DbNet.MatrixColumn",
                (ushort)1);

        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<ushort> MatrixRowProperty =
            PropertyDefinitions.DefineSimple<ushort>(@"Group.Zalrator.DbNet.MatrixRow",
                (ushort)1);

        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<ushort> MatrixColumnCountProperty =
            PropertyDefinitions.DefineSimple<ushort>(@"Group.Zalrator.DbNet.MatrixColumnCount",
                (ushort)1);

        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<ushort> MatrixRowCountProperty =
            PropertyDefinitions.DefineSimple<ushort>(@"Group.Zalrator.DbNet.MatrixRowCount",
                (ushort)1);

        [ItemDefinition, Definition(typeof(ZalratorDbNetGroupParameters))]
        public static readonly PropertyDefinitionBase<bool> FakeGroupProperty =
            PropertyDefinitions.DefineSimple<bool>(@"Group.Zalrator.DbNet.FakeGroup",
                false);
    }
}
