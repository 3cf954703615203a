/*
 * Carries one preview request: the selected menu entry and the deploy-platform registration of the
 * editor it came from. The registration is taken from TryGetRegistration's out parameter whatever
 * that call returns. HmiEditorPreviewView compares registrations by reference to decide whether it
 * must resubscribe.
 */
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Views.HmiEditor
{
    public class HmiTextPreviewUpdateData
    {
        public HmiTextMenuEntry SelectedEntry { get; private set; }
        public IEditorRegistration EditorRegistration { get; private set; }

        public static HmiTextPreviewUpdateData Create(HmiTextMenuEntry selectedEntry, IDeployPlatformSensitiveEditor editor)
        {
            var result = new HmiTextPreviewUpdateData() { SelectedEntry = selectedEntry };
            IEditorRegistration texEditorRegistration;
            DeployPlatformsManager.Current.TryGetRegistration(editor, out texEditorRegistration);
            result.EditorRegistration = texEditorRegistration;
            return result;
        }
    }
}
