/*
 * Exports through MEF one external terminal platform, built from an embedded-resource name in the
 * executing assembly.
 */
using System.ComponentModel.Composition;
using System.Reflection;

namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{
    internal static class TerminalPlatforms
    {
        [Export(typeof(ITerminalPlatform))]
        private static ITerminalPlatform m_External_TerminalPlatform = new ResourceTerminalPlatform(@"RALROVO.SharkPLC.IDE.HmiGraphicEditor.Resources.HWTerminalCapabilities.external_terminal.xml", Assembly.GetExecutingAssembly(), true);
    }
}
