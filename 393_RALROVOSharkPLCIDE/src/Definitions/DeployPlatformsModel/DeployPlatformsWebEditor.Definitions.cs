/*
 * Defines the web deploy platform and exports it through MEF, so composition finds it among the
 * other DeployPlatform instances.
 */
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public static class DeployPlatformsWebEditor
	{
		/// <summary>
		/// Holds the same key that is passed as the first argument to the WebPlatform constructor
		/// below.
		/// </summary>
		public const string WebPlatformKey = "web";

		[System.ComponentModel.Composition.Export(typeof(DeployPlatform))]
		public static readonly DeployPlatform WebPlatform = new DeployPlatform("web", GT._("Web"), "capabilities.hmi.web", "capabilities.memory.web");
	}
}
