/*
 * Declares the command-line switches the shell accepts and builds the help screen for them. The
 * command-line parser fills the properties from the arguments, and GetUsage reads the parser's
 * last post-parsing state, so it reports errors only after a parse has run.
 */
using System;
using CommandLine;
using CommandLine.Text;
using RALROVO.Core.Extensions;

namespace NetCoreServiceShell
{
    internal class CmdLineOptions : CommandLineOptionsBase
    {
        /// <summary>
        /// Both mode flags default to false; when neither is set and an instance name is given,
        /// Main runs the program as the service itself.
        /// </summary>
        [Option(null, "installService", HelpText = "Install as a net.core service. Arguments  '--instanceName', '--serviceHostFilePath' and '--configFile' must be specified.")]
        public bool InstallService { get; set; } = false;

        [Option(null, "uninstallService", HelpText = "Unistall service. Argument '--instanceName' must be specified.")]
        public bool UninstallService { get; set; } = false;

        [Option(null, "instanceName", HelpText = "Service instance name.")]
        public string ServiceInstanceName { get; set; }

        [Option(null, "configFile", HelpText = "Location of the configuration file.")]
        public string ConfigFile { get; set; }

        [Option(null, "serviceHostFilePath", HelpText = "Location of the net.core service host file.")]
        public string ServiceHostFilePath { get; set; }

        /// <summary>
        /// Any text that does not parse as a ProgramWinService.ServiceHostFileType member falls
        /// back to autodetect in Main.
        /// </summary>
        [Option(null, "serviceHostFileType", HelpText = "Type of the net.core host file. Possibilities: dll, exe, autodetect(default)")]
        public string ServiceHostFileType { get; set; }

        [HelpOption(HelpText = "Display this help screen.")]
        public string GetUsage()
        {
            var help = new HelpText();
            help.AddDashesToOption = true;

            help.Copyright = new CopyrightInfo("NetCoreServiceShell", 2017);
            help.Heading = new HeadingInfo("Windows service shell for net.core service windows usage");
            help.AddOptions(this);

            // Error lines go ahead of the option list, indented by two, only when the last parse
            // recorded errors.
            if (LastPostParsingState.Errors.Count > 0)
            {
                string errorText = help.RenderParsingErrorsText(this, 2);
                if (!string.IsNullOrEmpty(errorText))
                {
                    help.AddPreOptionsLine(Environment.NewLine + "Error(s):");
                    help.AddPreOptionsLine(errorText);
                }
            }

            return help.ToString();
        }
    }
}
