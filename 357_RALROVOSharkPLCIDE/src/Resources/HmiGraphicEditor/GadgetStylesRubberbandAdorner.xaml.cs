/*
 * Rubber band adorner for the gadget style previews. When the band ends, it builds a rectangle
 * from the recorded start and end points. It finds the first ItemsControl below the adorned
 * element and gathers every item whose rendered container overlaps that rectangle. The list goes
 * to the UpdateSelection command on the adorned element's data context. Bounds are compared in the
 * adorned element's coordinates, the same space the band points were taken in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.Resources.HmiGraphicEditor
{
    public class GadgetStylesRubberbandAdorner : RubberbandAdornerBase<FrameworkElement>
    {
        public GadgetStylesRubberbandAdorner(FrameworkElement target, Point startingPoint)
            : base(target, startingPoint)
        { }

        protected override void OnEnd()
        {
            // Nothing is selected unless the base class recorded both a start and an end point.
            if (!m_StartPoint.HasValue || !m_EndPoint.HasValue)
                return;

            // Rect built from two corners covers any drag direction: start (50,40) with end
            // (10,10) gives X 10, Y 10, width 40, height 30.
            var r = new Rect(m_StartPoint.Value, m_EndPoint.Value);

            var locallyCommandableDataContext = m_AdornerTarget.DataContext as ILocallyCommandable;

            if (locallyCommandableDataContext != null)
            {
                // This is the same lookup GadgetStylesEditor.GetRoutedCommandForTarget performs.
                var updateSelectionCommand = locallyCommandableDataContext.Commands.OfType<IRoutedCommandAttacheable>().FirstOrDefault(c => c.Command == GadgetStylesEditorCommands.UpdateSelection) as ICommand;

                if (updateSelectionCommand != null)
                {
                    // In the HmiGraphicEditor only the primary GadgetStylePreview (not the compact preview) has an associated adorner. But
                    // independent of that context being an ItemsControl we now need to look for the GadgetStylePreview first. If not found
                    // nothing will be selected.

                    var itemsControl = m_AdornerTarget.GetFirstChild<ItemsControl>();

                    // ToList runs the lazy search once before execution, and an empty list is
                    // still passed to the command.
                    var items = GetItemsInSelection(r, itemsControl).ToList();

                    updateSelectionCommand.Execute(items);
                }
            }
        }

        private IEnumerable<object> GetItemsInSelection(Rect rubberBand, ItemsControl itemsControl)
        {
            if (itemsControl != null)
            {
                if (!itemsControl.HasItems)
                    yield break;

                // GetDescendantBounds returns Rect.Empty when nothing under the control has
                // rendered content, which skips all items.
                var extents = VisualTreeHelper.GetDescendantBounds(itemsControl);

                if (!extents.Equals(Rect.Empty))
                {
                    if (!itemsControl.HasItems)
                        yield break;

                    // Transform to find global location of itemsControl's outer bounds.

                    var transformToRoot = itemsControl.TransformToAncestor(m_AdornerTarget);

                    extents = transformToRoot.TransformBounds(extents);

                    // If the whole control misses the band, the per-item checks are skipped.
                    if (rubberBand.IntersectsWith(extents))
                    {
                        foreach (var item in itemsControl.Items)
                        {
                            // Items with no generated container get null here and are skipped, so
                            // they are never selected.
                            var containerVisual = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as Visual;

                            if (containerVisual != null)
                            {
                                extents = VisualTreeHelper.GetDescendantBounds(containerVisual);

                                if (!extents.Equals(Rect.Empty))
                                {
                                    // Container bounds are mapped container to ItemsControl to
                                    // adorned element, matching the band's coordinate space.
                                    extents = transformToRoot.TransformBounds(containerVisual.TransformToAncestor(itemsControl).TransformBounds(extents));

                                    // Any overlap counts; an item need not lie fully inside the
                                    // band.
                                    if (rubberBand.IntersectsWith(extents))
                                        yield return item;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
