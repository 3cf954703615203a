/*
 * The main IDE window routes closing through the application-exit command, and every layout change
 * re-installs bindings on all anchorables in the dock layout.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace RALROVO.SharkPLC.IDE.Shell
{
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A close with no current CommandContext is cancelled and replaced by ApplicationExit,
            // run inside a new CommandContext; when a context is already current, the close is
            // left to proceed.
            if (CommandContext.Current == null)
            {
                e.Cancel = true;
                using (new CommandContext(BaseCommands.ApplicationExit, true))
                {
                    BaseCommands.ApplicationExit.InvokeIfCan(null);
                }
            }
            base.OnClosing(e);
        }

        private void DockingManager_LayoutChanged(object sender, EventArgs e)
        {
            DockingManager dockingManager = sender as DockingManager;
            // Descendents walks the whole layout tree, so anchorables in nested panes are covered
            // too, and bindings are installed again on each layout change.
            foreach (LayoutAnchorable layoutAnchorable in dockingManager.Layout.Descendents().OfType<LayoutAnchorable>())
            {
                RALROVO.Controls.Wpf.Adapters.Adapters.InstallBindings(dockingManager, layoutAnchorable);
            }
        }
    }
}
