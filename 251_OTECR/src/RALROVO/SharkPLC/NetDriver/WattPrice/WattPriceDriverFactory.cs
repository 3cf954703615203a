/*
 * Creates WattPrice drivers: CreateDriver returns a new WattPriceDriver for a
 * WattPriceDriverSection and null for any other section type, and SupportedDriverTypes lists that
 * one section type.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.WattPrice;
using RALROVO.SharkPLC.NetDriver.Shared;

namespace RALROVO.SharkPLC.NetDriver.WattPrice
{
    /// <summary>
    /// Factory for driver type. Creates instances of WattPriceDriver.
    /// </summary>
    public class WattPriceDriverFactory : INetDriverFactory
    {
        /// <summary>
        /// Static, so every factory instance exposes the same single-entry type list.
        /// </summary>
        private static IEnumerable<Type> m_SupportedDriverTypes = new Type[]
        {
            typeof(WattPriceDriverSection)
        };

        /// <summary>
        /// Gets supported driver type list.
        /// </summary>
        public IEnumerable<Type> SupportedDriverTypes => m_SupportedDriverTypes;

        /// <inheritdoc/>
        public INetDriver? CreateDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)
        {
            if (driverSection is WattPriceDriverSection)
            {
                return new WattPriceDriver(driverSection, serverSink);
            }

            // Null tells the caller this factory cannot handle the given section type.
            return null;
        }
    }
}
