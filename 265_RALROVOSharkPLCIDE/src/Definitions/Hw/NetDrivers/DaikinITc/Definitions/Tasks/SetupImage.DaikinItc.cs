/*
 * Registers a deploy task that runs DaikinItcDeploy and adds the resulting real-time and
 * integration channel sections to the image's matching partitions. A
 * RealTimeChannelSetupImageException is reported as an error bound to items when it names any,
 * otherwise as a trace line. In both cases the deploy is marked as failed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Net.DaikinITc.Communications.Drivers.Client.Daikin;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.NetDrivers.DaikinITc.Definitions.Tasks
{
    internal static class SetupImage
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode", 250)]
        static void SetupDaikinItc(DeployTaskParameters deployParams)
        {
            try
            {
                var deployer = new DaikinItcDeploy(deployParams);
                deployer.Deploy(out var realTimeChannels, out var integrationChannels);

                // Channels reach the image only if Deploy completes without throwing; an exception
                // leaves both partitions without this driver's channels.
                deployParams.Image.RealTimePartitionCommunications.AddChannels(realTimeChannels);
                deployParams.Image.IntegrationPartitionCommunications.AddChannels(integrationChannels);
            }
            catch (RealTimeChannelSetupImageException e)
            {
                if (e.Items != null)
                {
                    DeployTask.EmitError(deployParams.Controller, e.Items, e.Message);
                }
                else
                {
                    DeployTask.EmitTrace(deployParams.Controller, GT._("Daikin iTC deploy error: {0}"), e.Message);
                }
                deployParams.ContainsError = true;
            }
        }
    }
}
