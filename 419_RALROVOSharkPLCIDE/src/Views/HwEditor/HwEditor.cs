using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.HwEditor
{
    /// <summary>
    /// The hardware editor of a channel or device (no part declares it; written from its callers:
    /// DeviceHwEditorFactory and the table export create it on an item, HwEditorItemView finds it as its
    /// predecessor and fills its flat list, the modules' column rules and menu predicates read RootNode).
    /// Its one child is the view of the item it is opened on, whose rows and expanded descendants the item
    /// views keep in FlatView; the rows are sorted by the editor's Sort metadata (HwEditorMetadata) in
    /// the flat list's collection view, the way the mapping editor refreshes its own.
    /// </summary>
    public class HwEditor : ListViewModelBase<HwEditorItemView>, IFlatListView<HwEditorItemView>, IEditorView
    {
        private static readonly BitmapSource m_Icon = RALROVO.Controls.Wpf.BitmapCache.GetCreate(
            "pack://application:,,,/RALROVO.SharkPLC.IDE.Solution;component/Resources/Images/device_16_enabled.png",
            RALROVO.Controls.Wpf.BitmapCachingOptions.None, true);

        public HwEditor(Item rootNode)
        {
            RootNode = rootNode;
            FlatView = new ObservableCollection<HwEditorItemView>().AsObservableList(false);
            var rootView = new HwEditorItemView(rootNode);
            Children.Add(rootView);
            rootView.AddSelfAndVisibleChildren(this);
        }

        /// <summary>The name of the item the editor is opened on.</summary>
        public string Name => RootNode.GetName();

        public BitmapSource Icon => m_Icon;

        public IObservableList<HwEditorItemView> FlatView { get; private set; }

        /// <summary>The item the editor is opened on.</summary>
        public Item RootNode { get; private set; }

        /// <summary>Sorts the rows again (a row's sort order, group or group name changed).</summary>
        public void InvalidateSort()
        {
            CollectionViewSource.GetDefaultView(FlatView)?.Refresh();
        }

        /// <summary>The item views are disposed as they leave the children; the rows go with them.</summary>
        public void Dispose()
        {
            foreach (var child in Children.ToArray())
                Children.Remove(child);
            FlatView.Clear();
        }
    }
}
