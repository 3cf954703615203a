/*
 * Exports one ModeIdentity, keyed "guimode.normal", to MEF composition as the normal GUI mode.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using System.ComponentModel.Composition;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class GuiModes
    {
        [Export]
        public static readonly ModeIdentity NormalMode = new ModeIdentity("guimode.normal");
    }
}
