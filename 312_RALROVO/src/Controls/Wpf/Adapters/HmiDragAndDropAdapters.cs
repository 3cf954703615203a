/*
 * Supplies the adapters that wire HMI drag and drop into views. The drag adapter applies only to a
 * DataGridRow whose view model is an IHmiDragSource. The drop adapter applies to any
 * FrameworkElement whose model is an IHmiDropTarget. Each wraps the element and model in a helper
 * and returns that helper's Dispose as the detach action. These two come ahead of the shared
 * default and advanced adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALROVO.ApplicationModel;
using RALROVO.Controls.Wpf.HmiDragAndDrop;

namespace RALROVO.Controls.Wpf.Adapters
{
    public static class HmiDragAndDropAdapters
    {
        private static readonly ViewToViewModelAdapter[] m_Adapters =
        {
            new ViewToViewModelAdapter
            (
                "hmi_drag_adapter",
                (x, y) =>
                {
                    var dataGridrow = x as DataGridRow;
                    Action detachAction = null;

                    if (dataGridrow != null
                        &&
                        y is IHmiDragSource)
                    {
                        // The helper's lifetime belongs to whoever calls the detach action:
                        // invoking it disposes the helper.
                        detachAction = new HmiDragHelper(dataGridrow, y as IHmiDragSource).Dispose;
                    }

                    return detachAction;
                }
            ),
            new ViewToViewModelAdapter
            (
                "hmi_drop_adapter",
                (x, y) =>
                {
                    var elem = x as FrameworkElement;
                    Action detachAction = null;

                    if (elem != null
                        &&
                        y is IHmiDropTarget)
                    {
                        // Any FrameworkElement qualifies here, unlike the drag side, which needs a
                        // row.
                        detachAction = new HmiDropHelper(elem, y as IHmiDropTarget).Dispose;
                    }

                    return detachAction;
                }
            )
        };

        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters =
            m_Adapters
                .Concat(ViewToViewModelAdapters.DefaultAdapters)
                .Concat(ViewToViewModelAdapters.AdvancedAdapters);
    }
}
