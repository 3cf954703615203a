/*
 * Charges system allocation points to a controller's hardware resource record for each runtime
 * service that is switched on at deploy time. The task reads the controller and terminal
 * capability tables and the resource record for the deploy target. For the web server (HTTP or
 * HTTPS), TorsaRix and the proxy, it looks up the service's point cost and adds it under the
 * "hwAllocationPointsCount" system resource. Nothing is charged when the controller has no
 * resource record.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Properties;
using System.Threading.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class CheckHwResourcesTask
    {
        public const string CheckHwResourcesTaskId = "RALROVO.SharkPLC.IDE.Definitions.Tasks.CheckHwResourcesTask";

        [Task(CheckHwResourcesTaskId, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage")]
        private static void CheckHwResources(DeployTaskParameters param)
        {
            var ccfParams = ControllerProperties.HwCapabilities.Get(param.Controller);
            // Terminal capabilities are read from the same controller item; the web server cost
            // comes from this table, while the other two costs come from the controller table.
            var ttfParams = TerminalProperties.HwCapabilities.Get(param.Controller);
            var hwResources = ControllerProperties.HwResources.Get(param.Controller);
            if (hwResources != null)
            {
                // Web server
                RuntimePartParameters runtimeParams = ControllerConfigurationProperties.RuntimeProperty.Get(param.Controller);
                // HTTP and HTTPS together charge a single web server cost, not one cost for each.
                if (runtimeParams.HttpServiceEnable || runtimeParams.HttpsServiceEnable)
                {
                    // A capability key that is missing yields 0, so the service then adds zero
                    // points.
                    int webServerPoints = ttfParams.TryGetValue("capabilities.hmi.web.point", 0);
                    hwResources.AddResourceUsage(HwResourceType.SystemResources, "hwAllocationPointsCount", webServerPoints);
                }

                if (RuntimePartParameters.TorsaRixProperty.Get(runtimeParams).Enable)
                {
                    int torsaRixPoints = ccfParams.TryGetValue("capabilities.communication.remote.torsarix.point", 0);
                    // All three services report against the same SystemResources counter name, so
                    // their costs land on one shared figure.
                    hwResources.AddResourceUsage(HwResourceType.SystemResources, "hwAllocationPointsCount", torsaRixPoints);
                }

                if (RuntimePartParameters.ProxyProperty.Get(runtimeParams).Enable)
                {
                    int proxyPoints = ccfParams.TryGetValue("capabilities.communication.remote.alvotixproxy.point", 0);
                    hwResources.AddResourceUsage(HwResourceType.SystemResources, "hwAllocationPointsCount", proxyPoints);
                }
            }
        }
    }
}
