using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Folding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Controls.Adapters
{
    //[Comments: Custom adapter]
    /// <summary>
    /// Adapter empowering the behaviour of the MQTT parser editor.
    /// </summary>
    internal static class CustomAdaptersMqtt
    {
        //
        // dummy key for keyed singleton update activity
        //
        /// <summary>
        /// A key for updating property state.
        /// </summary>
        private static readonly object m_LineColumnPositionUpdateKey = new object();

        //
        // updater method for MQTT parser editor
        //
        /// <summary>
        /// A method for updating line and column location on view.
        /// </summary>
        /// <param name="editorView">Dialog</param>
        /// <param name="editor">Editor</param>
        //[Comments: Track editor position]
        private static void UpdatePosition(MqttParserEditorDialog editorView,
                                                            TextEditor editor)
        {
            // Runs only when no other update with the same key is active, so nested or overlapping
            // caret updates are skipped.
            if (KeyedSingletonActivityContext.TryCreate(m_LineColumnPositionUpdateKey, out var activityContext))
            {
                using (activityContext)
                {
                    //[Comments: Get relative location and update position on view]
                    var relativeLocation = editor.Document.GetLocation(editor.CaretOffset);
                    // Passes the line and the raw caret offset, not the column.
                    editorView.UpdatePosition(relativeLocation.Line, editor.CaretOffset);
                }
            }
        }

        //[Comments: Custom adapters]
        //
        // adapter extending behaviour for MQTT parser editor
        //
        public static readonly ViewToViewModelAdapter AvalonDockMQTTParserPreviewAdapter = new ViewToViewModelAdapter("mqttparsereditor_adapter",
            (x, y) =>
            {
                //[Comments: Adapters target]
                if (x is not TextEditor editor || y is not MqttParserEditorDialog editorView) return null;

                //[Comments: Transfer control]
                editorView.SetTextEditor(editor);

                //[Comments: Install folding]
                var folding = FoldingManager.Install(editor.TextArea);
                // The dialog keeps the folding manager; the cleanup callback uninstalls it.
                editorView.RegisterFoldingManager(folding);

                //[Comments: Event handling features for scripting]
                //
                // multiple behaviours extending an editor view is executed in a single perform cycle
                // however the task for changed in text are diverted into async queue, so after a change event,
                // feature is required to sink (TextChanged += eventHnd) hnd
                //
                EventHandler textChangedHnd = null;
                // The handler detaches itself and clears the editor's data context once the dialog
                // or its document is gone, because a change can arrive from the queue after the
                // view is released.
                textChangedHnd = (sender, args) =>
                {
                    if (editorView == null || editorView.Document == null)
                    {
                        ((TextEditor)sender).TextChanged -= textChangedHnd;
                        // Clears the data context only while it still points at this dialog, so a
                        // context set by someone else is left untouched.
                        if (((TextEditor)sender).DataContext == editorView) ((TextEditor)sender).DataContext = null;

                        editorView = null;
                        return;
                    }

                    // Runs on every text change while the dialog and its document exist.
                    editorView.OnTextChanged();
                };

                //[Comments: Attach renderers and handlers]
                editor.TextArea.TextView.BackgroundRenderers.Add(new ErrorHighlightGenerator(editorView));
                // Subscribed after the highlighter is added, so both are in place before the first
                // change event.
                editor.TextChanged += textChangedHnd;

                //[Comments: Update feature handlers]
                Action updateCaret = () =>
                {
                    //
                    // on update caret, click on the editor and move the caret to mouse location
                    //
                    var p = editor.GetPositionFromPoint(Mouse.GetPosition(editor));
                    // A null result means the mouse is not over text, and the caret stays where it
                    // was.
                    if (p != null) editor.TextArea.Caret.Position = p.Value;
                };

                // The position update is posted to the UI context instead of running inline on the
                // caller's thread.
                Action updateLocation = () =>
                {
                    //
                    // updting line and column position is an async task, because
                    // the callbacks against the target framework is not invoked on main UI thread
                    //
                    //[Comments: Track editor position]
                    GlobalContext.UIContext.Post(_ => UpdatePosition(editorView, editor));
                };

                //
                // updating caret on every position change also.
                // but only it is needed if mouse click is desired to be followed.
                //
                EventHandler caret_PositionChangedHandler = (s, e) =>
                {
                    // Every caret move, whether from keys or clicks, triggers a posted position
                    // update.
                    updateLocation();
                };
                editor.TextArea.Caret.PositionChanged += caret_PositionChangedHandler;

                //[Comments: Editor mouse event]
                MouseButtonEventHandler editor_MouseDownHandler = (sender, args) =>
                {
                    // Only a right button press moves the caret to the mouse; left clicks keep the
                    // editor's default handling.
                    if (args.RightButton == MouseButtonState.Pressed) updateCaret();
                };
                // Registered with handledEventsToo set to true, so the handler runs even after
                // another element marks the event handled.
                editor.AddHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler, true);

                //[Comments: Return closure callback]
                return () =>
                {
                    //[Comments: Detach handlers]
                    editor.TextChanged -= textChangedHnd;
                    // Each handler added above is removed here; the text handler may already have
                    // detached itself, and removing it again does no harm.
                    editor.RemoveHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler);

                    //[Comments: Remove folding]
                    if (folding != null) FoldingManager.Uninstall(folding);

                    //[Comments: Detach caret handler]
                    editor.TextArea.Caret.PositionChanged -= caret_PositionChangedHandler;

                    //[Comments: Clear remained renderers]
                    foreach (var e in editor.TextArea.TextView.ElementGenerators.OfType<IDisposable>()) e.Dispose();
                };

            });

        /// <summary>
        /// An enumerator for sharing adapters into an application.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> Adapters = new[]
        {
            AvalonDockMQTTParserPreviewAdapter

        }.Concat(ViewToViewModelAdapters.DefaultAdapters)
         .Concat(ViewToViewModelAdapters.AdvancedAdapters)
         .ToArray();
    }
}
