/*
 * Turns configuration sections into Hauser network drivers: the host reads SupportedDriverTypes to
 * see which section types apply, then passes a section and server sink to CreateDriver.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.Hauser.Communications.Drivers.Client.Hauser;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.Hauser
{
    public class HauserDriverFactory : INetDriverFactory
    {
        private readonly ILoggerFactory m_LoggerFactory;

        public HauserDriverFactory(ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
        }

        public IEnumerable<Type> SupportedDriverTypes
        {
            get { return new[] { typeof(HauserSection) }; }
        }

        public INetDriver CreateDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)

        {
            // Only a HauserSection yields a driver; a null or any other section falls to the
            // discard arm, so the caller gets null back.
            var driver = driverSection switch
            {
                HauserSection _ => new HauserDriver(driverSection, serverSink),
                _ => null
            };

            return driver;
        }
    }
}
