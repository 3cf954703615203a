/*
 * Builds the controller's unique hardware ID for a deploy run as a step of the deploy controller
 * task: the controller name, an underscore, then its hardware identifier in uppercase hex.
 */
using System;
using System.Threading.Tasks;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public static class Deploy
    {
        [Task("RALROVO.SharkPLC.IDE.Definitions.DeployControllerTask", 14)]
        static void DeployInitialize(DeployTaskParameters param)
        {
            long id = ControllerProperties_Configuration.HwIdentifier.Get(param.Controller);

            // X8 pads the identifier to at least eight hex digits, so a controller named "PLC1"
            // with identifier 255 gets "PLC1_000000FF".
            param.RealHwControllerUniqueId = String.Format("{0}_{1:X8}", 
                ItemProperties.NameProperty.Get(param.Controller), 
                id);
        }

    }
}
