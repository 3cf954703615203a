/*
 * Declares three web exporters. Each pairs a different template bundle with the same template,
 * working-directory and result-file callbacks taken from the plain web exporter declarations.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkTerminal.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public static class ExporterDeclarationsWebEditorText
	{
		/// <summary>
		/// The attribute keys this exporter by platform "web" and this id. The bundle is the only
		/// constructor argument that differs from the two exporters below.
		/// </summary>
		[DeployPlatformExporter("web", "plcweb_withtext")]
		public static IDeployPlatformExporter PlcWebExporter =
			new GraphicalTextTaskBundleExporter(PlcWebTemplateExporter.Bundle, 
				ExporterDeclarationsWebEditor.GetAssignedWebTemplate,
				ExporterDeclarationsWebEditor.GetWebWorkingDirectory,
				ExporterDeclarationsWebEditor.GetResultFile);
		
		/// <summary>
		/// This variant uses the uPlc template bundle.
		/// </summary>
		[DeployPlatformExporter("web", "uplcweb_withtext")]
		public static IDeployPlatformExporter uPlcWebExporter =
			new GraphicalTextTaskBundleExporter(uPlcWebTemplateExporter.Bundle,
				ExporterDeclarationsWebEditor.GetAssignedWebTemplate,
				ExporterDeclarationsWebEditor.GetWebWorkingDirectory,
				ExporterDeclarationsWebEditor.GetResultFile);

		/// <summary>
		/// This variant uses the terminal template bundle.
		/// </summary>
		[DeployPlatformExporter("web", "terminalweb_withtext")]
		public static IDeployPlatformExporter TerminalWebExporter =
			new GraphicalTextTaskBundleExporter(TerminalWebTemplateExporter.Bundle, 
				ExporterDeclarationsWebEditor.GetAssignedWebTemplate,
				ExporterDeclarationsWebEditor.GetWebWorkingDirectory,
				ExporterDeclarationsWebEditor.GetResultFile);
	}
}
