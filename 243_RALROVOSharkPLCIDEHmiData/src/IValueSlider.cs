using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Describes the flow of the slider with the four possibilities.
    /// </summary>
    public enum Flow
    {
        /// <summary>
        /// From left to right
        /// </summary>
        LeftToRight,
        /// <summary>
        /// From right to left
        /// </summary>
        RightToleft,
        /// <summary>
        /// From bottom to top
        /// </summary>
        BottomToTop,
        /// <summary>
        /// From top to bottom
        /// </summary>
        TopToBottom
    }

    /// <summary>
    /// ISharkHmi CoF for sliders. Provides a CoF for all the slider from Shark PLC (from SINT to LREAL)
    /// </summary>
    public interface IValueSlider
    {
        /// <summary>
        /// Gets or sets the orientation and flow of the slider
        /// </summary>
        Flow Orientation { get; set; }

        /// <summary>
        /// Gets or sets the variable this slider is bound to
        /// </summary>
        Uri VariableReference { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the ticks on the track
        /// </summary>
        bool ShowTicks { get; set; }

        /// <summary>
        /// Gets or sets if the value of a tick position shell be moved to the nearest tick position
        /// </summary>
        bool SnapToTicks { get; set; }

        /// <summary>
        /// Gets or sets the color of the track (between begin and end) as hex color string
        /// </summary>
        string TrackColor { get; set; }

        /// <summary>
        /// Gets or sets the track thickness
        /// </summary>
        int TrackThickness { get; set; }

        /// <summary>
        /// Gets or sets if the value should be visible
        /// </summary>
        bool ValueVisible { get; set; }

        /// <summary>
        /// Gets or sets the string used to format the value. See <see cref="double.ToString(string)"/>.
        /// </summary>
        string StringFormat { get; set; }

        /// <summary>
        /// Gets the type of the underlying data variable this value slider is working with
        /// </summary>
        Type ValueType { get; }
    }

    /// <summary>
    /// ISharkHmi CoF for sliders. Provides a CoF for all the slider from Shark PLC (from SINT to LREAL)
    /// </summary>
    /// <typeparam name="T">The type of the data variable the slider is working with.</typeparam>
    public interface IValueSlider<T> : IValueSlider
    {
        /// <summary>
        /// Gets or sets the minimum value 
        /// </summary>
        T Min { get; set; }
        /// <summary>
        /// Gets or sets the maximum value
        /// </summary>
        T Max { get; set; }
        /// <summary>
        /// Gets or sets the step value
        /// </summary>
        T Step { get; set; }
    }
}
