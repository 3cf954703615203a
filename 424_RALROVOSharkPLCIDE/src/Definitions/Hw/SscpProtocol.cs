/*
 * Models the SSCP communication protocol in the IDE's hardware definitions. It publishes two
 * telegram timing properties through the property-definition system and accepts every library data
 * type. It allows the serial line and TCP link protocols as co-protocols. When paired with the TCP
 * link, a lazily built initializer fills the device link parameters with a loopback address and a
 * port.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Nt;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class SscpProtocol : Protocol
    {
        /// <summary>
        /// Reuses the generic max-telegram-duration definition but gives SSCP its own default of 10
        /// seconds.
        /// </summary>
        [ItemDefinition, Definition(typeof(SscpProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan>
            MaxTelegramDurationProperty = PropertyDefinitions.OverrideAggregable(
                GenericProtocolProperties.MaxTelegramDurationProperty,
                 TimeSpan.FromSeconds(10), (Func<object, TimeSpan>)null);

        /// <summary>
        /// Unlike the duration, this is the generic definition object itself, so it keeps the
        /// generic default.
        /// </summary>
        [ItemDefinition, Definition(typeof(SscpProtocol))]
        public static readonly PropertyDefinitionBase<TimeSpan>
            PauseBetweenTelegramsProperty = GenericProtocolProperties.PauseBetweenTelegramsProperty;


        /// <summary>
        /// Values are stored per instance through the static property definitions rather than in
        /// backing fields.
        /// </summary>
        public TimeSpan MaxTelegramDuration
        {
            get { return MaxTelegramDurationProperty.Get(this); }
            set { MaxTelegramDurationProperty.Set(this, value); }
        }
        public TimeSpan PauseBetweenTelegrams
        {
            get { return PauseBetweenTelegramsProperty.Get(this); }
            set { PauseBetweenTelegramsProperty.Set(this, value); }
        }

        public override string Kind => "communication";
        public override string Name => "SSCP";

        /// <summary>
        /// Accepts any library element without inspecting it.
        /// </summary>
        public override bool IsSupportedDataType(LibraryElement type)
        {
            return true;
        }

        public override IEnumerable<Protocol> SupportedCoProtocols
        {
            get { return m_SupportedCoProtocols; }
        }

        /// <summary>
        /// The only link protocols SSCP can run over, referenced through their shared Key
        /// instances.
        /// </summary>
        Protocol[] m_SupportedCoProtocols = {
                                                SerialLineLinkProtocol.Key,
                                                TcpLinkProtocol.Key
                                            };


        protected override IEnumerable<ProtocolParametersInitializer> ParametersInitializator
        {
            get
            {
                // Built on first access and then reused, so the same list is returned on every
                // later read.
                if (m_ParametersInitializator == null)
                {
                    m_ParametersInitializator = new List<ProtocolParametersInitializer>()
                    {
                        new ProtocolParametersInitializer ()
                        { 
                            Protocol = TcpLinkProtocol.Key,
                            Initializer = (dp, prop) => 
                                { 
                                    if (prop.Equals(DeviceProperties.DeviceLinkParameters))    
                                    {
                                        DeviceTcpLinkParameters.DeviceIpAddressProperty.Set(dp, "127.0.0.1");
                                        DeviceTcpLinkParameters.DevicePortProperty.Set(dp, 12346u);
                                    }
                                }
                        }
                    };
                }       
                return m_ParametersInitializator;
            }
        }

        List<ProtocolParametersInitializer> m_ParametersInitializator;
        
        /// <summary>
        /// Single shared instance that other protocols reference, as this class does with the link
        /// protocols' keys.
        /// </summary>
        public static readonly Protocol Key = new SscpProtocol();
    }
}
