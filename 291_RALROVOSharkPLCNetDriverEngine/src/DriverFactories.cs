/*
 * Maps integration driver section types to the factory that builds the matching driver.
 * CreateDriver is handed to the channel factories as the callback that turns each driver section
 * into a driver.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
    internal class DriverFactories
    {
        private readonly Dictionary<Type, INetDriverFactory> m_DriverFactories;

        public DriverFactories(IEnumerable<INetDriverFactory> driverFactories)
        {
            m_DriverFactories = new Dictionary<Type, INetDriverFactory>();
            foreach(var driverFactory in driverFactories)
            {
                Add(driverFactory);
            }
        }

        internal void Add(INetDriverFactory driverFactory)
        {
            foreach (var supportedType in driverFactory.SupportedDriverTypes)
            {
                // A later factory that lists the same type replaces the earlier one.
                m_DriverFactories[supportedType] = driverFactory;
            }
        }

        public INetDriver CreateDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)
        {
            // Lookup is by exact runtime type, and the result is null when no factory matches.
            if (m_DriverFactories.TryGetValue(driverSection.GetType(), out var driverFactory))
            {
                return driverFactory.CreateDriver(driverSection, serverSink);
            }
            return null;
        }
    }
}
