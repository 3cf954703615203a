/*
 * Supplies four terminal platform descriptions to MEF composition. Each static field is exported
 * under the ITerminalPlatform contract, so an importer of that contract gets all four. Each one is
 * a ResourceTerminalPlatform built from a resource name and this assembly.
 */
using System.ComponentModel.Composition;
using System.Reflection;


namespace RALROVO.SharkPLC.IDE.Definitions.HwTerminalPlatformModel
{
    internal static class TerminalPlatforms
    {
        /// <summary>
        /// MEF supplies an exported field's value even when the field is private and static. Adding
        /// a platform means adding another exported field like these.
        /// </summary>
        [Export(typeof(ITerminalPlatform))]
        private static ITerminalPlatform m_HT3xx_TerminalPlatform = new ResourceTerminalPlatform( @"ht3xx_terminal", Assembly.GetExecutingAssembly());

        [Export(typeof(ITerminalPlatform))]
        private static ITerminalPlatform m_HT200_TerminalPlatform = new ResourceTerminalPlatform(@"ht200_terminal", Assembly.GetExecutingAssembly());

        [Export(typeof(ITerminalPlatform))]
        private static ITerminalPlatform m_HT102_TerminalPlatform = new ResourceTerminalPlatform(@"ht102_terminal", Assembly.GetExecutingAssembly());

        [Export(typeof(ITerminalPlatform))]
        private static ITerminalPlatform m_HT104_TerminalPlatform = new ResourceTerminalPlatform(@"ht104_terminal", Assembly.GetExecutingAssembly());
    }
}
