/*
 * Exports one ITerminalPlatform for MEF, built as a ResourceTerminalPlatform under the key
 * plc_as_web_terminal from the executing assembly.
 */
using RALROVO.SharkPLC.IDE.Definitions;
using System.Reflection;

namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{

	internal static class TerminalPlatforms
	{
		[System.ComponentModel.Composition.Export(typeof(ITerminalPlatform))]
		private static ITerminalPlatform m_PlcAsWebTerminal_TerminalPlatform = new ResourceTerminalPlatform("plc_as_web_terminal", Assembly.GetExecutingAssembly());
	}
}
