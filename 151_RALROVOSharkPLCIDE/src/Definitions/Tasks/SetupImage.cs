/*
 * Registers the deploy tasks that add FenteVo and MTU communications to the executable image.
 * SetupFentevo and SetupMtuCan belong to the SetupImage step after code recompilation and add UDP
 * and CAN channels to the real-time partition. SetupFenteVoServer belongs to the later
 * SetupImageServers step and fills the server communication section. Each task reports a
 * RealTimeChannelSetupImageException as an error and any other exception as a trace, setting
 * ContainsError in both cases.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Nt;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.FenteVoServerModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static partial class SetupImage
    {
        #region MTU/FENTEVO/UDP
        /// <summary>
        /// Add UDP channel(s) and driver(s), if any, to the real-time partition communication section
        /// </summary>
        /// <param name="deployParams"></param>
        [Task(TaskLabels.SetupImage, pTaskDependsOn: TaskLabels.RecompileCode)]
        static void SetupFentevo(DeployTaskParameters deployParams)
        {
            // The outer handler catches every other exception and reports it only as a trace,
            // though the deploy is still marked failed.
            try
            {
                // create MTU deploy helper
                try
                {
                    // Built for the UDP link key, so Deploy takes its UDP path.
                    FentevoDeploy mtuDeployer = new FentevoDeploy(UdpLinkProtocol.Key, deployParams);

                    // deploy UDP channels and driver sections
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(mtuDeployer.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // driver/channel partition overfull
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, SH.Format(GT._("Fentevo(UDP) deploy error: {0}"), ex.Message));
                    // Setting the flag makes SetupFenteVoServer, which runs after SetupImage, skip
                    // its work.
                    deployParams.ContainsError = true;
                }
            }

            #region Common exception handler
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("Fentevo deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
            #endregion
        }

        [Task(TaskLabels.SetupImageServers, pTaskDependsOn: TaskLabels.SetupImage)]
        static void SetupFenteVoServer(DeployTaskParameters deployParams)
        {
            // Skips the server setup entirely when an earlier task has already failed.
            if (deployParams.ContainsError)
                return;
            
            try
            {
                // The server section is created on first use; an existing one is kept and
                // extended.
                if (deployParams.Image.ServerCommunications == null)
                    deployParams.Image.ServerCommunications = new ServerCommunicationSection(deployParams.Image, 1);

                try
                {
                    // The TCP key makes Deploy take its only working path, and both keys go to
                    // FillUpDeployContainer to select channels and devices.
                    FenteVoServerDeploy mtuDeployer = new FenteVoServerDeploy(TcpLinkProtocol.Key, FenteVoServerProtocol.Key, deployParams);

                    deployParams.Image.ServerCommunications.AddChannels(mtuDeployer.Deploy());
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // driver/channel partition overfull
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, SH.Format(GT._("FenteVo server deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }

            }
            #region Common exception handler
            catch (Exception ex)
            {
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("FenteVo server deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
            #endregion
        }
        #endregion

        #region MTUCAN
        /// <summary>
        /// Add CAN channel(s) and driver(s), if any, to the real-time partition communication section
        /// </summary>
        /// <param name="deployParams"></param>
        [Task(TaskLabels.SetupImage, pTaskDependsOn: TaskLabels.RecompileCode)]
        static void SetupMtuCan(DeployTaskParameters deployParams)
        {
            try
            {    // create MTU deploy helper
                // Plain CAN and redundant CAN use separate try blocks, so a setup exception on one
                // still lets the other run.
                try
                {
                    MtuCanDeploy mtuDeployer = new MtuCanDeploy(CanLinkProtocol.Key, deployParams);

                    // deploy CAN channels and driver sections
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(mtuDeployer.Deploy());

                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // driver/channel partition overfull
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, SH.Format(GT._("MTU (CAN) deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }

                try
                {    // create MTU deploy helper

                    // A second helper, built for the redundant CAN key.
                    MtuCanDeploy mtuDeployer = new MtuCanDeploy(CanLinkRedundancyProtocol.Key, deployParams);

                    // deploy CAN(r) channels and driver sections
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(mtuDeployer.Deploy());

                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    // driver/channel partition overfull
                    DeployTask.EmitError(deployParams.Controller, new Item[] { deployParams.Controller }, SH.Format(GT._("MTU (CAN(r)) deploy error: {0}"), ex.Message));
                    deployParams.ContainsError = true;
                }
            }

            #region Common exception handler
            catch (Exception ex)
            {
                // Any exception other than the channel-setup one, from either CAN pass, lands here
                // and skips whatever pass has not run yet.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("MTU (CAN) deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
            #endregion
        }
        #endregion
    }
}
