/*
 * Defines the services the server gives to drivers: a logger factory, an HTTP client factory, a
 * port monitor sink, the serial port map and a UTC clock. The port monitor sink is its own
 * interface, which INetDriverServer also extends.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Logging;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public interface IPortMonitorDriverAccess
    {
        /// <summary>
        /// The record header (channel, timestamp, tag) is passed separately from the raw bytes it
        /// describes.
        /// </summary>
        void AddDataToPortMonitor(PortMonitorDefinitionItem portMonitorItem, in ReadOnlySpan<byte> data);
    }

    public interface INetServerSink
    {
        ILoggerFactory LoggerFactory { get; }
        IHttpClientFactory HttpClientFactory { get; }

        IPortMonitorDriverAccess PortMonitorDriverAccess { get; }

        ISerialPortMap SerialPortMap { get; }

        DateTime UtcNow { get; }
    }
}
