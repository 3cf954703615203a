/*
 * Console host of the net-driver server. Main builds the configuration, creates a console logger
 * factory from its Logging section, and hands both to CreateServer. CreateServer wires the server
 * with a fixed set of section creators, channel factories and driver factories. After starting the
 * server, the main thread blocks on one shared event that Ctrl+C or end of standard input can set,
 * then stops the server before the logger factory is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.BasicChannels;
using RALROVO.SharkPLC.NetDriver.Engine;
using RALROVO.SharkPLC.NetDriver.Shared;
using RALROVO.SharkPLC.NetDriver.SollaRix;

namespace RALROVO.SharkPLC.NetDriver.Host
{
    /// <summary>
    /// Creates the net-driver server with its configuration (netdriver.json in the working
    /// directory, then the command line), console logging, an HTTP client factory and the serial
    /// port map, and runs it until Ctrl+C or end of input.
    /// </summary>
    public static class Program
    {
        public static ServerImplementation CreateServer(IConfiguration configuration, ILoggerFactory loggerFactory)
        {
            // A separate service collection exists only to obtain the default IHttpClientFactory
            // registered by AddHttpClient.
            var httpClientFactory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
            // Adding a driver means extending both arrays: a section creator in the
            // ExecutableImage list and a matching driver factory in the last list.
            return new ServerImplementation(configuration, loggerFactory, httpClientFactory,
                new SerialPortMapImplementation(loggerFactory),
                new ISectionCreator[] {
                    new RALROVO.SharkPLC.ExecutableImage.Net.SollaRix.SollaRixDriverSectionCreator(loggerFactory),
                    new RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.DaikinItcDriverSectionCreator(loggerFactory),
                    new RALROVO.SharkPLC.ExecutableImage.Net.TextParser.TextParserDriverSectionCreator(loggerFactory),
                    new RALROVO.SharkPLC.ExecutableImage.Net.WattPrice.WattPriceDriverSectionCreator(loggerFactory) },
                new INetChannelFactory[] { new BasicNetChannelFactory(loggerFactory), new FileChannelFactory(loggerFactory) },
                new INetDriverFactory[] { new SollaRixDriverFactory(), new RALROVO.SharkPLC.NetDriver.DaikinITc.ItcDriverFactory(loggerFactory),
                    new RALROVO.SharkPLC.NetDriver.TextParser.TextParserFactory(loggerFactory),
                    new RALROVO.SharkPLC.NetDriver.WattPrice.WattPriceDriverFactory() });
        }

        public static int Main(string[] args)
        {
            // Later sources win, so --Logging:LogLevel:Default=Debug on the command line overrides
            // the same key in netdriver.json. A missing file is accepted because it is optional.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("netdriver.json", optional: true)
                .AddCommandLine(args)
                .Build();
            using (var loggerFactory = LoggerFactory.Create(b => b.AddConfiguration(configuration.GetSection("Logging")).AddConsole()))
            {
                var server = CreateServer(configuration, loggerFactory);
                var stop = new ManualResetEventSlim();
                // Setting Cancel stops Ctrl+C from ending the process, so control still reaches
                // server.Stop below.
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                server.Start().Wait();
                Console.WriteLine("Net-driver server running; Ctrl+C or end of input stops it.");
                // ReadLine returns null when stdin closes or is redirected from a finished file.
                // The thread is a background thread, so it never keeps the process alive after
                // Main returns.
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
                stop.Wait();
                // Stop runs inside the using block, so the logger factory is still alive while the
                // server shuts down.
                server.Stop().Wait();
            }
            return 0;
        }
    }
}
