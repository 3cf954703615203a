/*
 * Connects an AvalonEdit text editor to the text parser preview dialog's view model. The adapter
 * hides space and tab marks, turns off web and email links, installs code folding and passes each
 * text edit on to the view model. It also moves the caret to the mouse on a right-click. It
 * returns an action that removes these hooks again. The public adapter list puts this adapter in
 * front of the shared default and advanced adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.SharkPLC.IDE.Views.Dialog.TextParserPreview;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Search;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Controls.Adapters
{
    // Binds the text editor of the text parser preview to its view model
    internal static class CustomAdaptersTextParser
    {
        /// <summary>
        /// The factory gets the view as x and the view model as y. It returns null when either cast
        /// fails; otherwise it returns a detach action that undoes what it attached.
        /// </summary>
        public static readonly ViewToViewModelAdapter AvalonDockTextParserPreviewAdapter =
            new ViewToViewModelAdapter("textparserpreview_adapter", (x, y) =>
            {
                var editor = x as TextEditor;
                var editorView = y as TextParserPreviewDialog;
                if (editor == null || editorView == null)
                {
                    return null;
                }
                // Hide control characters (spaces, tabs)
                var showControlCharacters = false;
                editor.Options.ShowSpaces = showControlCharacters;
                editor.Options.ShowTabs = showControlCharacters;
                // Disable internet links
                const bool enableLinks = false;
                editor.Options.EnableHyperlinks = enableLinks;
                editor.Options.EnableEmailHyperlinks = enableLinks;
                // Cast and install folding
                var enableFolding = true;
                FoldingManager foldingManager = null;
                if (enableFolding)
                {
                    // The manager is passed to the view model so it can update the foldings, and
                    // is kept in the closure so the detach action can uninstall it.
                    foldingManager = FoldingManager.Install(editor.TextArea);
                    editorView.RegisterFoldingManager(foldingManager);
                }
                // Hook TextChanged event
                EventHandler textChangedHnd = null;
                // The handler is first declared as null so that the lambda can refer to itself
                // when it unsubscribes.
                textChangedHnd = (sender, args) =>
                {
                    // Once the view model or its PreviewDocument is gone, the handler unsubscribes
                    // itself. It clears the DataContext only if it still points at this view
                    // model, so a newer binding is left alone.
                    if (editorView == null || editorView.PreviewDocument == null)
                    {
                        ((TextEditor)sender).TextChanged -= textChangedHnd;
                        if (((TextEditor)sender).DataContext == editorView)
                        {
                            ((TextEditor)sender).DataContext = null;
                        }
                        editorView = null;
                        return;
                    }
                    editorView.OnTextChanged();
                };
                editor.TextChanged += textChangedHnd;
                // Allow static right click cursor positioning 
                Action updateCaret = () =>
                {
                    // The position is null when the pointer is not over text, and then the caret
                    // stays where it is.
                    var pos = editor.GetPositionFromPoint(Mouse.GetPosition(editor));
                    // Update the cursor position
                    if (pos == null) return;
                    editor.TextArea.Caret.Position = pos.Value;
                };
                // Assign editor the mouse down handler for updateCaret mentioned above
                MouseButtonEventHandler editor_MouseDownHandler = (sender, args) =>
                {
                    if(args.RightButton == MouseButtonState.Pressed)
                    {
                        updateCaret();
                    }
                };
                // The true argument makes the handler run even if another handler has already
                // marked the preview event as handled.
                editor.AddHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler, true);
                // Detach the editor from the view model
                return () =>
                {
                    editor.TextChanged -= textChangedHnd;
                    editor.RemoveHandler(Mouse.PreviewMouseDownEvent, editor_MouseDownHandler);
                    if (foldingManager != null) FoldingManager.Uninstall(foldingManager);
                    // Disposes every element generator on the text view that implements
                    // IDisposable.
                    editor.TextArea.TextView.ElementGenerators.OfType<IDisposable>().ToDisposable().Dispose();
                };
            });

        /// <summary>
        /// Built once when the type is initialized; ToArray keeps the concatenation from being
        /// evaluated again on each enumeration.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> Adapters = new[]
            {
                AvalonDockTextParserPreviewAdapter
            }.Concat(ViewToViewModelAdapters.DefaultAdapters)
             .Concat(ViewToViewModelAdapters.AdvancedAdapters).ToArray();
    }
}
