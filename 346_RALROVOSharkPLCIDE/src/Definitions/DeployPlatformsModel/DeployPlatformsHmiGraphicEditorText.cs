using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    /// <summary>
    /// Registers the text menu display platform. This is a
    /// graphical element type, so it has to be declared
    /// here, too.
    /// </summary>
    static class DeployPlatformsHmiGraphicEditorText
    {
        /// <summary>
        /// Declaring the textmenu definition to be a child of the display, so it will be displayed on the same device.
        /// </summary>
        [DeployPlatformSubPlatformRegistration("lcd", "textmenu")]
        private static readonly DeployPlatform m_DisplayPlatform = DeployPlatformsHmiGraphicEditor.DisplayPlatform;
    }

    /// <summary>
    /// Registers the text menu graphical editor.
    /// </summary>
    static class EditorDeclarationsHmiGraphicEditorText
    {
        /// <summary>
        /// Declare the terminal display editor.
        /// </summary>
        [DeployPlatformEditorRegistration(typeof(HmiTemplateEditorView))]
        private static readonly DeployPlatform m_EditorToPlatform2 = DeployPlatformsHmiGraphicEditor.DisplayPlatform;
    }
}
