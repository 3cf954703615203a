using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// View model of one element of the HMI data (399) a gadget is drawn with and exported as: the
    /// element's size and alignment, and its place on the page and the gadget it belongs to as the
    /// element's metadata ("canvas.x"/"canvas.y", "gadgetName", "name", "tooltip": the keys the
    /// SCADA export's gadget views (156) write). Written from its subclasses and callers.
    /// </summary>
    public class HmiElementView<T> : ModelViewModel<T>, IHmiElementView where T : HmiElement
    {
        private bool m_IsSelected;

        public HmiElementView(T element)
            : base("hmiElement", element)
        {
        }

        public IParentInfo<object> ParentInfo { get; set; }

        public HmiElement GetDataModel() => WrappedItem;

        public int? Width
        {
            get => WrappedItem.Width;
            set { WrappedItem.Width = value; RaisePropertyChanged(nameof(Width)); }
        }

        public int? Height
        {
            get => WrappedItem.Height;
            set { WrappedItem.Height = value; RaisePropertyChanged(nameof(Height)); }
        }

        public int Top
        {
            get => WrappedItem.GetValue<int>("canvas.y");
            set { WrappedItem.AddMetadata("canvas.y", value); RaisePropertyChanged(nameof(Top)); }
        }

        public int Left
        {
            get => WrappedItem.GetValue<int>("canvas.x");
            set { WrappedItem.AddMetadata("canvas.x", value); RaisePropertyChanged(nameof(Left)); }
        }

        public System.Windows.HorizontalAlignment HorizontalAlignment
        {
            get => Convert<System.Windows.HorizontalAlignment>(WrappedItem.HorizontalAlignment);
            set { WrappedItem.HorizontalAlignment = Convert<HmiData.HorizontalAlignment>(value); RaisePropertyChanged(nameof(HorizontalAlignment)); }
        }

        public System.Windows.VerticalAlignment VerticalAlignment
        {
            get => Convert<System.Windows.VerticalAlignment>(WrappedItem.VerticalAlignment);
            set { WrappedItem.VerticalAlignment = Convert<HmiData.VerticalAlignment>(value); RaisePropertyChanged(nameof(VerticalAlignment)); }
        }

        /// <summary>The type id of the gadget the element draws (set on a gadget's root part only).</summary>
        public string GadgetName
        {
            get => WrappedItem.GetValue<string>("gadgetName");
            set { WrappedItem.AddMetadata("gadgetName", value); RaisePropertyChanged(nameof(GadgetName)); }
        }

        public bool IsGadget => GadgetName != null;

        public string MetadataName
        {
            get => WrappedItem.GetValue<string>("name");
            set { WrappedItem.AddMetadata("name", value); RaisePropertyChanged(nameof(MetadataName)); }
        }

        public string MetadataTooltip
        {
            get => WrappedItem.GetValue<string>("tooltip");
            set { WrappedItem.AddMetadata("tooltip", value); RaisePropertyChanged(nameof(MetadataTooltip)); }
        }

        /// <summary>Adds a value to the element's metadata (what the device and the importer read of it).</summary>
        public void AddMetadata<TValue>(string key, TValue value)
        {
            WrappedItem.AddMetadata(key, value);
        }

        /// <summary>WPF's and the HMI data's alignments have the same names in another order.</summary>
        private static TEnum Convert<TEnum>(System.Enum value) where TEnum : struct
        {
            return (TEnum)System.Enum.Parse(typeof(TEnum), value.ToString());
        }

        public bool IsSelected
        {
            get => m_IsSelected;
            set => DoPropertyChange(ref m_IsSelected, nameof(IsSelected), value);
        }
    }

    /// <summary>WPF's alignments as the HMI data's (the same names), as the state contents take them.</summary>
    public static class AlignmentExtensions
    {
        public static HmiData.HorizontalAlignment ToHmiData(this System.Windows.HorizontalAlignment value) => (HmiData.HorizontalAlignment)System.Enum.Parse(typeof(HmiData.HorizontalAlignment), value.ToString());

        public static HmiData.VerticalAlignment ToHmiData(this System.Windows.VerticalAlignment value) => (HmiData.VerticalAlignment)System.Enum.Parse(typeof(HmiData.VerticalAlignment), value.ToString());
    }
}
