/*
 * Exposes the shared default adapters followed by the advanced ones for replicate-value views,
 * with no adapters of its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel;


namespace RALROVO.Controls.Wpf.Adapters
{
    public static class ReplicateValueAdapters
    {
        public static readonly IEnumerable<ViewToViewModelAdapter> DefaultAdapters =
            ViewToViewModelAdapters.DefaultAdapters.Concat(ViewToViewModelAdapters.AdvancedAdapters);
    }
}
