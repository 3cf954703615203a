/*
 * Defines the command-line switches the host accepts and builds the help text shown for a help
 * request or a parse error. The parser fills the four properties, and Program picks install,
 * uninstall, service or console mode from how they combine.
 */
using System;
using CommandLine;
using CommandLine.Text;
using RALROVO.SCADA.Shared;

namespace RALROVO.SCADA.Server.Host
{
        class CmdLineOptions : CommandLineOptionsBase
        {
            /// <summary>
            /// A null short name gives each switch only its long form, which is written with two
            /// dashes because AddDashesToOption is set.
            /// </summary>
            [Option(null, "installService", HelpText = "Install as a service. " +
                "Arguments  '--instanceName' and '--configFile' must be specified.")]
            public bool InstallService { get; set; }

            [Option(null, "uninstallService", HelpText = "Unistall service. Argument '--instanceName' must be specified.")]
            public bool UninstallService { get; set; }

            [Option(null, "instanceName", HelpText = "Service instance name.")]
            public string ServiceInstanceName { get; set; }

            [Option(null, "configFile", HelpText = "Location of the configuration file.")]
            public string ConfigFile { get; set; }

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                var help = new HelpText
                {
                    AddDashesToOption = true,
                    Copyright = new CopyrightInfo("JalmeDor", 2016, 2017, 2018),
                    Heading = new HeadingInfo("Zalnofen SCADA Host"),
                };
                help.AddOptions(this);
                // LastPostParsingState is filled by the parser through the base class, so error
                // lines appear only when GetUsage runs after a failed parse.
                if (LastPostParsingState.Errors.Count > 0)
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
