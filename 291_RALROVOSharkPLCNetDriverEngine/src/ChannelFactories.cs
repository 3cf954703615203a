/*
 * Maps channel section types to the factory that builds drivers for them, and passes each channel
 * section to its factory. Lookup uses the section's exact runtime type, so a factory registered
 * for a base type does not match a derived section.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class ChannelFactories
    {
        private readonly Dictionary<Type, INetChannelFactory> m_ChannelFactories;

        public ChannelFactories(IEnumerable<INetChannelFactory> channelFactories)
        {
            m_ChannelFactories = new Dictionary<Type, INetChannelFactory>();
            foreach (INetChannelFactory channelFactory in channelFactories)
            {
                Add(channelFactory);
            }
        }

        /// <summary>
        /// Registers the factory under every type it lists; if an earlier factory claimed the same
        /// type, this one replaces it.
        /// </summary>
        internal void Add(INetChannelFactory channelFactory)
        {
            foreach (Type supportedType in channelFactory.SupportedChannelTypes)
            {
                m_ChannelFactories[supportedType] = channelFactory;
            }
        }

        internal IEnumerable<INetDriver> CreateDrivers(
            ChannelSection channelSection, INetServerSink serverSink,
            Func<IntegrationDriverSection, INetServerSink, INetDriver> driverCreator)
        {
            if (m_ChannelFactories.TryGetValue(channelSection.GetType(), out var channelFactory))
            {
                return channelFactory.CreateDrivers(channelSection, serverSink, driverCreator);
            }
            // Null means no factory claims the section's type; CommunicationEngine turns that into
            // an exception.
            return null;
        }
    }
}
