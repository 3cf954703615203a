using RALROVO.Core.Persistence.Serialization;

using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="VarRefMetadataItem" />.
	/// </summary>
	[Obsolete]
	[SerializationGuid( "1546D2AA-5575-4D97-9A0D-20D0B967D763" )]
	public class VarRefMetadataItem : MetadataItem<Uri>
	{
		/// <summary>
		/// Defines the XML_ELEMENT_varRefMetadata.
		/// </summary>
		public const string XML_ELEMENT_varRefMetadata = "varRefMetadata";

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public override string DefaultName => XML_ELEMENT_varRefMetadata;

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public override void WriteTo( IWriter writer )
		{
			// This element shares its attribute layout with UriMetadataItem; only the element name
			// and the type GUID differ.
			writer.WriteValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, this.Key );
			writer.WriteValueAsAttribute<Uri>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, this.Value == null ? null : this.Value );
		}

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public override void ReadFrom( IReader reader )
		{
			// A missing key reads as an empty string. A null value is ignored by the Value setter,
			// so any existing value is kept.
			this.Key = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, string.Empty );
			this.Value = reader.ReadValueAsAttribute<Uri>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, null );
		}
	}
}
