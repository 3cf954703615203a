/*
 * Provides one view-to-view-model adapter, named "scrolltoend_adapter2", that keeps an AvalonEdit
 * text editor scrolled to its end as text arrives, but only when the editor is paired with a
 * PortMonitorModbus view. It attaches a TextChanged handler and returns an action that detaches
 * it.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class ModbusPortMonitorAdapters
    {
        private static readonly ViewToViewModelAdapter[] m_Adapters = new ViewToViewModelAdapter[]
        {
            new ViewToViewModelAdapter("scrolltoend_adapter2", (x,y) =>
                {
                    if(x is ICSharpCode.AvalonEdit.TextEditor rtb && y is SharkPLC.IDE.Views.PortMonitor.PortMonitorModbus pm)
                    {
                        EventHandler hnd = (sender, args) => 
                        {
                            // Scrolls only when the caret is at the end of the text, so a caret
                            // moved back into earlier text keeps the view in place.
                            if (rtb.Document.TextLength == rtb.SelectionStart)
                            {
                                rtb.ScrollToEnd();
                            }
                        };

                        rtb.TextChanged += hnd;
                        return ()=> 
                        {
                            rtb.TextChanged -= hnd;
                        };
                    }

                    // A mismatched pair attaches nothing, so no detach action is returned.
                    return (Action)null;
                })
        };

        /// <summary>
        /// The same array is exposed as the default adapter set.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters;
    }
}
