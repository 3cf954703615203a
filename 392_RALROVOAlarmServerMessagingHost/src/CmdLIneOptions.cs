/*
 * Declares the command-line switches the host accepts and builds the help screen shown for bad
 * input. The CommandLine library fills the four properties by matching the long option names.
 * GetUsage renders those options together with any parse errors it finds.
 */
namespace RALROVO.AlarmServer.Messaging.Host
{
    using System;
    using System.ServiceProcess;
    using CommandLine;
    using CommandLine.Text;
    using RALROVO.AlarmServer.Messaging.EngineV2;
    using RALROVO.Core.Access.Client;
    using RALROVO.Core.Access.Server;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Install;

    class CmdLineOptions : CommandLineOptionsBase
    {
        [Option(null, "installService", HelpText = "Install as a service. Arguments  '--instanceName' and '--configFile' must be specified.")]
        public bool InstallService { get; set; }

        [Option(null, "uninstallService", HelpText = "Unistall service. Argument '--instanceName' must be specified.")]
        public bool UninstallService { get; set; }

        [Option(null, "instanceName", HelpText = "Service instance name.")]
        public string ServiceInstanceName { get; set; }

        [Option(null, "configFile", HelpText = "Location of the configuration file.")]
        public string ConfigFile { get; set; }

        [HelpOption(HelpText = "Dispaly this help screen.")]
        public string GetUsage()
        {
            var help = new HelpText
            {
                AddDashesToOption = true,
                Copyright = new CopyrightInfo("JalmeDor", 2014),
                Heading = new HeadingInfo("Zalnofen Messaging Host"),

            };

            help.AddOptions(this);

            if (LastPostParsingState.Errors.Count > 0)
            {
                var errors = help.RenderParsingErrorsText(this, 2); // indent with two spaces
                // Rendering can still yield an empty string, so the "Error(s):" heading is added
                // only when there is text to show under it.
                if (!String.IsNullOrEmpty(errors))
                {
                    help.AddPreOptionsLine(Environment.NewLine + "Error(s):");
                    help.AddPreOptionsLine(errors);
                }
            }
            return help.ToString();
        }
    }
}
