using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Authentication;
using System.ServiceModel;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPointCorePlugins;
using RALROVO.SCADA.Shared.Plugins.Runtime;
using RALROVO.SCADA.Shared.Plugins.MapDomains.Core;
using RALROVO.SCADA.Server.Kernel;
using RALROVO.SCADA.Shared.Transactions;
using RALROVO.SCADA.Server.Plugins;
using RALROVO.SCADA.Server.Transactions;
using RALROVO.SCADA.Server.Data;
using RALROVO.SCADA.Server.Diagnostics;
using RALROVO.SCADA.Server.ScriptExecution;
using RALROVO.Core.Nt;
using RALROVO.SCADA.Server.Runtime;
using RALROVO.SCADA.Server.Audit;
using RALROVO.SCADA.Server.Localization;
using RALROVO.SCADA.Server.Alarms;
using RALROVO.SCADA.Server.Plugins.Implementations.Core;
using System.Net.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RALROVO.Core.Access.Client;
using RALROVO.SCADA.Shared.Server.Configuration;
using RALROVO.SCADA.Server.Calculations;
using RALROVO.SCADA.Server.RemoteAccess;
using RALROVO.Core.Licensing;
using RALROVO.NetCore.SCADA.Shared;
using RALROVO.NetCore.StatServer.Shared;
using RALROVO.NetCore.StructuredStorage.Client.EntityTypeData;
using RALROVO.NetCore.StructuredStorage.Client.Extensions;
using RALROVO.NetCore.StructuredStorage.Client.PluginProxies;
using RALROVO.NetCore.Audit.Shared;
using RALROVO.Core.License;
using RALROVO.NetCore.SCADA.Backend;
using RALROVO.NetCore.SCADA.Backend.Logic;
using RALROVO.NetCore.SCADA.Backend.Properties.Preview;
using RALROVO.NetCore.SCADA.Backend.SDK;
using RALROVO.Core.Extensions;

namespace RALROVO.SCADA.Server.Kernel
{
	/// <summary>
	/// Paths and settings passed in when the kernel starts up.
	/// </summary>
	public struct KernelInitializationParameters
	{
		public string DpPropertyPluginsPath;
		public string DpDataPointCorePluginsPath;
		public string ModulesPath;
		public string InstanceName;
		public bool ConfigFileSpecified;
	}
}
