/*
 * Defines placeholder protocol and parameter types. Two protocols, one of kind "communication" and
 * one of kind "link", are both named "no protocol", and each lists the other as its single
 * supported co-protocol. Each protocol exposes one static instance through Key. The device, link,
 * data point and group parameter classes return one of those instances as their defining protocol.
 */
using System;
using System.Collections.Generic;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class DummyProtocol : Protocol
    {
       /// <summary>
       /// This is an instance field set on each construction. Reading DummyLinkProtocol.Key here
       /// completes DummyLinkProtocol's static initialization, and that initialization does not
       /// itself need DummyProtocol.Key.
       /// </summary>
       private Protocol[] m_SupportedCoProtocols = new Protocol[] { DummyLinkProtocol.Key };
       public DummyProtocol() {}
       public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols;
       public static readonly Protocol Key = new DummyProtocol(); 

       public override string Kind => "communication";
       public override string Name => "no protocol";

    }

    public class DummyLinkProtocol : Protocol
    {
        private Protocol[] m_SupportedCoProtocols;
        public DummyLinkProtocol () { }
        /// <summary>
        /// The array is built on first read rather than at construction. Initializing
        /// DummyProtocol.Key constructs a DummyProtocol, which forces DummyLinkProtocol.Key to be
        /// created; an eager read inside that constructor would capture DummyProtocol.Key while it
        /// is still null.
        /// </summary>
        public override IEnumerable<Protocol> SupportedCoProtocols => m_SupportedCoProtocols ?? (m_SupportedCoProtocols = new Protocol[] { DummyProtocol.Key });
        public static readonly Protocol Key = new DummyLinkProtocol(); 
                                                                       
        public override string Kind => "link";
        public override string Name => "no protocol";
    }

    public class DummyDeviceParameters : DeviceParameters
    {
        public DummyDeviceParameters() { }

        public override Protocol DefiningProtocol => DummyProtocol.Key;
    }
    /// <summary>
    /// It differs from DummyDeviceParameters only in returning the link protocol instead of the
    /// communication one.
    /// </summary>
    public class DummyDeviceLinkParameters : DeviceParameters
    {
        public DummyDeviceLinkParameters() { }

        public override Protocol DefiningProtocol => DummyLinkProtocol.Key;
    }

    public class DummyDataPointParameters : DataPointParameters
    {
        public DummyDataPointParameters() { }

        public override Protocol DefiningProtocol => DummyProtocol.Key;
    }    

    public class DummyGroupParameters : GroupParameters
    {
        public DummyGroupParameters()
        {
        }

        public override Protocol DefiningProtocol => DummyProtocol.Key;
        /// <summary>
        /// Pairs the group with DummyDataPointParameters, which also reports DummyProtocol.Key as
        /// its defining protocol.
        /// </summary>
        public override Type MatchParameterType => typeof(DummyDataPointParameters);
    }
}
