/*
 * Contract for a factory that lists the driver types it supports and builds one driver from an
 * integration driver section and the server sink.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public interface INetDriverFactory
    {
        IEnumerable<Type> SupportedDriverTypes { get; }
        INetDriver CreateDriver(IntegrationDriverSection driverSection, INetServerSink serverSink);
    }
}
