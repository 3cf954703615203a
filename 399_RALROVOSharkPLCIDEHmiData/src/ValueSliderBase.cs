using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// UI element that visualizes a (scalar) value slider
    /// </summary>
    public abstract class ValueSliderBase : HmiElement, IValueSlider
    {
        /// <summary>
        /// Orientation for printing the slider.
        /// </summary>
        public Flow Orientation { get; set; }

        /// <summary>
        /// Indicate whether the ticks should be shown
        /// </summary>
        public bool ShowTicks { get; set; }

        /// <summary>
        /// Indicate wether a snapping on ticks should be applied.
        /// </summary>
        public bool SnapToTicks { get; set; }

        /// <summary>
        /// Color for track.
        /// </summary>
        public string TrackColor { get; set; }

        /// <summary>
        /// Thickness for track.
        /// </summary>
        public int TrackThickness { get; set; }

        /// <summary>
        /// Variable reference to reference variable (e.g. variable has to be visible on the target device.
        /// </summary>
        public Uri VariableReference { get; set; }

        /// <summary>
        /// Visibility of value.
        /// </summary>
        public bool ValueVisible { get; set; }

        /// <summary>
        /// Formatting of printed value information.
        /// </summary>
        public string StringFormat { get; set; }

        /// <summary>
        /// Type of Value controller
        /// </summary>
        public abstract Type ValueType { get; }
    }
}
