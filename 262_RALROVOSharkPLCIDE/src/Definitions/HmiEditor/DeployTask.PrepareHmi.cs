/*
 * Exports HMI templates during deployment once compilation has succeeded. The export runs only
 * when the "lcd" deploy platform is enabled. The platform's registered exporter receives the
 * registration, the controller and the full deploy parameters.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiEditor
{
    using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
    using RALROVO.ApplicationModel.Infrastructure;
    using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
    using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
    using Gettext = RALROVO.Core.Gettext.GT;

    public static class DeployPrepareHmiTask
    {
        public const string HmiTemplateExportCategory = "HMI Template Export";

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.PrepareHmi", "RALROVO.SharkPLC.IDE.Definitions.DeployTask.GenerateCommUidMap")]
        private static void PostCompileExportHmiTemplates(DeployTaskParameters param)
        {
            // Skips the export entirely if an earlier deploy step reported an error.
            if (param.ContainsError)
            {
                return;
            }

            // The status text is set before the platform check, so it shows even when no export
            // follows.
            TaskInstance.Current.OperationStatus = Gettext._(DeployPrepareHmiTask.HmiTemplateExportCategory);
            // A missing "lcd" entry counts as disabled because of the false default.
            if (!param.DeployPlatforms.TryGetValue("lcd", false))
            {
                return;
            }

            DeployPlatformRegistration registration = param.DeployPlatforms.TryGetRegistration("lcd", true);
            // Exporting is a silent no-op when the platform has no registration or no exporter.
            if (registration != null && registration.Exporter != null)
            {
                registration.Exporter.Export(registration, param.Controller, param);
            }
        }
    }
}
