/*
 * Registers a step of the get-controller-parameters task that closes out the current task
 * instance. The step reports Aborted when the parameters carry an error and Success otherwise, and
 * sets a completion status of 100.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    /// MkGetControllerParametersTask class
    /// </summary>
    public static class MkGetControllerParametersTask
    {
        /// <summary>
        /// Task entry method for platform determination.
        /// </summary>
        /// <param name="param"></param>
        [Task( Task.GetControllerParameters.ProcessPlatformConfiguration, Task.GetControllerParameters.ProcessBaseConfiguration )]
        private static void ProcessPlatformConfiguration( GetParametersTaskParams param )
        {
            if( !param.ContainsError )
            {
                if( object.Equals( PlatformsManager.Current.Get( param.Controller ), Platforms.uPlcDMINI02_Platform ) )
                {
                }
            }

            // The result comes only from param.ContainsError, read once more at this point, not
            // from the platform of the controller.
            TaskInstance.Current.OperationResult = param.ContainsError ? TaskOperationResult.Aborted : TaskOperationResult.Success;
            // Completion is set to 100 in both the error case and the success case.
            TaskInstance.Current.CompletionStatus = 100;
        }
    }
}
