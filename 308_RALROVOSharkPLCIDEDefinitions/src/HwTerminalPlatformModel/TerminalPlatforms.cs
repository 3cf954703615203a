using System.ComponentModel.Composition;
using System.Reflection;

namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{
	/// <summary>
	/// Holds the only exported terminal platform. Its two parameter resource names are read from
	/// this assembly.
	/// </summary>
	static class TerminalPlatforms
	{
		// A terminal's ID must not be subsequently changed, because the IDs are persisted into solution JSON files!
		[Export(typeof(ITerminalPlatform))] static ITerminalPlatform m_CymerexSCADA_TerminalPlatform =
			new ResourceTerminalPlatform(
				"mervisscada_terminal",
				Assembly.GetExecutingAssembly(),
				"SCADATerminalParameters",
				"SCADATerminalAssignedDeviceParameters",
				false
			);
	}
}
