
/*
 * Registers the lcd textmenu sub-platform against the web editor's deploy platform, using an
 * attribute on a static field.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	internal static class DeployPlatformsWebEditorText
	{
		[DeployPlatformSubPlatformRegistration("lcd", "textmenu")]
		static readonly DeployPlatform m_WebPlatform = DeployPlatformsWebEditor.WebPlatform;
	}
	
}
