/*
 * Exports one SCADA terminal device. It first checks that the device has a schema or a data point
 * template. It then builds an export task bundle from the device, platform and parent parameters,
 * runs the bundle to completion and copies any error onto the parent deploy or upload parameters.
 */
#nullable enable
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Task;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
 public class DefaultScadaExporter : IDeployPlatformExporter
 {
  public void Export(DeployPlatformRegistration platform, Item device, TaskBundleParameters parentParameters)
  {
   bool hasError = false;
   BuildScadaBundleParameters? scadaBundleParameters = null;

   try
   {
    if (SCADATerminalProperties.SchemaProperty.Get(device) is null && SCADATerminalProperties.DataPointTableProperty.Get(device) is null)
    {
     DeployTask.EmitError(device, [device], SH.Format(GT._("There is no Schema or DataPoint Template assigned to SCADA Terminal '{0}'"), device.GetName()));
     // The finally block still runs on this return, but hasError stays false, so the parent
     // parameters are not marked as failed by this path.
     return;
    }

    scadaBundleParameters = new BuildScadaBundleParameters(device, platform, parentParameters);
    var taskBundle = ScadaExportTask.Bundle.Build(scadaBundleParameters);
    // Links the new bundle to the bundle running on the current task, if there is one.
    TaskInstance.CurrentBundle?.TrackOtherBundle(taskBundle);
    taskBundle.Start();
    // Join blocks until the bundle finishes, so ContainsError read next reflects the completed
    // run.
    taskBundle.Join();
    hasError = scadaBundleParameters.ContainsError;
   }
   catch (Exception ex)
   {
    DeployTask.EmitError(device, [device], SH.Format(GT._("Unhandled exception during SCADA export: {0}"), ex));
    hasError = true;
   }
   finally
   {
    // Only sets the flag to true and never clears an error the parent already carries.
    if (hasError)
    {
     if (parentParameters is DeployTaskParameters param1)
     {
      param1.ContainsError = hasError;
     }

     if (parentParameters is UploadTaskParameters param2)
     {
      param2.ContainsError = hasError;
     }
    }

    (scadaBundleParameters as IDisposable)?.Dispose();
   }
  }
 }
}
