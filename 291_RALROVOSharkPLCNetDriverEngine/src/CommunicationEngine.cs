/*
 * Builds the network drivers described by an executable image and routes read and write group
 * requests to them by channel id. At construction, each channel section in the image goes to
 * ChannelFactories, with DriverFactories.CreateDriver as the driver creator. Every driver returned
 * is stored under its ChannelId. A request for an unknown channel id gets a ChannelIdInvalid error
 * frame rather than an exception.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;
using Task = System.Threading.Tasks.Task;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class CommunicationEngine
    {
        private readonly Dictionary<uint, INetDriver> m_Drivers;
        private          bool                         m_CommissioningMode;

        public CommunicationEngine(SharkExecutableImage img, bool commissioningMode, INetServerSink serverSink, ChannelFactories channelFactory, DriverFactories driverFactory)
        {
            m_Drivers = new Dictionary<uint, INetDriver>();
            Initialize(img, serverSink, channelFactory, driverFactory);
            m_CommissioningMode = commissioningMode;
        }

        private void Initialize(SharkExecutableImage img, INetServerSink serverSink, ChannelFactories channelFactory, DriverFactories driverFactory)
        {
            // A missing image, communications section or channel list throws ArgumentNullException
            // before any driver is created.
            if (img == null)
            {
                throw new ArgumentNullException(nameof(img));
            }
            if (img.IntegrationPartitionCommunications == null)
            {
                throw new ArgumentNullException(nameof(img.IntegrationPartitionCommunications));
            }
            if (img.IntegrationPartitionCommunications.Channels == null)
            {
                throw new ArgumentNullException(nameof(img.IntegrationPartitionCommunications.Channels));
            }
            m_Drivers.Clear();
            foreach (var channel in img.IntegrationPartitionCommunications.Channels)
            {
                var netDrivers = channelFactory.CreateDrivers(channel, serverSink, driverFactory.CreateDriver);
                // Null means no channel factory claims this section's type, and the whole
                // construction fails rather than skipping the channel.
                if (netDrivers == null)
                {
                    throw new ArgumentNullException(nameof(netDrivers), $"Invalid channel configuration: {channel}");
                }
                foreach (var netDriver in netDrivers)
                {
                    // Drivers with the same ChannelId overwrite each other, and the last one
                    // created wins.
                    m_Drivers[netDriver.ChannelId] = netDriver;
                }
            }
        }

        internal ValueTask<CommunicationFrame> ReadGroup(uint channelId, uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer)
        {
            if (m_Drivers.TryGetValue(channelId, out var driver))
            {
                return driver.ReadGroup(deviceId, groupId, protocolVersion, buffer);
            }
            // The error frame is built in the caller's buffer and tagged with the ReadData
            // function; WriteGroup below does the same with WriteData.
            return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.ReadData, ErrorCode.ChannelIdInvalid, buffer));
        }

        internal ValueTask<CommunicationFrame> WriteGroup(uint channelId, uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset)
        {
            if (m_Drivers.TryGetValue(channelId, out var driver))
            {
                return driver.WriteGroup(deviceId, groupId, protocolVersion, buffer, valueOffset);
            }
            return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.WriteData, ErrorCode.ChannelIdInvalid, buffer));
        }

        internal async ValueTask Stop()
        {
            // Stops all drivers concurrently and completes once every one has finished; a failure
            // in any of them is rethrown from this await.
            await Task.WhenAll(m_Drivers.Values.Select(d => d.Stop()));
        }
    }
}
