/*
 * Defines named adapters that link a diagram view to its view model. Each adapter takes a view and
 * a view model and returns a cleanup action, or null when the pair does not match. One adapter
 * binds a diagram element's selected state to the view model, and another attaches drop handling
 * when the view model is an FbdEditor. The static constructor puts these ahead of the default
 * adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.Diagrams.Wpf;
using RALROVO.SharkPLC.IDE.Controls;
using RALROVO.SharkPLC.IDE.Views.FbdEditor;
using RALROVO.SharkPLC.IDE.Views.FbdEditor.Tools;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class CustomAdapters
    {
        public static readonly IEnumerable<ViewToViewModelAdapter> DiagramAdapters;
        /// <summary>
        /// This set reuses AdvancedAdapters and does not include the diagram adapters below.
        /// </summary>
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters = ViewToViewModelAdapters.AdvancedAdapters;

        private static readonly ViewToViewModelAdapter[] m_DiagramAdapters = new[]
        {
            new ViewToViewModelAdapter("selectable_adapter", (x, y) =>
            {
                var element = x as DiagramElementBase;
                var selectable = y as ISelectable;
                Action removeBinding = null;
                // Any other pair returns null, so there is nothing to undo.
                if(element != null && selectable != null)
                {
                    BindingOperations.SetBinding(element, DiagramComponent.SelectedProperty, new Binding(nameof(selectable.IsSelected)) { Source = selectable });
                    removeBinding = () =>
                    {
                        BindingOperations.ClearBinding(element, DiagramComponent.SelectedProperty);
                    };
                }
                return removeBinding;
            }),
            new ViewToViewModelAdapter("drop_adapter", (x, y) =>
            {
                var element = x as UIElement;
                Action removeBinding = null;
                if (element != null)
                {
                    if (y is FbdEditor)
                    {
                        var fbdEditor = y as FbdEditor;
                        // Dropped content is pasted through the editor's diagram interaction tool.
                        var dropHelper = new DropHelper(element, new DropPasteMethod(fbdEditor.dgMain.DiagramInteraction as GraphDefaultMultiTool));
                        removeBinding = () =>
                        {
                            y.ToString();
                            // Disposing the helper removes the drop handling from the element.
                            dropHelper.Dispose();
                        };
                    }
                }

                return removeBinding;
            })
        };

        static CustomAdapters()
        {
            // Concat is lazy, so these two adapters are enumerated first, followed by the current
            // default set.
            DiagramAdapters = m_DiagramAdapters.Concat(ViewToViewModelAdapters.DefaultAdapters);
        }
    }
}
