/*
 * Compares the allocation points gathered by CheckHwResourcesTask with the controller's total
 * point capacity and records a status message under "hwAllocationPointsMessage". It exits early
 * when the controller has no resource tracker, no capabilities, or a non-positive total. The usage
 * is turned into a rounded percentage that selects one of four outcomes. Going over the limit is
 * an error that sets ContainsError, unless the IgnorePoints property is set; in that case it only
 * produces a warning. A rounded 100% is reported as reached, 81–99% as near the limit, and
 * anything lower as OK.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.Core.Gettext.GT;
using gt_sh = RALROVO.Core.Gettext.SH;
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class ProcessHwResourcesTask
    {
        public const string ProcessHwResourcesTaskId = "RALROVO.SharkPLC.IDE.Definitions.Tasks.ProcessHwResourcesTask";
        [Task(ProcessHwResourcesTaskId, CheckHwResourcesTask.CheckHwResourcesTaskId)]
        private static void ProcessHwResources(DeployTaskParameters param)
        {
            Item controller = param.Controller;
            ControllerHwCapabilities hwCapabilities = ControllerProperties.HwCapabilities.Get(controller);
            ControllerHwResources hwResources = ControllerProperties.HwResources.Get(controller);
            int hwCapabilitiesTotalPoints = hwCapabilities != null ? hwCapabilities.TryGetValue("capabilities.platform.totalpoints", 0) : 0;
            // A total of zero or less also stops the task here, which keeps the percentage
            // division below from dividing by zero.
            if (hwResources == null || hwCapabilities == null || hwCapabilitiesTotalPoints <= 0)
            {
                return;
            }
            // The value comes from the IgnorePoints property. When it is true, going over the
            // limit is downgraded from an error to a warning.
            bool isAllocatedPointsSupported = ControllerProperties.IgnorePoints.Get(controller);
            // The counter is read under the tracker's lock and reduced to its Count value.
            double allocatedPoints = ControllerProperties.HwResources.Get(controller).GetResourcesUnderLock(HwResourceType.SystemResources, "hwAllocationPointsCount", (HwResource res) => res.Count);
            // Rounded to the nearest whole percent. For example, 996 of 1000 points gives 99.6,
            // which rounds to 100.
            int percents = (int)Math.Round(100.0 * allocatedPoints / hwCapabilitiesTotalPoints);
            string message;
            string errorMessage;
            string reachedMessage;
            // This test uses the raw counts rather than the rounded percentage. 1001 of 1000
            // points is over the limit even though it rounds to 100%.
            if (allocatedPoints > hwCapabilitiesTotalPoints)
            {
                // The warning path returns immediately and leaves param.ContainsError untouched,
                // so the deploy is not marked as failed.
                if (isAllocatedPointsSupported)
                {
                    message = gt_sh.Format(_("You are over Hardware maximum allocated points - {0}% ({1} / {2})"), percents, allocatedPoints, hwCapabilitiesTotalPoints);
                    DeployTask.EmitWarning(controller, null, message);
                    hwResources.AddMessage(HwResourceType.SystemResources, "hwAllocationPointsMessage", message);
                    return;
                }
                errorMessage = gt_sh.Format(_("You are over Hardware maximum allocated points - {0}% ({1} / {2})"), percents, allocatedPoints, hwCapabilitiesTotalPoints);
                DeployTask.EmitError(controller, null, errorMessage);
                hwResources.AddMessage(HwResourceType.SystemResources, "hwAllocationPointsMessage", errorMessage);
                // Marks the deploy parameters as failed after the error has been emitted and
                // recorded on the tracker.
                param.ContainsError = true;
            }
            else if (percents == 100)
            {
                reachedMessage = gt_sh.Format(_("You have reached maximum allocated points - {0}% ({1} / {2})"), percents, allocatedPoints, hwCapabilitiesTotalPoints);
                hwResources.AddMessage(HwResourceType.SystemResources, "hwAllocationPointsMessage", reachedMessage);
            }
            else if (percents > 80 && percents < 100)
            {
                string nearMessage = gt_sh.Format(_("You are near to maximal allocation points - {0}% ({1} / {2})"), percents, allocatedPoints, hwCapabilitiesTotalPoints);
                hwResources.AddMessage(HwResourceType.SystemResources, "hwAllocationPointsMessage", nearMessage);
            }
            else
            {
                string okMessage = gt_sh.Format(_("Hardware allocated points OK - {0}% ({1} / {2})"), percents, allocatedPoints, hwCapabilitiesTotalPoints);
                hwResources.AddMessage(HwResourceType.SystemResources, "hwAllocationPointsMessage", okMessage);
            }
        }
    }
}
