using System;

namespace Microsoft.Extensions.Logging
{
    //
    // Summary:
    //     Represents a type that can create Microsoft.Extensions.Logging.ILogger instances.
    public interface ILoggerProvider : IDisposable
    {
        //
        // Summary:
        //     Creates a new Microsoft.Extensions.Logging.ILogger instance.
        //
        // Parameters:
        //   categoryName:
        //     The category name for messages produced by the logger.
        //
        // Returns:
        //     The instance of Microsoft.Extensions.Logging.ILogger that was created.
        ILogger CreateLogger(string categoryName);
    }
}
