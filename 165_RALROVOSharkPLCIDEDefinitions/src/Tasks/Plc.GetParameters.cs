/*
 * Registers a UPC step in the get-controller-parameters task chain. The step reports success or
 * failure from the error flag in the parameters and marks the task complete.
 */
using System;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Dependency;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.Solution;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class UpcGetControllerParametersTask
    {
        /// <summary>
        /// The first string is this step's task name, and the second names the base-configuration
        /// processing task.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration"
            , "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration", 12)]
        static void ProcessPlatformConfiguration(GetParametersTaskParams param)
        {
            if (!param.ContainsError)
                if (object.Equals(PlatformsManager.Current.Get(param.Controller), Platforms.m_Upc001))
                {
                }

            // The outcome depends only on ContainsError: true maps to Failure, false to Success.
            TaskInstance.Current.OperationResult = param.ContainsError ?
                        TaskOperationResult.Failure : TaskOperationResult.Success;
            // Reports the step as fully complete whatever the outcome.
            TaskInstance.Current.CompletionStatus = 100;
        }
    }
}
