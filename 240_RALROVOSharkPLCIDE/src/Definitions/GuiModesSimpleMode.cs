/*
 * Declares the simple GUI mode identity and exports it through MEF, so other parts can import it
 * or test IsCurrent against it.
 */
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class GuiModesSimpleMode
    {
        /// <summary>
        /// Simple mode 
        /// </summary>
        [Export]
        public static readonly ModeIdentity SimpleMode = new ModeIdentity("guimode.simple");  
    }
}
