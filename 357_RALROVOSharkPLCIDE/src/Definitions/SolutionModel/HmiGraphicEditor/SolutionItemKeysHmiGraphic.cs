/*
 * String keys for HMI graphic solution items: the template, the resource directories and images,
 * and the gadget style sets.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel.HmiGraphicEditor
{
    public static class SolutionItemKeysHmiGraphic
    {
        public const string HmiGraphicTemplate = "hmi_graphic_template";
        public const string HmiResourcesRootDirectory = "hmi_resources_root_directory";
        public const string HmiResourcesDirectory = "hmi_resources_directory";
        /// <summary>
        /// The value ends in "default_directory", not "default_images_directory"; matching code
        /// compares the string, not the constant's name.
        /// </summary>
        public const string HmiResourcesDefaultImagesDirectory = "hmi_resources_default_directory";
        public const string HmiResourcesImage = "hmi_resources_image";
        public const string HmiResourcesDefaultImage = "hmi_resources_default_image";
        public const string HmiGraphicGadgetStyles = "hmi_graphic_gadget_styles";
        public const string HmiDefaultGraphicGadgetStyles = "hmi_default_graphic_gadget_styles";
    }
}
