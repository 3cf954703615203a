using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// View model of a panel of the HMI data: its child views, whose elements are kept as the
    /// panel's children in the same order.
    /// </summary>
    public class PanelView<T> : HmiElementView<T>, IPanelView where T : Panel
    {
        public PanelView(T panel)
            : base(panel)
        {
            Children = new ObservableCollection<IHmiElementView>();
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public ObservableCollection<IHmiElementView> Children { get; }

        public void AddChild(IHmiElementView child)
        {
            Children.Add(child);
        }

        public void AddChildren(params IHmiElementView[] children)
        {
            foreach (var child in children)
                Children.Add(child);
        }

        public void RemoveChild(IHmiElementView child)
        {
            Children.Remove(child);
        }

        public void ClearChildren()
        {
            Children.Clear();
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WrappedItem.Children.Clear();
            WrappedItem.Children.AddRange(Children.Select(child => child.GetDataModel()));
        }
    }
}
