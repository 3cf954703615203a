/*
 * Declares the switches the host accepts and builds the help text that Program prints when parsing
 * fails or when install or uninstall lack an instance name. The parser fills an instance of this
 * class, and GetUsage reads the parse errors it recorded.
 */
using CommandLine;
using CommandLine.Text;
using System;
using System.Security.Authentication;

namespace RALROVO.Domain2.Domain1Bridge.Host
{
	class CmdLineOptions : CommandLineOptionsBase
	{
		[CommandLine.Option(null, "installService", HelpText="Install as a service. Arguments  '--instanceName' and '--configFile' must be specified.")]
		public bool InstallService { get; set; }

		[CommandLine.Option(null, "uninstallService", HelpText = "Unistall service. Argument '--instanceName' must be specified.")]
		public bool UninstallService { get; set; }

		[CommandLine.Option(null, "instanceName", HelpText="Service instance name.")]
		public string ServiceInstanceName { get; set; }

		[CommandLine.Option(null, "configFile", HelpText="Location of the configuration file.")]
		public string ConfigFile { get; set; }

		[CommandLine.HelpOption(HelpText="Dispaly this help screen.")]
		public string GetUsage()
		{
			var help = new HelpText();
			help.AddDashesToOption = true;
			help.Copyright = new CopyrightInfo("JalmeDor", 2016);
			help.Heading = new HeadingInfo("JalmeDor Domain Server Bridge to Domain Server 2");
			help.AddOptions(this);

			// Error details come from the state the parser recorded during ParseArguments. If no
			// errors were recorded, the text holds only the heading and the option list.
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
