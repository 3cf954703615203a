/*
 * Gives the one-wire master device extension a display name and, for any controller, channel and
 * device, returns a new OneWireMasterImageDeviceExt built without using those three arguments.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public class OneWireMasterDeviceExtension : IDeviceExtension
    {
        public override string Name
        {
            get { return "One wire master"; }
        }
        public override IImageDeviceExtension GetCorrespondingImageSection(Item controller, Item channel,
            Item device)
        {
            return new OneWireMasterImageDeviceExt();
        }
    }
}
