/*
 * Main IDE window. A close request made outside a command context is cancelled and reissued as the
 * ApplicationExit command through the UI context. Once the docking manager loads, the window
 * invokes the LoadLayout command, and after each layout change it reinstalls bindings for every
 * anchorable.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf.Adapters;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Documents;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace RALROVO.SharkPLC.IDE.Shell
{
    /// <summary>
    /// Interaktionslogik für Shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        public Shell()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A null CommandContext.Current marks a close that no command started; a close raised
            // from within the exit command has a context and goes ahead.
            if (CommandContext.Current == null)
            {
                e.Cancel = true;
                // Posted rather than run inline, so the exit command runs after this Closing
                // handler has returned.
                GlobalContext.UIContext.Post(_ =>
                {
                    using (new CommandContext(BaseCommands.ApplicationExit,true))
                    {
                        BaseCommands.ApplicationExit.InvokeIfCan(null);
                    }
                },null);
            }
            base.OnClosing(e);
        }

        private void DockingManager_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher so the layout command runs after the Loaded handler
            // returns.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                RALROVO.ApplicationModel.Definitions.Commands.BaseCommands.LoadLayout.InvokeIfCan(null);
            }));
        }

        private void DockingManager_LayoutChanged(object sender, System.EventArgs e)
        {
            var dockingManager = sender as DockingManager;
            // Walks all descendants of the current layout, so anchorables nested at any depth are
            // bound.
            foreach (var layoutAnchorable in dockingManager.Layout.Descendents().OfType<LayoutAnchorable>())
            {
                Adapters.InstallBindings(dockingManager,layoutAnchorable);
            }
        }
    }
}
