/*
 * Builds one net driver for a file channel configuration section. CreateDrivers passes only
 * FileChannelSection instances to a helper that asks the caller's driverCreator for a driver,
 * throws if it gets null, binds a new FileChannel to the driver and returns it as a one-element
 * sequence.
 */
using System;
using System.Collections.Generic;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications.Channels;
using RALROVO.SharkPLC.NetDriver.Shared;
using RALROVO.SharkPLC.NetDriver.TextParser;
using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.BasicChannels;

public class FileChannelFactory : INetChannelFactory
{
    private readonly ILoggerFactory m_LoggerFactory;

    public IEnumerable<Type> SupportedChannelTypes => new[] { typeof(FileChannelSection) };

    public FileChannelFactory(ILoggerFactory loggerFactory)
    {
        m_LoggerFactory = loggerFactory;
    }
    
    /// <summary>
    /// Create net drivers based on the configuration implemented for test data simulation by using <see cref="FileChannel"/>.
    /// </summary>
    public IEnumerable<INetDriver>? CreateDrivers(ChannelSection channelSection, INetServerSink serverSink, Func<IntegrationDriverSection?, INetServerSink, INetDriver> driverCreator)
    {
        if (channelSection is FileChannelSection fileChannelSection)
            return CreateFromFileChannelSection(fileChannelSection, serverSink, driverCreator);

        // Null, not an empty sequence, tells the caller this factory does not handle the section.
        return null;
    }

    private IEnumerable<INetDriver> CreateFromFileChannelSection(
        FileChannelSection fileChannelSection,
        INetServerSink serverSink,
        Func<IntegrationDriverSection?, INetServerSink, INetDriver> driverCreator)
    {
        // A DriverSection that is not an IntegrationDriverSection reaches driverCreator as null.
        INetDriver driver = driverCreator(fileChannelSection.DriverSection as IntegrationDriverSection, serverSink);

        if (driver == null)
        {
            throw new ArgumentNullException(nameof(driver), $"Invalid driver configuration: {fileChannelSection.DriverSection}");
        }
        INetChannel netChannel = new FileChannel(fileChannelSection.ChannelId, fileChannelSection.ChannelId);
        // The driver is bound to its channel before the caller receives it.
        driver.SetChannel(netChannel);
        return new[] { driver };
    }
}
