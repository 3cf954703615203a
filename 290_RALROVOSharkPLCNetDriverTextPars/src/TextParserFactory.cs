/*
 * Builds text parser drivers from driver sections: a WebTextParserSection yields a WebTextParser
 * and a LocalTextParserSection a LocalTextParser, each given the same section and server sink.
 */
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.TextParser;
using RALROVO.SharkPLC.NetDriver.Shared;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.SharkPLC.NetDriver.TextParser
{
    public class TextParserFactory : INetDriverFactory
    {
        private readonly ILoggerFactory m_LoggerFactory;

        public TextParserFactory(ILoggerFactory loggerFactory)
        {
            m_LoggerFactory = loggerFactory;
        }

        /// <summary>
        /// A new array on every access, listing the two section types CreateDriver handles.
        /// </summary>
        public IEnumerable<Type> SupportedDriverTypes => new[] {
            typeof(WebTextParserSection),
            typeof(LocalTextParserSection)
        };

        public INetDriver CreateDriver(IntegrationDriverSection driverSection, INetServerSink serverSink)
        {
            // Matched by runtime section type; any other section gives null rather than an
            // exception.
            return driverSection switch
            {
                WebTextParserSection   => new WebTextParser(driverSection, serverSink),
                LocalTextParserSection => new LocalTextParser(driverSection, serverSink),
                _                      => null
            };
        }
    }
}
