/*
 * Adds a typed range, Min, Max and Step, to slider data and serializes the slider's display
 * settings as attributes in the shark-hmi namespace. ReadFrom and WriteTo first delegate to the
 * base. They then handle orientation, variable reference, ticks, track and value display, and
 * finish by calling the virtual ReadValues or WriteValues, which a subclass can override to change
 * how the range is stored. ValueType returns typeof(T).
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	public abstract class ValueSliderBase<T> : ValueSliderBase, IValueSlider<T>
	{
		private const string XML_SCHEMA_namespace = "http://dev.vendor.example/shark-hmi";
		private const string XML_ATTRIBUTE_orientation = "orientation";
		private const string XML_ATTRIBUTE_varRef = "varRef";
		private const string XML_ATTRIBUTE_showTicks = "showTicks";
		private const string XML_ATTRIBUTE_snapToTicks = "snapToTicks";
		private const string XML_ATTRIBUTE_trackColor = "trackColor";
		private const string XML_ATTRIBUTE_trackThickness = "trackThickness";
		private const string XML_ATTRIBUTE_valueVisible = "valueVisible";
		private const string XML_ATTRIBUTE_stringFormat = "stringFormat";
		private const string XML_ATTRIBUTE_min = "min";
		private const string XML_ATTRIBUTE_max = "max";
		private const string XML_ATTRIBUTE_step = "step";

		public T Min { get; set; }

		public T Max { get; set; }

		public T Step { get; set; }

		public override Type ValueType
		{
			get
			{
				return typeof(T);
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			// Missing attributes fall back to LeftToRight orientation, a null reference, false
			// flags, #00000000 track color, thickness 0 and an empty format string.
			Orientation = reader.ReadValueAsAttribute<Flow>(XML_SCHEMA_namespace, XML_ATTRIBUTE_orientation, Flow.LeftToRight);
			VariableReference = reader.ReadValueAsAttribute<Uri>(XML_SCHEMA_namespace, XML_ATTRIBUTE_varRef, null);
			ShowTicks = reader.ReadValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_showTicks, false);
			SnapToTicks = reader.ReadValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_snapToTicks, false);
			TrackColor = reader.ReadValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_trackColor, "#00000000");
			TrackThickness = reader.ReadValueAsAttribute<int>(XML_SCHEMA_namespace, XML_ATTRIBUTE_trackThickness, 0);
			ValueVisible = reader.ReadValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_valueVisible, false);
			StringFormat = reader.ReadValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_stringFormat, string.Empty);
			ReadValues(reader);
		}

		public virtual void ReadValues(IReader reader)
		{
			// Each range value falls back to default(T). For an int slider, a file with no min,
			// max or step gives 0, 0 and 0.
			Min = reader.ReadValueAsAttribute<T>(XML_SCHEMA_namespace, XML_ATTRIBUTE_min, default(T));
			Max = reader.ReadValueAsAttribute<T>(XML_SCHEMA_namespace, XML_ATTRIBUTE_max, default(T));
			Step = reader.ReadValueAsAttribute<T>(XML_SCHEMA_namespace, XML_ATTRIBUTE_step, default(T));
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute<Flow>(XML_SCHEMA_namespace, XML_ATTRIBUTE_orientation, Orientation);
			// VariableReference, TrackColor and StringFormat are skipped while null. The other
			// attributes are always written.
			if (VariableReference != null)
			{
				writer.WriteValueAsAttribute<Uri>(XML_SCHEMA_namespace, XML_ATTRIBUTE_varRef, VariableReference);
			}
			writer.WriteValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_showTicks, ShowTicks);
			writer.WriteValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_snapToTicks, SnapToTicks);
			if (TrackColor != null)
			{
				writer.WriteValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_trackColor, TrackColor);
			}
			writer.WriteValueAsAttribute<int>(XML_SCHEMA_namespace, XML_ATTRIBUTE_trackThickness, TrackThickness);
			writer.WriteValueAsAttribute<bool>(XML_SCHEMA_namespace, XML_ATTRIBUTE_valueVisible, ValueVisible);
			if (StringFormat != null)
			{
				writer.WriteValueAsAttribute<string>(XML_SCHEMA_namespace, XML_ATTRIBUTE_stringFormat, StringFormat);
			}
			// The range is written last, matching ReadFrom, which reads it after the other
			// attributes.
			WriteValues(writer);
		}

		public virtual void WriteValues(IWriter writer)
		{
			// Min, Max and Step are written unconditionally, so default values such as 0 appear in
			// the file.
			writer.WriteValueAsAttribute<T>(XML_SCHEMA_namespace, XML_ATTRIBUTE_min, Min);
			writer.WriteValueAsAttribute<T>(XML_SCHEMA_namespace, XML_ATTRIBUTE_max, Max);
			writer.WriteValueAsAttribute<T>(XML_SCHEMA_namespace, XML_ATTRIBUTE_step, Step);
		}
	}
}
