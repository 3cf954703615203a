/*
 * An element view that holds its child element views in an observable collection.
 */
using System.Collections.ObjectModel;
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    public interface IPanelView : IHmiElementView
    {
        public ObservableCollection<IHmiElementView> Children { get; }
    }
}
