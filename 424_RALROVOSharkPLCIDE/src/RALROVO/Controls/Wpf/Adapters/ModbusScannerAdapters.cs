/*
 * Builds the adapter list for the Modbus scanner dialog. The local adapter makes the log's text
 * editor follow appended text, and the shared default and advanced adapters come after it. Cleanup
 * removes the TextChanged handler, and null is returned for any other view and model pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using ICSharpCode.AvalonEdit;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class ModbusScannerAdapters
    {
        private static readonly ViewToViewModelAdapter[] m_Adapters = new[]
        {
            new ViewToViewModelAdapter("scrollToEnd_adapter_scannerLog", (x, y) =>
                {
                    Action method = null;
                    if (x is TextEditor textEditor && y is RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog.ModbusScannerLog)
                    {
                        EventHandler handler = (sender, args) =>
                        {
                            // The view scrolls only while the selection start sits at the end of
                            // the text. For example, with length 120 and SelectionStart 120 it
                            // scrolls, but with SelectionStart 40 the view stays put.
                            if (textEditor.Document?.TextLength == textEditor.SelectionStart)
                            {
                                textEditor.ScrollToEnd();
                            }
                        };
                        textEditor.TextChanged += handler;
                        method = () => { textEditor.TextChanged -= handler; };
                    }
                    return method;
                }
            )
        };

        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = m_Adapters
            .Concat(ViewToViewModelAdapters.DefaultAdapters)
            .Concat(ViewToViewModelAdapters.AdvancedAdapters);
    }
}
