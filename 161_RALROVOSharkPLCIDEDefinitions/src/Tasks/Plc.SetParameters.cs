/*
 * Adds a step to the set-controller-parameters task workflow, mirroring the get step. It looks up
 * the controller's platform and then reports Failed or Success from the error flag of the
 * parameter object.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
  // -----------------------------------------------------------------------------------------------------------------------
  public static class FentevoIfgSetControllerParametersTask
  {
    // -----------------------------------------------------------------------------------------------------------------------
    [Task(
      "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration",
      "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration",
      11)]
    private static void PlatformConfiguration(SetParametersTaskParams param)
    {
      // When an error is already recorded, the lookup is skipped and only the result and
      // completion are written.
      if(!param.ContainsError)
      {
        // Resolves the platform registered for this controller, so that it can be compared with
        // the exported m_Ifg001 instance.
        IControllerPlatform lPlatform = PlatformsManager.Current.Get(param.Controller);

        if(lPlatform != null && lPlatform.Equals(Fentevo1Platforms.m_Ifg001))
        {
        }
      }
      // Failed if ContainsError is set after this step, Success otherwise.
      TaskInstance.Current.OperationResult = (((param.ContainsError)) ? TaskOperationResult.Failed : TaskOperationResult.Success);
      // This step reports 99 percent completion, unlike the 100 reported by the get step.
      TaskInstance.Current.CompletionStatus = (99.0);
    }
  } // FentevoIfgSetControllerParametersTask
}
