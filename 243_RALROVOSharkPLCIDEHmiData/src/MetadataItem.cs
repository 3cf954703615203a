/*
 * Typed metadata entry that keeps its value in the base class and round-trips it as a value
 * attribute in the shark-hmi namespace, after the base class reads or writes its own attributes.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
	/// <summary>
	/// Defines the <see cref="MetadataItem{T}" />.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class MetadataItem<T> : MetadataItemBase
	{
		public const string XML_ATTRIBUTE_value = "value";

		public new T Value
		{
			get { return this.GetValue<T>(); }
			set
			{
				// Null is ignored, so assigning null leaves the previously stored value in place.
				if( value != null )
				{
					base.Value = value;
				}
			}
		}

		public override void ReadFrom( IReader reader )
		{
			base.ReadFrom( reader );
			Value = reader.ReadValueAsAttribute<T>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, default );
		}

		public override void WriteTo( IWriter writer )
		{
			base.WriteTo( writer );
			writer.WriteValueAsAttribute<T>( "http://dev.vendor.example/shark-hmi", XML_ATTRIBUTE_value, Value );
		}
	}
}
