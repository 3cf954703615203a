/*
 * Turns a generic metadata value into a serializable item chosen by its type argument: int, string
 * and Uri each get a matching item type, and any other type gets null.
 */
namespace RALROVO.SharkPLC.IDE.HmiData
{
	public static class MetadataItemFactory
	{
		public static MetadataItemBase Create<T>( string key, GenericValue<T> value )
		{
			var type = typeof( T );

			if( type == typeof( int ) )
			{
				return new IntMetadataItem() { Key = key, Value = value.GetValue( default( int ) ) };
			}

			if( type == typeof( string ) )
			{
				return new StringMetadataItem() { Key = key, Value = value.GetValue<string>( null ) };
			}

			if( type == typeof( System.Uri ) )
			{
				return new VarRefMetadataItem() { Key = key, Value = value.GetValue<System.Uri>( null ) };
			}

			// MetadataBase.WriteTo drops null results, so values of other types are not saved.
			return null;
		}
	}
}
