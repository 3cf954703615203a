using RALROVO.Core.Persistence.Serialization;

using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="UriMetadataItem" />.
	/// </summary>
	[SerializationGuid( "0D40C89A-30DA-4857-96A7-03498A337BE5" )]
	public class UriMetadataItem : MetadataItem<Uri>
	{
		/// <summary>
		/// Defines the XML_ELEMENT_uriMetadata.
		/// </summary>
		public const string XML_ELEMENT_uriMetadata = "uriMetadata";

		/// <summary>
		/// Gets the DefaultName.
		/// </summary>
		public override string DefaultName => XML_ELEMENT_uriMetadata;

		/// <summary>
		/// The WriteTo.
		/// </summary>
		/// <param name="writer">The writer<see cref="IWriter"/>.</param>
		public override void WriteTo( IWriter writer )
		{
			// The value is written as a Uri attribute under the same "value" name that
			// MetadataItem<T> uses.
			writer.WriteValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, this.Key );
			writer.WriteValueAsAttribute<Uri>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, this.Value == null ? null : this.Value );
		}

		/// <summary>
		/// The ReadFrom.
		/// </summary>
		/// <param name="reader">The reader<see cref="IReader"/>.</param>
		public override void ReadFrom( IReader reader )
		{
			// A missing key attribute reads as an empty string, not null. A missing value
			// attribute reads as null, and the Value setter then leaves the previous value
			// unchanged.
			this.Key = reader.ReadValueAsAttribute<string>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_key, string.Empty );
			this.Value = reader.ReadValueAsAttribute<Uri>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, null );
		}
	}
}
