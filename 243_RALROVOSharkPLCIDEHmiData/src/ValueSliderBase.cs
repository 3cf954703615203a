using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Base implementation of the <see cref="IValueSlider"/> interface
    /// </summary>
    public abstract class ValueSliderBase : HmiElement, IValueSlider
    {
        /// <inheritdoc />
        public abstract Type ValueType { get; }

        /// <inheritdoc />
        public Flow Orientation { get; set; }
        /// <inheritdoc />
        public bool ShowTicks { get; set; }
        /// <inheritdoc />
        public bool SnapToTicks { get; set; }
        /// <inheritdoc />
        public string TrackColor { get; set; }
        /// <inheritdoc />
        public int TrackThickness { get; set; }
        /// <inheritdoc />
        public Uri VariableReference { get; set; }
        /// <inheritdoc />
        public bool ValueVisible { get; set; }
        /// <inheritdoc />
        public string StringFormat { get; set; }
    }
}
