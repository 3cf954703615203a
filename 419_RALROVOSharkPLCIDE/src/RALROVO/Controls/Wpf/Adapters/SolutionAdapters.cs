/*
 * Builds the view-to-view-model adapter list. Each of four named adapters takes a view element and
 * a view model, wires a behavior when both have the needed types, and returns an Action that
 * undoes it, or null when nothing was wired. The four cover drag copy, drop paste, scrolling a
 * text editor to its end on each change, and sharing a FlowDocument with a rich text box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Views.Console;
using RALROVO.SharkPLC.IDE.Views.FBExplorer;
using Dw = System.Windows.DependencyObject;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class SolutionAdapters
    {
        private static readonly ViewToViewModelAdapter[] m_Adapters =
        {
            new ViewToViewModelAdapter("drag_adapter", (x, y) =>
            {
                var dragDev = x as System.Windows.UIElement;
                Action removeDragSource = null;
                // Drag is wired only when the view model is selectable, copy-pasteable and an
                // explorer drag source; otherwise no helper is made and null is returned.
                if(dragDev != null && y is ISelectable && y is ICopyPaste && y is IExplorerDragSource)
                {
                    var dragMethod = new DragCopyMethod(y as ICopyPaste);
                    var dragHelper = new DragHelper(dragDev, dragMethod);
                    // The returned action disposes the helper, which removes the drag wiring.
                    removeDragSource = () =>
                    {
                        dragHelper.Dispose();
                    };
                }
                return removeDragSource;
            } ),


            new ViewToViewModelAdapter("drop_adapter", (x,y) =>
            {
                var dropDev = x as System.Windows.UIElement;
                Action removeDropSource = null;
                if(dropDev != null)
                {
                    if(y is IActivable || y is ISelectable)
                    {
                        // Beyond being activable or selectable, dropping needs the view model to
                        // be an FBItemView that supports copy-paste.
                        if(y is ICopyPaste && y is FBItemView)
                        {
                            var dropMethod = (IDrop)new DropPasteMethod(y as ICopyPaste);
                            var dropHelper = new DropHelper(dropDev, dropMethod);
                            removeDropSource = () =>
                            {
                                var o = y.ToString();
                                dropHelper.Dispose();
                            };
                        }
                    }
                }
                return removeDropSource;
            }),


            new ViewToViewModelAdapter("scrolltoend_adapter", (x, y) =>
            {
                var rtb = x as ICSharpCode.AvalonEdit.TextEditor;
                var c = y as TextConsoleViewBase2;
                Action removeView = null;
                if(rtb != null && c != null)
                {
                    // The handler closes over rtb, and this same delegate instance must be kept so
                    // the later unsubscribe removes it.
                    EventHandler hnd = (sender, args) =>
                    {
                        rtb.ScrollToEnd();
                    };
                    rtb.TextChanged += hnd;
                    removeView = () =>
                    {
                        rtb.TextChanged -= hnd;
                    };
                }
                return removeView;
            }),


            new ViewToViewModelAdapter("texteditor_adapter", (x, y) =>
            {
                var rtb = x as System.Windows.Controls.RichTextBox;
                var console = y as RALROVO.ApplicationModel.Infrastructure.ITextView<System.Windows.Documents.FlowDocument>;
                Action removeView = null;
                if(rtb != null && console != null)
                {
                    // Sharing the view model's FlowDocument means edits in the box change that
                    // document directly; each TextChanged is also forwarded to UpdateText.
                    rtb.Document = console.Document;

                    System.Windows.Controls.TextChangedEventHandler hnd = (sender, args) =>
                    {
                        console.UpdateText(args);
                    };
                    rtb.TextChanged += hnd;
                    removeView = () =>
                    {
                        // Swapping in an empty FlowDocument releases the shared one, because a
                        // FlowDocument can belong to only one RichTextBox at a time.
                        rtb.Document = new System.Windows.Documents.FlowDocument();
                        rtb.TextChanged -= hnd;
                    };
                }
                return removeView;
            } ),
        };
        /// <summary>
        /// Concat keeps the order, so these four adapters come first, followed by the library's
        /// default and advanced adapters. The sequence is deferred and is re-enumerated each time
        /// it is read.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters
                                                                               .Concat(ViewToViewModelAdapters.DefaultAdapters)
                                                                               .Concat(ViewToViewModelAdapters.AdvancedAdapters);
    }
}
