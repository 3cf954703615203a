/*
 * Deploy task that hands the device to the exporter registered for the "lcd" platform, which
 * produces the terminal output; it does nothing after earlier errors.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiEditor.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class DeployTaskHmi
    {
        public const string HmiTemplateExportCategory = "HMI Template Export";

        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTerminalTask", "RALROVO.SharkPLC.IDE.Definitions.DeployTerminalCheckTask")]
        private static void DeployTerminalTaskImpl(TerminalDeployAndUploadTaskParameters param)
        {
            if (param.ContainsError)
                return;
            // The literal has the same value as DeployPlatformsHmiEditor.LCDPlatformKey.
            var assignedTemplateInfo = param.DeployPlatforms.TryGetRegistration("lcd", true);
            var template = assignedTemplateInfo?.Exporter;
            // The registration is passed back to its own exporter together with the device and the
            // task parameters. If there is no registration or no exporter, nothing is exported and
            // no error is raised.
            template?.Export(assignedTemplateInfo, param.Device, param);
        }
    }
}
