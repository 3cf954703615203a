/*
 * Publishes two terminal platforms, each built from a named hardware-capabilities resource in this
 * assembly, as MEF exports of ITerminalPlatform so a composition container can gather them with
 * any other exported platforms.
 */
using System.ComponentModel.Composition;
using System.Reflection;
using RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{
	/// <summary>
	/// Exports the resource based terminal platforms of this assembly.
	/// </summary>
	static class TerminalPlatforms
	{
		/// <summary>
		/// Passes null for both parameter ids, whereas the SCADA platform below names both.
		/// </summary>
		[Export(typeof(ITerminalPlatform))]
		private static ITerminalPlatform m_HL100_TerminalPlatform = 
			new ResourceTerminalPlatform (
				resourceHwCapsName: "hl100_terminal", 
				sourceAssembly: Assembly.GetExecutingAssembly (),
				parametersId: null,
				assignedDeviceParametersId: null,
				isDslNetworkTerminalConstraint: false);

        /// <summary>
        /// MEF can export fields as well as properties, so a private static field is enough for
        /// discovery.
        /// </summary>
        [Export(typeof(ITerminalPlatform))]
        private static ITerminalPlatform m_CloudbowSCADA_TerminalPlatform =
            new ResourceTerminalPlatform(
                resourceHwCapsName: "cloudbowscada_terminal",
                sourceAssembly: Assembly.GetExecutingAssembly(),
                parametersId: "SCADATerminalParameters",
                assignedDeviceParametersId: "SCADATerminalAssignedDeviceParameters",
                isDslNetworkTerminalConstraint: false);
    }
}
