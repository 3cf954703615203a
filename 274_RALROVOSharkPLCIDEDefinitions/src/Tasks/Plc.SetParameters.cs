/*
 * Adds a platform step to the set-controller-parameters task. It writes no configuration itself
 * and only sets the task result from the parameters' error flag.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HwTools;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class OblerioSetControllerParametersTask
    {
        /// <summary>
        /// The second name ties this step to the step that constructs the base configuration.
        /// </summary>
        [TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration",
            "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration")]
        private static void PlatformConfiguration(SetParametersTaskParams param)
        {
            if (!param.ContainsError && object.Equals(PlatformsManager.Current.Get(param.Controller), CaldelioWplcPlatforms.m_wplc750_8101_Platform))
            {
                // nic tady samotny nedelam, jenom musi byt ale definovany task stejnemu jako na WplcPlatform, aby se mi provedl task
            }
           

            // The task is failed whenever an earlier step flagged an error, and successful
            // otherwise.
            TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Failed : TaskOperationResult.Success;
            // Reports 99, unlike the 100 set by the matching get step.
            TaskInstance.Current.CompletionStatus = 99;
        }
    }
}
