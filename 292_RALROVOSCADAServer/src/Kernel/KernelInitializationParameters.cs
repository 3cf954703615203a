/*
 * Carries the settings handed to kernel initialization: paths for data point property plugins,
 * data point core plugins and modules, the instance name, and whether a configuration file was
 * specified. As a struct, its fields default to null strings and false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Authentication;
using System.ServiceModel;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Server.Data;
using RALROVO.Core.Nt;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Server.Alarms;
using System.Net.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Server.RemoteAccess;
using RALROVO.Core.Licensing;
using RALROVO.Core.License;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Server.Kernel
{
	public struct KernelInitializationParameters
	{
		public string DpPropertyPluginsPath;
		public string DpDataPointCorePluginsPath;
		public string ModulesPath;
		public string InstanceName;
		public bool ConfigFileSpecified;
	}
}
