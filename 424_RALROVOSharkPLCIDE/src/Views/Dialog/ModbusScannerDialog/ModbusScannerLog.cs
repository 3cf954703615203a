/*
 * Holds the scan log as an AvalonEdit text document that other code fills and clears through two
 * static events. Each published ModbusScanEntry is appended as a line, the clear event empties the
 * text, and Header gives localized column titles in the order an entry's ToString uses.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using ICSharpCode.AvalonEdit.Document;
using Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Views.Dialog.ModbusScannerDialog
{
    internal sealed class ModbusScannerLog : ViewModelBase, IGuiContextProvider
    {
        /// <summary>
        /// These events are static, so every instance subscribes to the same events, and one
        /// publish reaches all logs that have been created.
        /// </summary>
        public static readonly EventDefinition<object> ClearEvent = new EventDefinition<object>();
        public static readonly EventDefinition<ModbusScanEntry> AddEvent = new EventDefinition<ModbusScanEntry>();

        public static string Header => SH.Format("{0}|{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}",
                                                 GT._("Time"),
                                                 GT._("Port"),
                                                 GT._("Baudrate"),
                                                 GT._("Parity"),
                                                 GT._("Stop bits"),
                                                 GT._("Data bits"),
                                                 GT._("Function"),
                                                 GT._("Address"),
                                                 GT._("Starting element"),
                                                 GT._("Element count"));

        public TextDocument Document { get; private set; }

        public ModbusScannerLog()
        {
            ClearEvent.Subscribe(_ =>
            {
                Document.Text = "";
            });

            AddEvent.Subscribe(entry =>
            {
                // A non-empty document gets a newline and then the entry at the end of its last
                // line, so the text has no leading blank line.
                if (Document.TextLength > 0)
                    Document.Insert(Document.GetLineByNumber(Document.LineCount).EndOffset,
                                    Environment.NewLine + entry);
                else
                    Document.Insert(0, entry.ToString());
            });

            // An undo limit of 0 keeps repeated appends from piling up undo records.
            Document = new TextDocument();
            Document.UndoStack.SizeLimit = 0;
        }
    }
}
