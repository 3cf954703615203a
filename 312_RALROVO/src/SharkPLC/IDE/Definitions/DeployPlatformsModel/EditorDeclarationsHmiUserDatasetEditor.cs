/*
 * Registers HmiUserDatasetEditorView as an editor for the Modbus commissioning deploy platform
 * through the registration attribute on the field below.
 */
using RALROVO.SharkPLC.IDE.Views.HmiUserDatasetEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.DeployPlatformsModel;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
    static class EditorDeclarationsHmiUserDatasetEditor
    {
        [DeployPlatformEditorRegistration(typeof(HmiUserDatasetEditorView))]
        internal static readonly DeployPlatform s_EditorToModbusCommissioning =
        DeployPlatformsCommissioning.ModbusCommissioningPlatform;
    }
}
