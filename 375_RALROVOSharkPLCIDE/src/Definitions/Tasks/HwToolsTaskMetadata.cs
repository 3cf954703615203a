/*
 * Registers two metadata definitions for TaskBundle that map task results to user-facing messages.
 * Each definition passes MetadataProperties.ResultStringGenerator together with a
 * TaskResultTranslations table. The table's collection initializer calls a three-argument Add for
 * each row: a task identifier string, a TaskOperationResult and a GT._-wrapped message. One table
 * covers controller operations such as boot project saving, reboot, factory reset, time setup, log
 * downloads, runtime upload, waiting for a new runtime and certificate download. The other covers
 * controller detection, the steps for downloading and uploading the HW configuration, and
 * capabilities processing.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
   /// <summary>
   /// Holds only the two attributed fields and no code that reads them. Each field is tagged with
   /// ItemDefinition and Definition(typeof(MetadataDefinition)).
   /// </summary>
   static class HwToolsTaskMetadata
   {

      /// <summary>
      /// Nine task identifiers, each listed exactly three times, once for Cancelled, once for
      /// Failed and once for Succeeded, which gives 27 rows. A new task added here needs all three
      /// rows, or some of its results will have no message in this table. Keys are plain strings
      /// that nothing here checks, so a typo still compiles. Most keys share the prefix
      /// RALROVO.SharkPLC.IDE.Definitions.Task.HwTools., while DownloadCertificates sits directly
      /// under RALROVO.SharkPLC.IDE.Definitions.Task. The TimeSetupTask row for Cancelled words the
      /// outcome as a failure cancelled by the user.
      /// </summary>
      [ItemDefinition, Definition(typeof(MetadataDefinition))]
      static readonly MetadataDefinition ControlController =
         MetadataDefinition.Create(typeof(TaskBundle),
                                   new object[]
                                   {
                                      MetadataProperties.ResultStringGenerator,
                                      new TaskResultTranslations
                                      {
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.CreateBootProject", TaskOperationResult.Cancelled, GT._("Running application saving has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.CreateBootProject", TaskOperationResult.Failed, GT._("Running application saving failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.CreateBootProject", TaskOperationResult.Succeeded, GT._("Running application saved successfully as boot project") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.RebootPlcTask", TaskOperationResult.Cancelled, GT._("Reboot of controller has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.RebootPlcTask", TaskOperationResult.Failed, GT._("Reboot of controller failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.RebootPlcTask", TaskOperationResult.Succeeded, GT._("Reboot of controller succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.ResetToFactoryDefaultsTask", TaskOperationResult.Cancelled, GT._("Reset of controller has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.ResetToFactoryDefaultsTask", TaskOperationResult.Failed, GT._("Reset of controller failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.ResetToFactoryDefaultsTask", TaskOperationResult.Succeeded, GT._("Controller has been reset to factory defaults") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.TimeSetupTask", TaskOperationResult.Cancelled, GT._("Time setup failed (cancelled by user)") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.TimeSetupTask", TaskOperationResult.Failed, GT._("Time setup failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.TimeSetupTask", TaskOperationResult.Succeeded, GT._("Time setup succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadSystemLogTask", TaskOperationResult.Cancelled, GT._("Download of controller log has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadSystemLogTask", TaskOperationResult.Failed, GT._("Download of controller log failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadSystemLogTask", TaskOperationResult.Succeeded, GT._("Download of controller log succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.UploadRt", TaskOperationResult.Cancelled, GT._("Upload of runtime has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.UploadRt", TaskOperationResult.Failed, GT._("Upload of runtime failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.UploadRt", TaskOperationResult.Succeeded, GT._("Upload of runtime succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.WaitForUpdate", TaskOperationResult.Cancelled, GT._("Waiting for start of new runtime has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.WaitForUpdate", TaskOperationResult.Failed, GT._("Waiting for start of new runtime failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.WaitForUpdate", TaskOperationResult.Succeeded, GT._("Waiting for start of new runtime succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadAlarmLogTask", TaskOperationResult.Cancelled, GT._("Download of alarm log has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadAlarmLogTask", TaskOperationResult.Failed, GT._("Download of alarm log failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.HwTools.DownloadAlarmLogTask", TaskOperationResult.Succeeded, GT._("Download of alarm log succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.DownloadCertificates", TaskOperationResult.Cancelled, GT._("Certificate download has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.DownloadCertificates", TaskOperationResult.Failed, GT._("Certificate download failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.DownloadCertificates", TaskOperationResult.Succeeded, GT._("Certificate download succeeded") }
                                      }
                                   })
                ;

      /// <summary>
      /// Twelve identifiers with three rows each, 36 in total, in the same Cancelled, Failed and
      /// Succeeded pattern. The keys fall into four groups. ControllerParameters holds controller
      /// detection. GetControllerParameters holds download, processing of base and platform
      /// configuration, and DownloadFinished. SetControllerParameters holds initialization and
      /// check, construction of base and platform configuration, export and upload.
      /// ProcessCapabilities holds configuration file parsing and Get.
      /// GetControllerParameters.Download and DownloadFinished carry identical texts, as do
      /// SetControllerParameters.InitializationAndCheck and Upload, so the message alone does not
      /// tell those steps apart.
      /// </summary>
      [ItemDefinition, Definition(typeof(MetadataDefinition))]
      static readonly MetadataDefinition ConfigurationMeta =
         MetadataDefinition.Create(typeof(TaskBundle),
                                   new object[]
                                   {
                                      MetadataProperties.ResultStringGenerator,
                                      new TaskResultTranslations
                                      {
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectControllers", TaskOperationResult.Cancelled, GT._("Detection of controllers has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectControllers", TaskOperationResult.Failed, GT._("Detection of controllers failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ControllerParameters.DetectControllers", TaskOperationResult.Succeeded, GT._("Detection of controllers succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.Download", TaskOperationResult.Cancelled, GT._("Download of HW configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.Download", TaskOperationResult.Failed, GT._("Download of HW configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.Download", TaskOperationResult.Succeeded, GT._("Download of HW configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration", TaskOperationResult.Cancelled, GT._("Processing of common HW configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration", TaskOperationResult.Failed, GT._("Processing of common HW configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessBaseConfiguration", TaskOperationResult.Succeeded, GT._("Processing of common HW configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration", TaskOperationResult.Cancelled, GT._("Processing of platform HW configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration", TaskOperationResult.Failed, GT._("Processing of platform HW configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.ProcessPlatformConfiguration", TaskOperationResult.Succeeded, GT._("Processing of platform HW configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.DownloadFinished", TaskOperationResult.Cancelled, GT._("Download of HW configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.DownloadFinished", TaskOperationResult.Failed, GT._("Download of HW configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.GetControllerParameters.DownloadFinished", TaskOperationResult.Succeeded, GT._("Download of HW configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.InitializationAndCheck", TaskOperationResult.Cancelled, GT._("Upload of HW Configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.InitializationAndCheck", TaskOperationResult.Failed, GT._("Upload of HW Configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.InitializationAndCheck", TaskOperationResult.Succeeded, GT._("Upload of HW Configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration", TaskOperationResult.Cancelled, GT._("Compilation of common HW configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration", TaskOperationResult.Failed, GT._("Compilation of common HW configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ConstructBaseConfiguration", TaskOperationResult.Succeeded, GT._("Compilation of common HW configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration", TaskOperationResult.Cancelled, GT._("Compilation of platform HW configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration", TaskOperationResult.Failed, GT._("Compilation of platform HW configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.PlatformConfiguration", TaskOperationResult.Succeeded, GT._("Compilation of platform HW configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ExportConfiguration", TaskOperationResult.Cancelled, GT._("Export of HW configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ExportConfiguration", TaskOperationResult.Failed, GT._("Export of HW configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.ExportConfiguration", TaskOperationResult.Succeeded, GT._("Export of HW configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.Upload", TaskOperationResult.Cancelled, GT._("Upload of HW Configuration has been cancelled") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.Upload", TaskOperationResult.Failed, GT._("Upload of HW Configuration failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.SetControllerParameters.Upload", TaskOperationResult.Succeeded, GT._("Upload of HW Configuration succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.ParseConfigurationFile", TaskOperationResult.Cancelled, GT._("Capabilities parsing failed (cancelled by user)") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.ParseConfigurationFile", TaskOperationResult.Failed, GT._("Capabilities parsing failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.ParseConfigurationFile", TaskOperationResult.Succeeded, GT._("Capabilities parsing succeeded") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.Get", TaskOperationResult.Cancelled, GT._("Capabilities processing failed (cancelled by user)") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.Get", TaskOperationResult.Failed, GT._("Capabilities processing failed") },
                                         { "RALROVO.SharkPLC.IDE.Definitions.Task.ProcessCapabilities.Get", TaskOperationResult.Succeeded, GT._("Capabilities processing succeeded") }
                                      }
                                   })
                ;

   }
} // Namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
