/*
 * Provider that creates no loggers: CreateLogger always throws NotSupportedException and Dispose
 * does nothing.
 */
using System;

namespace Microsoft.Extensions.Logging
{
    public class LoggerProxyProvider : ILoggerProvider, IDisposable
    {
        public ILogger CreateLogger(string categoryName)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
