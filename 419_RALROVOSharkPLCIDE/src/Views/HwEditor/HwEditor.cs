using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using System.Windows.Media.Imaging;

namespace RALROVO.SharkPLC.IDE.Views.HwEditor
{
    /// <summary>
    /// The hardware editor whose flat list the HwEditorItemViews fill (issue 17: no part declares it).
    /// Shape only, as its callers (HwEditorItemView, HwEditorMetadata) use it: what builds the editor,
    /// its root and its sorting shows in no caller, so the members are left abstract (and the two
    /// callers that create one, DeviceHwEditorFactory and ExportTableView, do not build).
    /// </summary>
    public abstract class HwEditor : IFlatListView<HwEditorItemView>, IEditorView
    {
        public abstract string Name { get; }

        public abstract BitmapSource Icon { get; }

        public abstract bool IsActive { get; set; }

        public abstract void Dispose();

        public abstract IObservableList<HwEditorItemView> FlatView { get; }

        /// <summary>The item the editor is opened on.</summary>
        public abstract Item RootNode { get; }

        public abstract void InvalidateSort();
    }
}
