/*
 * Links the HMI template editor view to the web editor's deploy platform; the static field exists
 * only to carry the registration attribute.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Views.HmiEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public static class EditorDeclarationsWebEditorText
	{
		[DeployPlatformEditorRegistration(typeof(HmiTemplateEditorView))]
		static readonly DeployPlatform m_EditorToPlatform = DeployPlatformsWebEditor.WebPlatform;
	}
}
