using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// The base implementation for all the available slider.
    /// </summary>
    /// <typeparam name="T">The type of the underling variable the slider works with.</typeparam>
    public abstract class ValueSliderBase<T> : ValueSliderBase, IValueSlider<T>
    {
        /// <summary>
        /// XML attribute tag name to store and load the <see cref="Orientation"/> property.
        /// </summary>
        private const string XML_ATTRIBUTE_orientation = "orientation";

        /// <summary>
        /// XML attribute name to read or write the update input variable reference from/to XML serialization file.
        /// </summary>
        private const string XML_ATTRIBUTE_varRef = "varRef";

        /// <summary>
        /// XML attribute name to read or write the <see cref="ShowTicks"/> flag from/to XML serialization file
        /// </summary>
        private const string XML_ATTRIBUTE_showTicks = "showTicks";

        /// <summary>
        /// XML attribute name to read or write the <see cref="SnapToTicks"/> flag from/to XML serialization file
        /// </summary>
        private const string XML_ATTRIBUTE_snapToTicks = "snapToTicks";

        /// <summary>
        /// XML attribute name to read or write the <see cref="TrackColor"/> value from/to XML serialization file
        /// </summary>
        private const string XML_ATTRIBUTE_trackColor = "trackColor";

        /// <summary>
        /// XML attribute name to read or write the <see cref="TrackThickness"/> value from/to XML serialization file
        /// </summary>
        private const string XML_ATTRIBUTE_trackThickness = "trackThickness";

        /// <summary>
        /// XML attribute name to read or write the <see cref="ValueVisible"/> flag from/to XML serialization file
        /// </summary>
        private const string XML_ATTRIBUTE_valueVisible = "valueVisible";

        /// <summary>
        /// XML attribute name to read or write the <see cref="StringFormat"/> value from/to XML serialization file
        /// </summary>
        private const string XML_ATTRIBUTE_stringFormat = "stringFormat";

        /// <summary>
        /// XML attribute tag name to store and load the <see cref="Min"/> property.
        /// </summary>
        private const string XML_ATTRIBUTE_min = "min";

        /// <summary>
        /// XML attribute tag name to store and load the <see cref="Max"/> property.
        /// </summary>
        private const string XML_ATTRIBUTE_max = "max";

        /// <summary>
        /// XML attribute tag name to store and load the <see cref="Step"/> property.
        /// </summary>
        private const string XML_ATTRIBUTE_step = "step";

        /// <inheritdoc />
        public T Min { get; set; }

        /// <inheritdoc />
        public T Max { get; set; }

        /// <inheritdoc />
        public T Step { get; set; }

        /// <inheritdoc />
        public override Type ValueType => typeof(T);

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // Each default here is used only when the attribute is missing. With these defaults a
            // file that omits them loads as a left-to-right slider with no ticks, no visible
            // value, zero track thickness and an empty format string.
            Orientation = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_orientation, Flow.LeftToRight);
            // When varRef is absent the slider stays unbound with a null reference. WriteTo skips
            // the attribute in that case, so the round trip keeps it null.
            VariableReference = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_varRef, default(Uri));
            ShowTicks = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_showTicks, false);
            SnapToTicks = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_snapToTicks, false);
            // A missing trackColor attribute gives a fully transparent color string, so the track
            // is invisible by default rather than null.
            TrackColor = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_trackColor, "#00000000");
            TrackThickness = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_trackThickness, 0);
            ValueVisible = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_valueVisible, false);
            // A missing stringFormat attribute gives an empty string rather than null, so a file
            // without it loads with a format string that is then written back as an empty
            // attribute.
            StringFormat = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_stringFormat, string.Empty);
            // Min, Max and Step are read last, after all the common attributes. A subclass that
            // overrides ReadValues changes only this part and must stay in step with WriteValues.
            ReadValues(reader);
        }

        /// <summary>
        /// Reads the <see cref="Min"/>, <see cref="Max"/> and <see cref="Step"/> values.
        /// </summary>
        public virtual void ReadValues(IReader reader)
        {
            // Missing limits fall back to default(T), so Min, Max and Step all become zero for
            // numeric T. No check is made that Min does not exceed Max or that Step is positive.
            Min = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_min, default(T));
            Max = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_max, default(T));
            Step = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_step, default(T));
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_orientation, Orientation);
            // A null reference is left out of the file, and ReadFrom turns the missing attribute
            // back into null.
            if (VariableReference != default) writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_varRef, VariableReference);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_showTicks, ShowTicks);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_snapToTicks, SnapToTicks);
            // A null TrackColor is left out, so on reading it comes back as the transparent
            // default rather than null.
            if (TrackColor != null) writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_trackColor, TrackColor);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_trackThickness, TrackThickness);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_valueVisible, ValueVisible);
            // A null StringFormat is left out and reads back as an empty string, so null and empty
            // are not kept apart.
            if (StringFormat != null) writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_stringFormat, StringFormat);
            // This must mirror ReadValues, since overrides of the two are expected to read and
            // write the same attributes.
            WriteValues(writer);
        }

        /// <summary>
        /// Writes the <see cref="Min"/>, <see cref="Max"/> and <see cref="Step"/> values.
        /// </summary>
        public virtual void WriteValues(IWriter writer)
        {
            // All three values are always written, even when they equal default(T).
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_min, Min);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_max, Max);
            writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_step, Step);
        }
    }
}
