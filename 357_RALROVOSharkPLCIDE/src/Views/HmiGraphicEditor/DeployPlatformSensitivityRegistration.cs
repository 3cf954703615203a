using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// Class that just declares static fields so we can decorate them with attributes that give the DI container some info.
    /// Each field gets resolved if its type is requested from the DI container, meaning some dependency will be fulfilled for each editor view
    /// </summary>
    static class DeployPlatformSensitivityRegistration
    {
        /// <summary>
        /// Both fields name the same editor view, so that editor is bound to the display platform
        /// here and to the Modbus commissioning platform below; removing either field drops that
        /// platform for the view.
        /// </summary>
        [DeployPlatformEditorRegistration(typeof(HmiGraphicTemplateEditorView))]
        internal static readonly DeployPlatform s_EditorToDisplayPlatform = DeployPlatformsHmiGraphicEditor.DisplayPlatform;

        /// <summary>
        /// Declared readonly so the value the container reads stays the platform assigned at type
        /// initialisation.
        /// </summary>
        [DeployPlatformEditorRegistration(typeof(HmiGraphicTemplateEditorView))]
        internal static readonly DeployPlatform s_EditorToCommissioningPlatform = DeployPlatformsCommissioning.ModbusCommissioningPlatform;
    }
}
