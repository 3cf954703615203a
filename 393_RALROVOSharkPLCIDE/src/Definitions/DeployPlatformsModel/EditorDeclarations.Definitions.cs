/*
 * Ties the HMI graphic template editor view to the web deploy platform through a registration
 * attribute on a field.
 */
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	internal static class EditorDeclarationsWebEditor
	{
		[DeployPlatformEditorRegistrationAttribute(typeof(HmiGraphicTemplateEditorView))]
		private static readonly DeployPlatform m_EditorToPlatform = DeployPlatformsWebEditor.WebPlatform;
	}
}
