/*
 * Describes a slider bound to a variable Uri, with orientation, tick, track and value-display
 * settings.
 */
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    public interface IValueSlider
    {
        Flow Orientation { get; set; }
        Uri VariableReference { get; set; }
        Boolean ShowTicks { get; set; }
        Boolean SnapToTicks { get; set; }
        String TrackColor { get; set; }
        Int32 TrackThickness { get; set; }
        Boolean ValueVisible { get; set; }
        String StringFormat { get; set; }

        Type ValueType { get; }
    }

    /// <summary>
    /// The generic variant adds Min, Max and Step typed as T beside the untyped base members.
    /// </summary>
    public interface IValueSlider<T> : IValueSlider
    {
        T Min { get; set; }
        T Max { get; set; }
        T Step { get; set; }
    }
}
