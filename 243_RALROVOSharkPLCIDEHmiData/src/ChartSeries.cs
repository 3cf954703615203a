using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="ChartSeries" />.
	/// </summary>
	[SerializationGuid( "2C1481ED-E4D5-43A1-85CC-68312DA810BE" )]
	public class ChartSeries : IRalrovoSerializable
	{
		/// <summary>
		/// Defines the XML_ELEMENT_series.
		/// </summary>
		public const string XML_ELEMENT_series = "series";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_name.
		/// </summary>
		public const string XML_ATTRIBUTE_name = "name";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_color.
		/// </summary>
		public const string XML_ATTRIBUTE_color = "color";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_thickness.
		/// </summary>
		public const string XML_ATTRIBUTE_thickness = "thickness";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_showPoints.
		/// </summary>
		public const string XML_ATTRIBUTE_showPoints = "showPoints";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_stringFormat.
		/// </summary>
		public const string XML_ATTRIBUTE_stringFormat = "stringFormat";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_yAxisRef.
		/// </summary>
		public const string XML_ATTRIBUTE_yAxisRef = "yAxisRef";

		/// <summary>
		/// Defines the XML_ATTRIBUTE_varRef.
		/// </summary>
		public const string XML_ATTRIBUTE_varRef = "varRef";

		/// <summary>
		/// Defines the DEFAULT_Color.
		/// </summary>
		public const string DEFAULT_Color = "#FF000000";

		/// <summary>
		/// Defines the DEFAULT_Thickness.
		/// </summary>
		public const int DEFAULT_Thickness = 1;

		/// <summary>
		/// Defines the DEFAULT_ShowPoints.
		/// </summary>
		public const bool DEFAULT_ShowPoints = true;

		/// <summary>
		/// Gets or sets the Name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the Color.
		/// </summary>
		public string Color { get; set; }

		/// <summary>
		/// Gets or sets the Thickness.
		/// </summary>
		public int Thickness { get; set; }

		/// <summary>
		/// Gets or sets the ShowPoints.
		/// </summary>
		public bool ShowPoints { get; set; }

		/// <summary>
		/// Gets or sets the StringFormat.
		/// </summary>
		public string StringFormat { get; set; }

		/// <summary>
		/// Gets or sets the YAxisRef.
		/// </summary>
		public string YAxisRef { get; set; }

		/// <summary>
		/// Gets or sets the VariableReference.
		/// </summary>
		public Uri VariableReference { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ChartSeries"/> class.
		/// </summary>
		public ChartSeries()
		{
			// Every new series starts with an opaque black colour, a thickness of 1 and points
			// shown, so a series built in code has usable values before anything is read.
			InitializeDefaultValues();
		}

		/// <summary>
		/// The InitializeDefaultValues.
		/// </summary>
		protected virtual void InitializeDefaultValues()
		{
			Color = DEFAULT_Color;
			Thickness = DEFAULT_Thickness;
			ShowPoints = DEFAULT_ShowPoints;
		}

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public virtual string DefaultName => ChartSeries.XML_ELEMENT_series;

		/// <summary>
		/// Gets the TypeId.
		/// </summary>
		public Guid TypeId => SerializationGuidAttribute.GetTypeGuid( GetType() );

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public virtual void ReadFrom( IReader reader )
		{
			// Reading replaces every property, including the constructor defaults: a missing
			// attribute yields null, 0 or false here, not the DEFAULT_ values. A stored series
			// with no thickness attribute therefore reads back with Thickness 0 rather than 1.
			Name = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_name, null );
			Color = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_color, null );
			Thickness = reader.ReadValueAsAttribute<int>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_thickness, default );
			ShowPoints = reader.ReadValueAsAttribute<bool>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_showPoints, default );
			StringFormat = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_stringFormat, null );
			YAxisRef = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_yAxisRef, null );
			VariableReference = reader.ReadValueAsAttribute<Uri>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_varRef, null );
		}

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public virtual void WriteTo( IWriter writer )
		{
			// Attributes are written in the same namespace and under the same names that ReadFrom
			// uses, so renaming a constant on one side only breaks round-tripping of saved files.
			writer.WriteValueAsAttribute( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_name, Name );
			writer.WriteValueAsAttribute( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_color, Color );
			// Thickness and ShowPoints are always written, even when they equal their defaults.
			writer.WriteValueAsAttribute( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_thickness, Thickness );
			writer.WriteValueAsAttribute( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_showPoints, ShowPoints );
			writer.WriteValueAsAttribute( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_stringFormat, StringFormat );
			writer.WriteValueAsAttribute( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_yAxisRef, YAxisRef );
			writer.WriteValueAsAttribute( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_varRef, VariableReference );
		}
	}
}
