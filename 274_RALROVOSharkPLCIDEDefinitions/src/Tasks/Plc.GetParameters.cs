/*
 * Adds a platform step to the get-controller-parameters task that only reports the outcome. It
 * marks the task failed when the parameters carry an error and successful otherwise, with
 * completion at 100.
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
    public static class OblerioGetControllerParametersTask
    {
        /// <summary>
        /// The second name ties this step to the base configuration processing step of the same
        /// task.
        /// </summary>
        [TaskAttribute("RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration",
            "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration")]
        private static void ProcessPlatformConfiguration(GetParametersTaskParams param)
        {
            if (!param.ContainsError && object.Equals(PlatformsManager.Current.Get(param.Controller), CaldelioWplcPlatforms.m_wplc750_8101_Platform))
            {
                // nic tady samotny nedelam, jenom musi byt ale definovany task stejnemu jako na WplcPlatform, aby se mi provedl task
            }                      
            // The result depends only on ContainsError.
            TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Failed : TaskOperationResult.Success;
            TaskInstance.Current.CompletionStatus = 100;
        }
    }
}
