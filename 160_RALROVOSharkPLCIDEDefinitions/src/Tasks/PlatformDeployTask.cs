/*
 * Adjusts the executable image during deployment when the target controller runs the UC-7112
 * platform. After warning the user, it switches RETAIN variable saving off in the image. The task
 * attribute ties it by name to the SetupImage task.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.HwPlatformModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using System.IO.Compression;
using System.Threading.Tasks;
using RALROVO.ApplicationModel.Infrastructure;
using System.Diagnostics.Contracts;
using System.Security;
using System.Runtime.InteropServices;
using RALROVO.SharkPLC.ExecutableImage;
using static RALROVO.SharkPLC.IDE.Definitions.Tasks.DeployTask;
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class PlatformDeployTask
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployTask.ConfigureImageForPlatform", true, "RALROVO.SharkPLC.IDE.Definitions.DeployTask.SetupImage")]
        private static void ConfigureImageForFentevoPlatform(DeployTaskParameters param)
        {
            // Nothing is changed once an earlier step has flagged an error.
            if (!param.ContainsError)
            {
                IControllerPlatform i = PlatformsManager.Current.Get(param.Controller);
                if (i != null)
                {
                    // Matching is by Name, so any platform whose Name equals that of
                    // m_Moxa_uc7112plus_Platform is treated the same way.
                    if (i.Name == Platforms.m_Moxa_uc7112plus_Platform.Name)
                    {
                        // The warning is raised against the controller with an empty item list, so
                        // no individual item is highlighted.
                        DeployTask.EmitWarning(param.Controller, new Item[0], GT._("Disabling RETAINs for Moxa UC-7112 platform"));
                        // This overwrites whatever the project set for RETAIN saving in this
                        // image.
                        param.Image.VariableSaving.RetainEnable = false;
                    }
                }
            }
        }
    }
}
