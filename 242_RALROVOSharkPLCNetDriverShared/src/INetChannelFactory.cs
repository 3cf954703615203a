/*
 * Contract for a factory that turns a channel section into drivers. It receives the server sink
 * and a callback that builds a driver from an integration driver section and a sink.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public interface INetChannelFactory
    {
        IEnumerable<Type> SupportedChannelTypes { get; }

        IEnumerable<INetDriver> CreateDrivers(ChannelSection channelSection, INetServerSink serverSink, Func<IntegrationDriverSection, INetServerSink, INetDriver> driverCreator);
    }
}
