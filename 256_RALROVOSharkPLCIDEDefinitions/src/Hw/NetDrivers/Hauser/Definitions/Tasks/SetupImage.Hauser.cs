/*
 * Deploy task that sets up Hauser communication in the executable image. A Hauser deploy over the
 * deploy parameters yields TCP and UDP channel lists. TCP channels go to the real-time partition's
 * communications and UDP channels to the integration partition's. A
 * RealTimeChannelSetupImageException becomes an error on its items, or a trace when it carries
 * none, and the deploy is marked as failed.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Hw.NetDrivers.Hauser;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw.NetDrivers.Hauser.Definitions.Tasks
{
    /// <summary>
    /// Task for image deployment.
    /// </summary>
    internal static class SetupImage
    {
        /// <summary>
        /// Task for Hauser deploy.
        /// </summary>
        /// <param name="deployParams">Deploy parameters.</param>
#pragma warning disable IDE0051 // Unused method SetupHauser because it is referenced in image definitions files.
        [Task(DeployTask.DeploySetupImage, DeployTask.DeployRecompileCode)]
#pragma warning restore IDE0051 // Unused method SetupHauser because it is referenced in image definitions files.
        private static void SetupHauser(DeployTaskParameters deployParams)
        {
            try
            {
                var deployTask = new HauserDeploy(deployParams);                
                // If Deploy throws, no channels are added to either partition.
                deployTask.Deploy(out var tcpChnlLst, out var udpChnlLst);
                deployParams.Image.RealTimePartitionCommunications.AddChannels(tcpChnlLst);
                deployParams.Image.IntegrationPartitionCommunications.AddChannels(udpChnlLst);
            }
            catch (RealTimeChannelSetupImageException ex)
            {
                // Without items there is nothing to attach an error to, so only a trace message is
                // emitted.
                if (ex.Items != null)
                {
                    DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message);
                }
                else
                {
                    DeployTask.EmitTrace(deployParams.Controller, RALROVO.Core.Gettext.GT._("Hauser deploy error: {0}"), ex.Message);
                }
                // This is set in both branches so the overall deploy sees the failure. Other
                // exception types are not caught here.
                deployParams.ContainsError = true;
            }
        }
    }
}
