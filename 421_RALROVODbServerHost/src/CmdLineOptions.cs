/*
 * Declares the switches the CommandLine parser fills in from Main's arguments, and builds the help
 * screen shown on bad input. Program reads the four properties after ParseArguments succeeds. It
 * calls GetUsage itself when install or uninstall lacks an instance name, or when handling the
 * arguments throws.
 */
using System;

namespace RALROVO.Db.Server.Host
{
    using CommandLine;
    using CommandLine.Text;
    
    class CmdLineOptions : CommandLineOptionsBase
    {
        [Option(null, "installService", HelpText = "Install as a service. Arguments  '--instanceName' and '--configFile' must be specified.")]
        public bool InstallService { get; set; }

        [Option(null, "uninstallService", HelpText = "Uninstall service. Argument '--instanceName' must be specified.")]
        public bool UninstallService { get; set; }

        [Option(null, "instanceName", HelpText = "Service instance name.")]
        public string ServiceInstanceName { get; set; }

        [Option(null, "configFile", HelpText = "Location of the configuration file.")]
        public string ConfigFile { get; set; }

        [HelpOption(HelpText = "Display this help screen.")]
        public string GetUsage()
        {
            var help = new HelpText();
            help.AddDashesToOption = true;
            help.Copyright = new CopyrightInfo("JalmeDor", -6);
            help.Heading = new HeadingInfo("Zalnofen DB Host");

            help.AddOptions(this);

            // Error lines are added above the option list only when the last parse recorded
            // errors; with none, the help is just the heading and the options.
            if (this.LastPostParsingState.Errors.Count > 0)
            {
                var errors = help.RenderParsingErrorsText(this, 2); // indent with two spaces
                if (!string.IsNullOrEmpty(errors))
                {
                    help.AddPreOptionsLine(Environment.NewLine + "Error(s):");
                    help.AddPreOptionsLine(errors);
                }
            }
            return help.ToString();
        }
    }   
}
