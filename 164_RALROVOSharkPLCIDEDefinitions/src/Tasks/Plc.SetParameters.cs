/*
 * Registers a step of the set-controller-parameters task that closes out the current task
 * instance. The step reports Aborted when the parameters carry an error and Success otherwise, and
 * sets a completion status of 99.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// MkSetControllerParametersTask class
    /// </summary>
    public static class MkSetControllerParametersTask
    {
        /// <summary>
        /// Task entry method for platform determination.
        /// </summary>
        /// <param name="param"></param>
        [Task( Task.SetControllerParameters.PlatformConfiguration, Task.SetControllerParameters.ConstructBaseConfiguration )]
        private static void PlatformConfiguration( SetParametersTaskParams param )
        {
            if( !param.ContainsError )
            {
                if( object.Equals( PlatformsManager.Current.Get( param.Controller ), Platforms.uPlcDMINI02_Platform ) )
                {
                }
            }

            // As in the get-parameters step, the outcome depends only on param.ContainsError at
            // this point.
            TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Aborted : TaskOperationResult.Success;
            // This step sets 99, not the 100 that the get-parameters step sets, and it does so
            // whether or not an error was found.
            TaskInstance.Current.CompletionStatus = 99;
        }
    }
}
