/*
 * ScrollViewer that hosts the gadget style previews and accepts gadget definitions dragged in from
 * elsewhere. The drag data is read under a fixed format key as a DragAndDropDataContext, and its
 * entries are reduced to gadget definitions. Drag enter and drag over both refuse the drop unless
 * there is at least one gadget and the AddHmiGraphicGadgetStyle command on the data context
 * accepts the list. A drop clears the selection and then adds the styles. A left click on the
 * viewer's own background starts a rubber band selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf.HmiDragAndDrop;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    public class GadgetStylesPreviewScrollViewer : ScrollViewer
    {
        #region Methods

        protected override void OnPreviewDragOver(DragEventArgs e)
        {
            base.OnPreviewDragOver(e);

            // Handle an empty list or any items being null (e.g. invalid drag targets) as well. 

            List<HmiGraphicGadgetDefinition> gadgets = GetDraggedItems(ExtractData(e.Data)).ToList();

            // The refusal is marked Handled, so later handlers do not overwrite the None effect.
            if (gadgets.Count == 0 || !gadgets.All(g => g != null))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                return;
            }

            var addHmiGraphicGadgetStyleCommand = GadgetStylesEditor.GetRoutedCommandForTarget(DataContext as ILocallyCommandable, GadgetStylesEditorCommands.AddHmiGraphicGadgetStyle);

            // On acceptance the effects are left as they arrived, so the drag source's allowed
            // effect applies.
            if (addHmiGraphicGadgetStyleCommand == null || !addHmiGraphicGadgetStyleCommand.CanExecute(gadgets))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        protected override void OnPreviewDragEnter(DragEventArgs e)
        {
            base.OnPreviewDragEnter(e);

            // Handle an empty list or any items being null (e.g. invalid drag targets) as well. 

            List<HmiGraphicGadgetDefinition> gadgets = GetDraggedItems(ExtractData(e.Data)).ToList();

            if (gadgets.Count == 0 || !gadgets.All(g => g != null))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                return;
            }

            var addHmiGraphicGadgetStyleCommand = GadgetStylesEditor.GetRoutedCommandForTarget(DataContext as ILocallyCommandable, GadgetStylesEditorCommands.AddHmiGraphicGadgetStyle);

            if (addHmiGraphicGadgetStyleCommand == null || !addHmiGraphicGadgetStyleCommand.CanExecute(gadgets))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns null when the format is absent or holds another type; GetDraggedItems turns that
        /// into an empty sequence.
        /// </summary>
        private DragAndDropDataContext ExtractData(IDataObject dataObject)
        {
            return dataObject.GetData("{A8636D1F-6900-4AE5-85F4-4AA41E86997A}") as DragAndDropDataContext;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            List<HmiGraphicGadgetDefinition> gadgets = GetDraggedItems(ExtractData(e.Data)).ToList();

            // An empty or unreadable drop adds nothing but still falls through to take focus.
            if (gadgets.Count > 0)
            {
                var locallyCommandableDataContext = DataContext as ILocallyCommandable;

                if (locallyCommandableDataContext != null)
                {
                    var updateSelectionCommand = GadgetStylesEditor.GetRoutedCommandForTarget(locallyCommandableDataContext, GadgetStylesEditorCommands.UpdateSelection);
                    var addHmiGraphicGadgetStyleCommand = GadgetStylesEditor.GetRoutedCommandForTarget(locallyCommandableDataContext, GadgetStylesEditorCommands.AddHmiGraphicGadgetStyle);

                    // The drop repeats the same CanExecute check that drag enter and drag over
                    // made, so a refused list adds nothing.
                    if (addHmiGraphicGadgetStyleCommand != null && addHmiGraphicGadgetStyleCommand.CanExecute(gadgets))
                    {
                        // A missing UpdateSelection command only skips the deselect; the styles
                        // are still added.
                        if (updateSelectionCommand != null)
                        {
                            // First deselect all existing selected items, then end with the selection of all dropped items.

                            updateSelectionCommand.Execute(null);
                        }

                        addHmiGraphicGadgetStyleCommand.Execute(gadgets);
                    }
                }
            }

            // Focus is taken after any drop, whether or not styles were added.
            if (!IsFocused)
                Focus();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Source equals this only when the press lands on the viewer itself, not on a preview
            // grid, whose clicks GadgetStylesEditor handles.
            if (e.Source == this)
            {
                var layer = AdornerLayer.GetAdornerLayer(this);

                // Without an adorner layer above the viewer no rubber band can be shown, so the
                // press does nothing more.
                if (layer != null)
                {
                    // Start rubber band selection.

                    var adorner = new GadgetStylesRubberbandAdorner(this, e.GetPosition(this));

                    // The adorner takes over the drag from here, and its OnEnd decides what gets
                    // selected.
                    layer.Add(adorner);
                }
            }

            if (!IsFocused)
                Focus();
        }

        private static IEnumerable<HmiGraphicGadgetDefinition> GetDraggedItems(DragAndDropDataContext data)
        {
            if (data == null)
                return Enumerable.Empty<HmiGraphicGadgetDefinition>();

            // Entries are projected to their DragTarget and only gadget definitions are kept, so
            // other dragged objects are dropped from the list.
            return data.DraggedEntries.Select(item => item.DragTarget).OfType<HmiGraphicGadgetDefinition>();
        }

        #endregion
    }
}
