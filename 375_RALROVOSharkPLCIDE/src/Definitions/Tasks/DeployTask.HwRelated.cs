/*
 * Sets up controller network endpoints during deploy. One task builds the controller's unique
 * hardware ID from its name and hex hardware identifier and marks itself successful. The endpoint
 * task skips its work if the run already has errors. Otherwise it collects every controller from
 * the global lookup on the UI context. For each controller with a static address, it registers an
 * "hwconfig" endpoint that uses the SSL port if SSL is enabled, or else the TCP port.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ImageParser.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DeployTaskControllerEndpoint
    {
        static DefinitionManager m_DefMan = DefinitionManager.Current;

        /// <summary>
        /// Computes the same unique ID as Deploy.DeployInitialize but also marks the task instance
        /// successful.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployControllerTask", 20)]
        static void DeployInitialize(DeployTaskParameters param)
        {
            long id = ControllerProperties_Configuration.HwIdentifier.Get(param.Controller);

            param.RealHwControllerUniqueId = String.Format("{0}_{1:X8}",
                 ItemProperties.NameProperty.Get(param.Controller),
                 id);

           TaskInstance.Current.OperationResult = TaskOperationResult.Success;
        }

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHwGeneration", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        public static void AddControllerEndpoints(DeployTaskParameters param)
        {
            // When earlier deploy steps reported errors, the method returns without setting a
            // completion status or a result.
            if (param.ContainsError)
                return;

            Item[] controllers = null;
            // The lookup is read inside the UI context, and the loop below relies on controllers
            // having been assigned by the time Send returns.
            GlobalContext.UIContext.Send((o) =>
                {
                    controllers = GlobalContext.LookupManager.GlobalLookup["controllers"]
                        .OfType<Item>().ToArray();
                }
                , null);

            // Covers every controller in the global lookup, not only param.Controller.
            foreach (Item controller in controllers)
            {
                // Any exception for one controller, such as address text that IPAddress.Parse
                // rejects, is swallowed and the loop moves on to the next controller.
                try
                {
                    ControllerIpEndpoints endpoints = ControllerProperties.EndPoints.Get(controller);

                    ControllerConfigurationParameters configuration = ControllerProperties_Configuration.Configuration.Get(controller);

                    RuntimePartParameters services = ControllerConfigurationProperties.RuntimeProperty.Get(configuration);
                    SscpParameters sscp = RuntimePartParameters.SscpProperty.Get(services);

                    // Only controllers with a static address get an endpoint; DHCP controllers
                    // keep whatever endpoints they already had.
                    if (NetworkServiceParameters.UseDhcpProperty.Get(services)==false)
                    {
                        ControllerIpEndpoint ep=null;
                        // SSL takes precedence: with both SSL on port 4443 and TCP on port 12346
                        // enabled, the endpoint uses 4443 with the SSL flag set; with neither
                        // enabled, no endpoint is set.
                        if (SscpParameters.SslEnableProperty.Get(sscp) == true)
                        {
                            ep = new ControllerIpEndpoint(new IPEndPoint(System.Net.IPAddress.Parse(NetworkServiceParameters.IpAddressProperty.Get(services)), (int)SscpParameters.SslPortProperty.Get(sscp)),
                                true, false);
                        }
                        else if (SscpParameters.TcpEnableProperty.Get(sscp) == true)
                        {
                            ep = new ControllerIpEndpoint(new IPEndPoint(System.Net.IPAddress.Parse(NetworkServiceParameters.IpAddressProperty.Get(services)), (int)SscpParameters.TcpPortProperty.Get(sscp)),
                                false, false);
                        }
                        if (ep != null)
                            endpoints.SetEndpoint("hwconfig", ep);
                    }
                }
                catch
                {
                }
            }

            // Completion and success are reported even if some controllers were skipped by the
            // exception handler.
            TaskInstance.Current.CompletionStatus = 100;
            TaskInstance.Current.OperationResult = TaskOperationResult.Success;
        }
    }
}
