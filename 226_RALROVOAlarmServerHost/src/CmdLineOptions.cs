/*
 * Declares the command-line switches the host accepts, which the CommandLine parser binds to these
 * properties, and builds the help screen shown when a switch combination is incomplete or parsing
 * fails.
 */
using System;
using CommandLine;
using CommandLine.Text;

namespace RALROVO.AlarmServer.Host
{
    /// <summary>
    /// Inherits LastPostParsingState from the base class, and GetUsage reads it to decide whether
    /// to add parse errors to the help text.
    /// </summary>
    class CmdLineOptions : CommandLineOptionsBase
    {
        [Option(null, "installService", HelpText = "Install as a service. Arguments  '--instanceName' and '--configFile' must be specified.")]
        public bool InstallService { get; set; }

        [Option(null, "uninstallService", HelpText = "Unistall service. Argument '--instanceName' must be specified.")]
        public bool UninstallService { get; set; }

        [Option( null, "instanceName", HelpText="Service instance name.")]
        public string ServiceInstanceName { get; set; }

        [Option( null, "configFile", HelpText = "Location of the configuration file.")]
        public string ConfigFile { get; set; }

        [HelpOption(HelpText = "Dispaly this help screen.")]
        public string GetUsage()
        {
            var help = new HelpText();
            help.AddDashesToOption = true;
            help.Copyright = new CopyrightInfo("JalmeDor", 2013);
            help.Heading = new HeadingInfo("Zalnofen Alarm Server Host");
            
            help.AddOptions(this);

            // Errors are rendered only when the last parse recorded any, and the rendered text may
            // still come back empty, which is why it is checked a second time.
            if (LastPostParsingState.Errors.Count > 0)
            {
                var errors = help.RenderParsingErrorsText(this, 2); // indent with two spaces

                if (!string.IsNullOrEmpty(errors))
                {
                    help.AddPreOptionsLine(Environment.NewLine + "Error(s):");
                    help.AddPreOptionsLine(errors);
                }
            }

            return help;
        }
    }
}
