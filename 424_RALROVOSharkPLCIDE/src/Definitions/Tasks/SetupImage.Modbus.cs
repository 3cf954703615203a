/*
 * Deploys serial-line and TCP Modbus channels into the image's real-time partition communication
 * section as a deploy task. Each protocol has its own try block, so a setup error on one is
 * reported and recorded in ContainsError while the other is still attempted.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.ModbusClientModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;

using CompositionAttributes = RALROVO.ApplicationModel.Definitions.CompositionAttributes;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    static partial class SetupImage
    {
        [CompositionAttributes.Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        static void SetupModbus(DeployTaskParameters deployParams)
        {
            // An earlier failure skips the task entirely.
            if (deployParams.ContainsError)
                return;

            try
            {
                // The target section is used as it is and not created here. Errors are reported
                // against the items the exception carries, with its message unchanged.
                try
                {
                    var serialDeploy = new ModbusDeploy(Hw.SerialLineLinkProtocol.Key, Hw.ModbusProtocol.Key, deployParams);
                    var modbusChannelSection = serialDeploy.Deploy();
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(modbusChannelSection);
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message);
                    deployParams.ContainsError = true;
                }

                try
                {
                    var tcpDeploy = new ModbusDeploy(Hw.TcpLinkProtocol.Key, Hw.ModbusProtocol.Key, deployParams);
                    var modbusChannelSection = tcpDeploy.Deploy();
                    deployParams.Image.RealTimePartitionCommunications.AddChannels(modbusChannelSection);
                }
                catch (RealTimeChannelSetupImageException ex)
                {
                    DeployTask.EmitError(deployParams.Controller, ex.Items, ex.Message);
                    deployParams.ContainsError = true;
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions become only a trace, yet they still mark the deploy as
                // failed.
                DeployTask.EmitTrace(deployParams.Controller, SH.Format(GT._("Modbus deploy unhandled exception: {0}"), ex.Message));
                deployParams.ContainsError = true;
            }
        }
    }
}
