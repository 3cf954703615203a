/*
 * Registers a UPC step in the set-controller-parameters task chain. It turns the parameters' error
 * flag into the task result and reports progress.
 */
using System;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Definitions.Dependency;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.Solution;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class UpcSetControllerParametersTask
    {
        /// <summary>
        /// The first string is this step's task name, and the second names the base-configuration
        /// construction task.
        /// </summary>
        [Task("RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration"
                , "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration", 12)]
        static void PlatformConfiguration(SetParametersTaskParams param)
        {
            if (!param.ContainsError)
                if (object.Equals(PlatformsManager.Current.Get(param.Controller), Platforms.m_Upc001))
                {
                }
            // Any error recorded earlier in the parameters yields Failure, otherwise Success.
            TaskInstance.Current.OperationResult = param.ContainsError ?
                        TaskOperationResult.Failure : TaskOperationResult.Success;
            // Progress is set to 99 here, while the get-parameters step reports 100.
            TaskInstance.Current.CompletionStatus = 99;
        }
    }
}
