/*
 * Publishes one display deploy platform through a MEF export, with a localized title and two
 * capability strings; its key is reused by the terminal exporter's attribute.
 */
using System.ComponentModel.Composition;
using RALROVO.Core.Gettext;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    public static class DeployPlatformsHmiGraphicEditor
    {
        public const string DisplayPlatformKey = "display";

        [Export(typeof (DeployPlatform))]
        public static readonly DeployPlatform DisplayPlatform = new DeployPlatform(
            DisplayPlatformKey,
            GT._("Display"),
            @"capabilities.hmi.graphicaldisplay",
            @"capabilities.memory.graphicaldisplay");
    }
}
