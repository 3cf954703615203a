/*
 * Supplies one view-to-view-model adapter that keeps a port monitor editor scrolled to its end
 * while text arrives, but only while the user's caret sits at the end. Given a
 * PortMonitorTextEditor and an IPortMonitorView, it subscribes to TextChanged and returns an
 * action that unsubscribes. For any other pair it returns null and hooks nothing.
 */
using System;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Views.PortMonitor;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class DefaultPortMonitorAdapters
    {
        public static readonly System.Collections.Generic.IEnumerable<ViewToViewModelAdapter> DefaultAdapters;

        private static readonly ViewToViewModelAdapter[] m_Adapters =
        {
            new ViewToViewModelAdapter("scrolltoend_adapter_pmdef", (control, instance) =>
            {
                var portMonitorControl = control as PortMonitorTextEditor;
                var portMonitorView = instance as IPortMonitorView;

                Action bindingAction = null;
                
                if (portMonitorControl != null && portMonitorView != null)
                {
                    EventHandler hnd = (sender, args) =>
                    {
                        // Nothing to follow while the editor has no document.
                        if (portMonitorControl?.Document == null)
                        {
                            return;
                        }
                        
                        // Without wrapping, following is active only when the selection starts at
                        // the last character.
                        var experience = portMonitorControl.Document.TextLength == portMonitorControl.SelectionStart;
                        // With wrapping, following is active when the caret is on the last line
                        // and nothing is selected.
                        var experience2 = portMonitorControl.WordWrap 
                                          && portMonitorControl.TextArea.Caret.Line == portMonitorControl.Document.LineCount
                                          && portMonitorControl.SelectionLength == 0;
                        
                        // && binds tighter than ||, so this reads (!WordWrap && experience) ||
                        // experience2.
                        if (!portMonitorControl.WordWrap && experience || experience2)
                        {
                            portMonitorControl.ScrollToEndFixed();
                        }
                    };
                    portMonitorControl.TextChanged += hnd;

                    // The returned action must run to detach the handler; otherwise the editor
                    // keeps referencing it.
                    bindingAction = () =>
                    {
                        portMonitorControl.TextChanged -= hnd;
                    };
                }

                return bindingAction;
            })
        };


        static DefaultPortMonitorAdapters()
        {
            DefaultAdapters = m_Adapters;

        }
    }
}
