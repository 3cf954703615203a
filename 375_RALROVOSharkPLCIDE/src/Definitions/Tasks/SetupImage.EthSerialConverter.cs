/*
 * Deploy step in the SetupImage stage that clears the image's EthSerialConverter setting and marks
 * its task complete, unless an earlier step has already flagged an error.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Services;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.ExecutableImage.Communications;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System.Windows;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal static class SetupImageEthSerialConverter
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.RecompileCode")]
        static void SetupEthSerialConverter(DeployTaskParameters param)
        {
            // Returns before touching the image, so the converter setting and the completion
            // status stay as they were.
            if (param.ContainsError)
            {
                return;
            }
            var hwCapabilities = ControllerProperties.HwCapabilities.Get(param.Controller);

            // Set to null for every controller that reaches this line.
            param.Image.EthSerialConverter = null;

            TaskInstance.Current.CompletionStatus = 100;
        }
    }
}
