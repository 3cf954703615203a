/*
 * Adds up the allocation points that a controller's configuration consumes, before a later task
 * checks that total against the hardware limit. The task reads the controller's hardware
 * capabilities and its resource tracker. It adds the platform's reserve points and reserve
 * connection points to the shared "hwAllocationPointsCount" counter under system resources. It
 * then adds a per-channel cost for each SMTP or GSM alarm channel. ProcessHwResourcesTask names
 * this task's id in its own Task attribute and reads the counter this task fills.
 */
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class CheckHwResourcesTask
    {
        public const string CheckHwResourcesTaskId = "RALROVO.SharkPLC.IDE.Definitions.Tasks.CheckHwResourcesTask";
        [Task(CheckHwResourcesTaskId, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage")]
        private static void CheckHwResources(DeployTaskParameters param)
        {
            Item controller = param.Controller;
            ControllerHwCapabilities hwCapabilities = ControllerProperties.HwCapabilities.Get(controller);
            ControllerHwResources hwResources = ControllerProperties.HwResources.Get(controller);
            // Without a resource tracker there is nowhere to record usage, so the whole task does
            // nothing.
            if (hwResources != null)
            {
                // A capability key that is absent yields 0, so a missing reserve adds nothing to
                // the counter.
                int reservePoints = hwCapabilities.TryGetValue("capabilities.platform.reservepoints", 0);
                hwResources.AddResourceUsage(HwResourceType.SystemResources, "hwAllocationPointsCount", reservePoints);
                int reserveConnectionPoints = hwCapabilities.TryGetValue("capabilities.platform.reserveconnectionpoints", 0);
                // Both reserves go into the same counter as alarm channel costs, so the counter
                // holds one combined point total.
                hwResources.AddResourceUsage(HwResourceType.SystemResources, "hwAllocationPointsCount", reserveConnectionPoints);
                // If the controller has no alarm channel list, this falls back to an empty
                // sequence and the loop adds nothing.
                AlarmChannelDefinition[] alarmChannels = (((PropertyDefinitionBase<IEnumerable<AlarmChannelDefinition>>)AlarmChannels.AlarmChannelsProperty).Get(controller) ?? Enumerable.Empty<AlarmChannelDefinition>()).ToArray();
                // Each channel is charged separately. For example, two SMTP channels with an SMTP
                // point cost of 5 add 10 points. Channels with other parameter types add nothing.
                foreach (AlarmChannelDefinition alarmChannel in alarmChannels)
                {
                    if (alarmChannel.Parameters is AlarmChannelSmtpParameters)
                    {
                        int smtpAlarmChannelCapacity = hwCapabilities.TryGetValue("capabilities.execute.messaging.smtp.point", 0);
                        hwResources.AddResourceUsage(HwResourceType.SystemResources, "hwAllocationPointsCount", smtpAlarmChannelCapacity);
                    }
                    if (alarmChannel.Parameters is AlarmChannelGsmParameters)
                    {
                        int gsmAlarmChannelCapacity = hwCapabilities.TryGetValue("capabilities.execute.messaging.gsm.point", 0);
                        hwResources.AddResourceUsage(HwResourceType.SystemResources, "hwAllocationPointsCount", gsmAlarmChannelCapacity);
                    }
                }
            }
        }
    }
}
