/*
 * Wires an AvalonEdit text editor to a ProcessorTemplateEditorDialog and publishes the adapter
 * list that views of that dialog use. The adapter hands the editor and a folding manager to the
 * dialog, forwards text changes, draws error highlights, and sends caret positions back to the
 * dialog. A right click first moves the caret to the mouse point, so the position update follows
 * it. The returned action undoes the subscriptions when the view and model are unbound. Caret
 * updates are queued on the UI context and go through a keyed guard, so an overlapping update is
 * dropped rather than run twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace RALROVO.SharkPLC.IDE.Controls.Adapters
{
    public static class ProcessorTemplateEditorAdapters
    {
        /// <summary>
        /// The delegate receives the view object and the model object and returns a cleanup action,
        /// or null when the pair does not match.
        /// </summary>
        public static readonly ViewToViewModelAdapter ProcessorTempalteAdapter = new("texteditor_adapter_processortemplate", (x, y) =>
        {
            // Any other combination of view and model is left alone, and no cleanup action is
            // returned.
            if (x is not TextEditor editor || y is not ProcessorTemplateEditorDialog editorView)
            {
                return null;
            }

            editorView.SetTextEditor(editor);
            // The folding manager is created here so the cleanup action below can uninstall the
            // same instance.
            FoldingManager foldingManager = FoldingManager.Install(editor.TextArea);
            editorView.RegisterFoldingManager(foldingManager);

            EventHandler textChangedHnd = null;
            textChangedHnd = (sender, args) =>
            {
                // Once the dialog or its Document is gone, the handler unsubscribes itself. It
                // clears the editor's DataContext only if that still points at this dialog, so a
                // DataContext that has since been rebound is kept.
                if (editorView is null || editorView.Document is null)
                {
                    ((TextEditor)sender).TextChanged -= textChangedHnd;
                    if (ReferenceEquals(((TextEditor)sender).DataContext, editorView))
                    {
                        ((TextEditor)sender).DataContext = null;
                    }

                    editorView = null;
                }
                else
                {
                    editorView.OnTextChanged();
                }
            };

            // Error highlights are drawn as a background layer under the text, and the renderer
            // reads its data from the dialog.
            editor.TextArea.TextView.BackgroundRenderers.Add(new ErrorHighlightGenerator(editorView));

            editor.TextChanged += textChangedHnd;

            Action updateCaret = () =>
            {
                TextViewPosition? position = editor.GetPositionFromPoint(Mouse.GetPosition(editor));
                if (position != null) editor.TextArea.Caret.Position = (TextViewPosition)position;
            };

            void updateLocation()
            {
                // Posting queues the update instead of running it inside the caret event, so the
                // dialog reads the caret once the current change has finished.
                GlobalContext.UIContext.Post(_ => UpdatePosition(editorView, editor), null);
            }

            EventHandler caret_PositionChangedHandler = (s, e) => updateLocation();
            editor.TextArea.Caret.PositionChanged += caret_PositionChangedHandler;

            MouseButtonEventHandler editor_MouseDownHandler = (sender, args) =>
            {
                if (args.RightButton == MouseButtonState.Pressed) updateCaret();
            };
            // Passing true makes the handler run even after another handler has marked the
            // mouse-down as handled.
            editor.AddHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler, true);


            // The cleanup action reverses each subscription made above, in roughly the same order.
            return () =>
            {
                editor.TextChanged -= textChangedHnd;
                editor.RemoveHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler);

                if (foldingManager is not null)
                {
                    FoldingManager.Uninstall(foldingManager);
                }

                editor.TextArea.Caret.PositionChanged -= caret_PositionChangedHandler;

                // Every element generator on the text view that implements IDisposable is
                // disposed.
                foreach (IDisposable disposable in editor.TextArea.TextView.ElementGenerators.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }
            };
        });


        /// <summary>
        /// This adapter comes before the shared default and advanced adapters. ToArray builds the
        /// sequence once, at type initialisation.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> Adapters = new[] { ProcessorTempalteAdapter }
            .Concat(ViewToViewModelAdapters.DefaultAdapters)
            .Concat(ViewToViewModelAdapters.AdvancedAdapters)
            .ToArray();


        //Tries to update the position in the dialog. If it is not possible to update, the update will be skipped
        private static readonly object m_LineColumnPositionUpdateKey = new(); //needs to be a new object so its unique
        /// <summary>
        /// Reports the caret line and offset to the dialog. If another update already holds the
        /// guard key, this call does nothing.
        /// </summary>
        private static void UpdatePosition(ProcessorTemplateEditorDialog editorView, TextEditor editor)
        {
            if (KeyedSingletonActivityContext.TryCreate(m_LineColumnPositionUpdateKey, out var disposable))
            {
                using (disposable)
                {
                    TextLocation location = editor.Document.GetLocation(editor.CaretOffset);
                    editorView.UpdatePosition(location.Line, editor.CaretOffset);
                }
            }
        }
    }
}
