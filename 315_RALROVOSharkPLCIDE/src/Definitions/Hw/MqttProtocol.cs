/*
 * Describes MQTT as a communication protocol: its kind and display name, one shared instance in
 * Key, telegram timing properties, and the link it runs over. The maximum telegram duration
 * overrides the generic default with 4 seconds, while the commissioning duration and the pause
 * between telegrams reuse the generic definitions unchanged. TCP link is the only supported
 * co-protocol. The single initializer for it seeds the TCP settings when a device link is created.
 * Only elementary data types are accepted.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Processors;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class MqttProtocol : Protocol
    {
        public override string Kind => "communication";

        public override string Name => "MQTT";
        
        /// <summary>
        /// This is the instance that MqttDeviceParameters and MqttGroupParameters return from
        /// DefiningProtocol.
        /// </summary>
        public static readonly Protocol Key = new MqttProtocol();
        
        /// <summary>
        /// OverrideSimple keeps the generic property's identity but gives MQTT a 4-second default
        /// instead.
        /// </summary>
        [Definition(typeof(MqttProtocol))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> MaxTelegramDurationProperty = PropertyDefinitions.OverrideSimple(
            GenericProtocolProperties.MaxTelegramDurationProperty,
            TimeSpan.FromSeconds(4), null);
        
        [Definition(typeof(MqttProtocol))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> MaxTelegramDurationCommissioningProperty = GenericProtocolProperties.MaxTelegramDurationCommissioningProperty;
        
        [Definition(typeof(MqttProtocol))]
        [ItemDefinition]
        public static readonly PropertyDefinitionBase<TimeSpan> PauseBetweenTelegramsProperty = GenericProtocolProperties.PauseBetweenTelegramsProperty;

        /// <summary>
        /// The array is static, so every MqttProtocol shares the same one-element list.
        /// </summary>
        private static readonly Protocol[] m_SupportedCoProtocols = [TcpLinkProtocol.Key];

        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;

        /// <summary>
        /// Yields exactly one entry, which pairs TcpLinkProtocol.Key with
        /// InitializeMqttTcpParameters.
        /// </summary>
        protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
        {
            get
            {
                yield return new ProtocolParametersInitializer
                {
                    Protocol = TcpLinkProtocol.Key, 
                    Initializer = InitializeMqttTcpParameters 
                };                
            }
        }

        /// <summary>
        /// Acts only when linkProperty is the very DeviceLinkParameters definition, compared by
        /// reference; for any other link property the target is left unchanged.
        /// </summary>
        private void InitializeMqttTcpParameters(object target, PropertyDefinitionBase linkProperty)
        {
            if (ReferenceEquals(linkProperty, DeviceProperties.DeviceLinkParameters))
            {
                DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(target, "192.168.1.1");
                // 1883 is the standard MQTT port without TLS, which fits with SSL being off. The u
                // suffix makes the literal an unsigned integer.
                DeviceTcpLinkParameters.DevicePortProperty.Set(target, 1883u);
                DeviceTcpLinkParameters.UseSslProperty.Set(target, false);
                DeviceTcpLinkParameters.ValidateCertificateProperty.Set(target, false);
            }
        }

        /// <summary>
        /// Any LibraryElement that is not an ElementaryType, such as a derived or structured type,
        /// is rejected.
        /// </summary>
        public override bool IsSupportedDataType(LibraryElement type)
            => type is ElementaryType;
    }
}
