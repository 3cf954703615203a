using RALROVO.SharkPLC.IDE.Views.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Service definujicí editor-to-platform a preview-to-platform bindings.
    /// </summary>
    public static class EditorDeclarationsHmiEditor
    {

        /// <summary>
        /// Registrace pro binding editor-to-platform.
        /// </summary>
        [DeployPlatformEditorRegistration(typeof(HmiTemplateEditorView))]
        static readonly DeployPlatform m_EditorToPlatform = DeployPlatformsHmiEditor.LCDPlatform;
    }
}
