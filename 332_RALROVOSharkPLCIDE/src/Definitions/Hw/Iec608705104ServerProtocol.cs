/*
 * Describes the IEC 60870-5-104 server protocol to the solution model: its kind and display name,
 * the TCP link it runs over, and its protocol-wide timing and buffer settings. The single instance
 * Key is what the data point, device and menu code refer to. When a device on this protocol is set
 * up with the TCP link co-protocol, the parameter initializer fills its link parameters with a
 * local address and the usual 104 port.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Solution;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Iec60870;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class Iec608705104ServerProtocol :
        SolutionModel.Protocol
    {

        public override string Kind => "servercommunication";
        public override string Name => "IEC 60870-5-104";

        /// <summary>
        /// Only TCP links are offered as co-protocols, and the array behind this is built per
        /// instance.
        /// </summary>
        public override IEnumerable<SolutionModel.Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

        /// <summary>
        /// Adds no rule of its own, because the override only passes the type on to the base check.
        /// </summary>
        public override bool IsSupportedDataType(LibraryElement type)
        {
            return base.IsSupportedDataType(type);
        }

        protected override IEnumerable<SolutionModel.ProtocolParametersInitializer> ParametersInitializator =>
            m_ParametersInitializator;

        private SolutionModel.Protocol[] m_SupportedCoProtocols = new[] { TcpLinkProtocol.Key };

        /// <summary>
        /// The lambda receives dp, the item being initialized, and prop, the property being set up.
        /// It acts only for the TCP link co-protocol.
        /// </summary>
        private SolutionModel.ProtocolParametersInitializer[] m_ParametersInitializator = new[]
        {
            new SolutionModel.ProtocolParametersInitializer()
            {
                Protocol = TcpLinkProtocol.Key,
                Initializer = (dp, prop) =>
                {
                    // The link protocol property itself gets no defaults here, so it is skipped.
                    if (prop.Equals(SolutionModel.ChannelProperties.LinkProtocol))
                    {
                        return;
                    }

                    if (prop.Equals(SolutionModel.DeviceProperties.DeviceLinkParameters))
                    {
                        DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(dp, "127.0.0.1");
                        DeviceTcpLinkParameters.DevicePortProperty.Set(dp, 2404u);
                    }
                }
            },
        };

        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<byte> ConfirmMessageProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.ConfirmMessage", (byte)12);

        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<ushort> SendBufferLengthProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.SendBufferLength", (ushort)12);
        /// <summary>
        /// The timing settings default to a 20 s keep-alive period, a 30 s communication timeout, a
        /// 10 s acknowledge timeout and a 10 s update period.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> KeepAlivePeriodProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.KeepAlivePeriod",
                TimeSpan.FromSeconds(20));

        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> CommunicationTimeoutProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.CommTimeout",
                TimeSpan.FromSeconds(30));

        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> AcknowledgeTimeoutProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.AcknowledgeTimeout",
                TimeSpan.FromSeconds(10));

        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> UpdatePeriodProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.UpdatePeriod", TimeSpan.FromSeconds(10));

        /// <summary>
        /// The short and long pulse intervals default to 1 s and 5 s.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> ShortPulseInvervalProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.ShortPulse",
                TimeSpan.FromSeconds(1));

        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan> LongPulseIntervalProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.LongPulse",
                TimeSpan.FromSeconds(5));

        [ItemDefinition]
        [Definition(typeof(Iec608705104ServerProtocol))]
        public static readonly PropertyDefinitionBase<bool> SetTimeIsLocalProperty =
            PropertyDefinitions.DefineSimple("Protocol.Iec60870.5.104.Server.SetTimeIsLocal", false);

        /// <summary>
        /// Declared after the property definitions, so in static initialization order those fields
        /// are already set when this instance is constructed. The data point and device classes
        /// return this object, and the menu predicate compares channels against it with ==.
        /// </summary>
        public static readonly SolutionModel.Protocol Key = new Iec608705104ServerProtocol();
    }
}
