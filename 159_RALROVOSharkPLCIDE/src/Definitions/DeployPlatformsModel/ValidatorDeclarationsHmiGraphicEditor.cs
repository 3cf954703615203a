/*
 * Declares one EwMkDisplayTemplateValidator instance for the "display" platform under id
 * "validator_display_ew_mk".
 */
namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    internal static class ValidatorDeclarationsHmiGraphicEditor
    {
        [DeployPlatformValidator("display", "validator_display_ew_mk")]
        private static IDeployPlatformValidator m_Validator = new EwMkDisplayTemplateValidator();
    }
}
