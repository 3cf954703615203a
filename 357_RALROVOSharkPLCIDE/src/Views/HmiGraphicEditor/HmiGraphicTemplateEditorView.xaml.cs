/*
 * Registers HmiGraphicTemplateEditorView as the editor for the HMI display deploy platform,
 * through an attribute on a private field.
 */
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    static class export
    {
        [DeployPlatformEditorRegistrationAttribute(typeof(HmiGraphicTemplateEditorView))]
        private static readonly DeployPlatform m_EditorToPlatform = DeployPlatformsHmiGraphicEditor.DisplayPlatform;
    }
}
