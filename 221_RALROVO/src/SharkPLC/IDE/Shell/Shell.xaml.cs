/*
 * Serves as the shell's main window. Closing the window with no command context active is
 * cancelled and turned into the application-exit command, which runs inside a new context. Each
 * layout change of the docking manager reinstalls adapter bindings on every anchorable found
 * anywhere in the layout.
 */
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf.Adapters;
using RALROVO.Core.Extensions;
using System.Windows;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Shell
{
    public partial class Shell : Window
    {
        public Shell()
        {
            this.InitializeComponent();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // A close that starts inside a command context is not cancelled here and proceeds
            // through the base handler.
            if (CommandContext.Current == null)
            {
                e.Cancel = true;
                using (new CommandContext(BaseCommands.ApplicationExit, true))
                    BaseCommands.ApplicationExit.InvokeIfCan(null);
            }

            base.OnClosing(e);
        }

        private void DockingManager_LayoutChanged(object sender, System.EventArgs e)
        {
            var mngr = sender as DockingManager;
            // Descendents walks the whole layout tree, so anchorables in floating or nested panes
            // get their bindings too.
            foreach (var anch in mngr.Layout.Descendents().OfType<LayoutAnchorable>())
            {
                Adapters.InstallBindings(mngr, anch);
            }
        }
    }
}
