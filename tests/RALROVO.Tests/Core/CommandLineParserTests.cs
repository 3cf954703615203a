/*
 * Runs the command-line parser against an options class that has a flag, a string option and a
 * help method. A valid argument list fills the properties and returns true. --help writes the
 * usage text to the supplied writer and returns false. Unknown options and options missing their
 * value are counted in LastPostParsingState and rendered into the same writer.
 */
using System.IO;
using CommandLine;
using CommandLine.Text;
using Xunit;

namespace RALROVO.Tests.Core
{
    // Options shaped like the server hosts' CmdLineOptions.
    public class HostOptions : CommandLineOptionsBase
    {
        [Option(null, "installService", HelpText = "Install as a service.")]
        public bool InstallService { get; set; }

        [Option(null, "configFile", HelpText = "Location of the configuration file.")]
        public string ConfigFile { get; set; }

        /// <summary>
        /// The parser calls this for --help or after a failed parse. Parse errors are placed above
        /// the option list only when the last parse recorded some, so a plain --help shows just the
        /// heading and options.
        /// </summary>
        [HelpOption(HelpText = "Display this help screen.")]
        public string GetUsage()
        {
            var help = new HelpText { AddDashesToOption = true, Heading = new HeadingInfo("Test Host"), Copyright = new CopyrightInfo("JalmeDor", 2016) };
            help.AddOptions(this);
            if (LastPostParsingState.Errors.Count > 0)
                help.AddPreOptionsLine(help.RenderParsingErrorsText(this, 2));
            return help;
        }
    }

    public class CommandLineParserTests
    {
        [Fact]
        public void Options_are_filled()
        {
            var options = new HostOptions();
            // The third argument receives any help or error text. A StringWriter keeps it off the
            // console so the tests can inspect it.
            Assert.True(new CommandLineParser().ParseArguments(new[] { "--installService", "--configFile", "c.config" }, options, new StringWriter()));
            Assert.True(options.InstallService);
            Assert.Equal("c.config", options.ConfigFile);
        }

        [Fact]
        public void Help_is_written_and_parse_fails()
        {
            var help = new StringWriter();
            Assert.False(new CommandLineParser().ParseArguments(new[] { "--help" }, new HostOptions(), help));
            Assert.Contains("Test Host", help.ToString());
            Assert.Contains("--configFile", help.ToString());
        }

        [Fact]
        public void Bad_argument_is_reported()
        {
            var options = new HostOptions();
            var help = new StringWriter();
            // Two errors are expected: --bogus is unknown, and --configFile is the last argument,
            // so it has no value to take.
            Assert.False(new CommandLineParser().ParseArguments(new[] { "--bogus", "--configFile" }, options, help));
            Assert.Equal(2, options.LastPostParsingState.Errors.Count);
            Assert.Contains("--bogus option is unknown", help.ToString());
            Assert.Contains("--configFile option has a missing or bad value", help.ToString());
        }
    }
}
