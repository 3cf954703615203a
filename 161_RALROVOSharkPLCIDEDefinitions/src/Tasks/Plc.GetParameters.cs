/*
 * Adds a step to the get-controller-parameters task workflow through the Task attribute. The step
 * resolves the controller's platform through PlatformsManager, and then sets the task's result and
 * completion from the error flag of the parameter object.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  // -----------------------------------------------------------------------------------------------------------------------
  public static class FentevoIfgGetControllerParametersTask
  {
    // -----------------------------------------------------------------------------------------------------------------------
    [Task(
      "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration",
      "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration",
      11)]
    private static void ProcessPlatformConfiguration(GetParametersTaskParams param)
    {
      // An earlier error skips the platform lookup, but the result and completion below are still
      // written.
      if(!param.ContainsError)
      {
        // Resolves the platform registered for this controller, matched against the exported
        // instances in Fentevo1Platforms.
        IControllerPlatform lPlatform = PlatformsManager.Current.Get(param.Controller);

        if(lPlatform != null && lPlatform.Equals(Fentevo1Platforms.m_Ifg001))
        {
        }
      }
      // The outcome depends only on ContainsError as it stands after this step: Failed if it is
      // set, Success otherwise.
      TaskInstance.Current.OperationResult = (((param.ContainsError)) ? TaskOperationResult.Failed : TaskOperationResult.Success);
      // This step reports the get operation as fully complete, 100 percent.
      TaskInstance.Current.CompletionStatus = (100.0);
    }
  } // FentevoIfgGetControllerParametersTask
} // namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
