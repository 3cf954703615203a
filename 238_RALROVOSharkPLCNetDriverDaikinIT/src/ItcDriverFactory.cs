using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.NetDriver.DaikinITc
{
    /// <summary>
    /// <see cref="INetDriverFactory"/> implementatie voor het creëren van de Daikin Integration Toolkit Driver.
    /// </summary>
    public class ItcDriverFactory : INetDriverFactory
    {
        /// <summary>
        /// Stored but never passed to ItcDriver, so the driver gets no logger from this factory.
        /// </summary>
        private readonly ILoggerFactory m_LoggerFactory;

        /// <summary>
        /// Creert een nieuwe instantie van <see cref="ItcDriverFactory"/>.
        /// </summary>
        /// <param name="loggerFactory"></param>
        public ItcDriverFactory(ILoggerFactory loggerFactory)
        {
            // No null check is made here.
            m_LoggerFactory = loggerFactory;
        }

        /// <summary>
        /// Lijst met alle <see cref="IntegrationDriverSection"/> typen die ondersteund worden.
        /// </summary>
        public IEnumerable<Type> SupportedDriverTypes => new[]
        {
            typeof(ItcSection)
        };

        /// <summary>
        /// Creeer een nieuwe driver instantie gebaseerd op de meegegeven <see cref="IntegrationDriverSection"/>.
        /// </summary>
        /// <param name="driverSection"></param>
        /// <param name="serverSink"></param>
        /// <returns></returns>
        public INetDriver CreateDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)
        {
            // Only ItcSection yields a driver; any other section, including null, falls to the
            // discard arm and returns null, so callers must check the result. The driver receives
            // the original driverSection, not the typed itcSection.
            return driverSection switch
            {
                ItcSection itcSection => new ItcDriver(driverSection, serverSink),
                _ => null
            };
        }
    }
}
