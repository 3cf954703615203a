using System;
using System.Windows.Media;
using RALROVO.SharkPLC.IDE.HmiData;

namespace RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor
{
    /// <summary>
    /// The editor's view of a value slider element (399's <see cref="ValueSliderBase"/>, of the
    /// linked variable's type), written from its caller (the slider gadget view, which replaces the element
    /// when the variable's type changes).
    /// </summary>
    public class ValueSliderView : HmiElementView<ValueSliderBase>
    {
        private Brush m_TrackColor;

        public ValueSliderView(ValueSliderBase slider)
            : base(slider)
        {
        }

        /// <summary>Shows another slider element (one of another value type), keeping the view.</summary>
        public void SetWrappedSlider(ValueSliderBase slider)
        {
            WrappedItem = slider;
        }

        public void SetFlow(Flow orientation)
        {
            WrappedItem.Orientation = orientation;
            RaisePropertyChanged(nameof(Orientation));
        }

        public Flow Orientation => WrappedItem.Orientation;

        public bool ValueVisible
        {
            get => WrappedItem.ValueVisible;
            set { WrappedItem.ValueVisible = value; RaisePropertyChanged(nameof(ValueVisible)); }
        }

        public int TrackThickness
        {
            get => WrappedItem.TrackThickness;
            set { WrappedItem.TrackThickness = value; RaisePropertyChanged(nameof(TrackThickness)); }
        }

        public Brush TrackColor
        {
            get => m_TrackColor;
            set
            {
                m_TrackColor = value;
                WrappedItem.TrackColor = value?.ToString();
                RaisePropertyChanged(nameof(TrackColor));
            }
        }

        public string StringFormat
        {
            get => WrappedItem.StringFormat;
            set { WrappedItem.StringFormat = value; RaisePropertyChanged(nameof(StringFormat)); }
        }

        public Uri VariableReference
        {
            get => WrappedItem.VariableReference;
            set { WrappedItem.VariableReference = value; RaisePropertyChanged(nameof(VariableReference)); }
        }
    }
}
