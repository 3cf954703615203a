using RALROVO.Controls.Wpf;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;


namespace Resources
{

    public class HmiTemplateEditorView : ResourceDictionary, IComponentConnector, IStyleConnector
    {
        private bool _contentLoaded;

		/// <summary>
		/// TweakedDataGrid_MouseDown - this catches a click on the grey area below the DataGrid
		/// If the source of the click is the area below the DataGrid, then the item selection
		/// is cleared, so that no item is selected (and the move up/down buttons are disabled)
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="e">Mouse Down event args</param>
   		private void TweakedDataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
			System.Windows.Shapes.Rectangle original = e.OriginalSource as System.Windows.Shapes.Rectangle;
			if (original == null)
                return;

            // Find the template
			ScrollViewer scrollViewer = original.TemplatedParent as ScrollViewer;
			if (scrollViewer == null || scrollViewer.Name != "DG_ScrollViewer")
                return;

            // Find who sent the event, which should be a TweakedDataGrid, 
			DataGrid dg = sender as DataGrid;
			if (dg == null)
                return;

			dg.SelectedIndex = -1;
		}

        /// <summary>
        /// Event handler to subscribe to the PreviewKeyDown of the tweaked data grids
        /// Triggered by the 'escape' key, this clears the item selection, disables 
        /// the move up/move down buttons, and blocks the 'escape' from being processed
        /// by the grid, which would otherwise cancel a cell editing in mid-flight
        /// 
        /// Stops the currently selected item in the grid from being highlighted in blue,
        /// which it was doing because the escape key, although not cancelling the items
        /// selection, was cancelling the focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dg_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                var previewKeyDownHnd = new KeyEventHandler((source, args) =>
                {
                    if (args.Key == Key.Escape)
                    {
                        var sendingDg = args.Source as DataGrid;
                        if (sendingDg != null)
                            sendingDg.SelectedIndex = -1;
                    }
                });
                RoutedEventHandler unloadedHnd = null;
                unloadedHnd = new RoutedEventHandler((source, args) =>
                {
                    var sendingDg = source as DataGrid;
                    if (sendingDg != null)
                    {
                        sendingDg.Unloaded -= unloadedHnd;
                        sendingDg.PreviewKeyDown -= previewKeyDownHnd;
                    }
                });
                dg.PreviewKeyDown += previewKeyDownHnd;
                dg.Unloaded += unloadedHnd;
            }
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocater = new Uri("/RALROVO.SharkPLC.IDE.HmiEditor;component/views/editor/hmitemplateeditorview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            if (connectionId != 1)
                return;

            ((TweakedDataGrid)target).Loaded += this.dg_Loaded;
            ((TweakedDataGrid)target).MouseDown += TweakedDataGrid_MouseDown;
        }
    }

}
