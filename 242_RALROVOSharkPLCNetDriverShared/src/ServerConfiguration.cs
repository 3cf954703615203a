/*
 * Holds the server's settings with defaults: listening port 12350, a 60-second timeout, a working
 * directory of /tmp, IPv6 enabled unless NoIPv6 is set, and port monitor settings. It also defines
 * the port monitor record header, which ties a channel ID and a timestamp to a tag.
 */
using System;

namespace RALROVO.SharkPLC.NetDriver.Shared
{
    public struct PortMonitorDefinitionItem
    {
        public uint ChannelId;
        public DateTime Timestamp;
        public PortMonitorTag Tag;

        public PortMonitorDefinitionItem(uint channelId, DateTime timestamp, PortMonitorTag tag)
        {
            ChannelId = channelId;
            Timestamp = timestamp;
            Tag = tag;
        }
    }

    public class PortMonitorConfiguration
    {
        /// <summary>
        /// Defaults to 10,000 entries.
        /// </summary>
        public int MaxQueueLength { get; set; } = 10_000;
    }

    public class ServerConfiguration
    {
        public int Port { get; set; } = 12350;
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public string WorkingDirectory { get; set; } = "/tmp";
        public bool NoIPv6 { get; set; }
        public PortMonitorConfiguration PortMonitor { get; set; } = new PortMonitorConfiguration();
    }
}
