using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Xunit.Abstractions;

namespace RALROVO.Core.Logging
{
    // A logging provider that logs in tests output
    // a TestLogger instance is created for entire category
    public class XUnitLoggerProvider : LoggerProviderBase
    {
        private ITestOutputHelper m_Output;

        /// <summary>
        /// With a null config section, the levels come only from the overrides below, which enable
        /// every level and no scopes.
        /// </summary>
        public XUnitLoggerProvider(ITestOutputHelper output) : base(null, minLevelBufferSize: 40)
        {
            m_Output = output;
        }        

        // every TestLogger writes to the same test output
        protected override ILogger CreateLoggerImplementation(int categoryId)
        {
            return new TestLogger(categoryId, this, m_Output);
        }

        // all levels are enabled in tests
        public override bool IsLevelEnabled(int categoryId, LogLevel logLevel)
        {
            return true;
        }

        public override bool IsScopeEnabled(int categoryId)
        {
            return false;
        }

        // no log record header is used in tests output
        public override StringBuilder BuildLogLineHeader(int categoryId, LogLevel logLevel, EventId eventId)
        {
            // Returns null because TestLogger never asks for a header. The header formatting in
            // FileLogger is not used here.
            return null;
        }
    }
}
