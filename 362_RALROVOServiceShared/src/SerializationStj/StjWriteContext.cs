/*
 * Writes serializable objects, collections, dictionaries and optional properties to a
 * Utf8JsonWriter. The Write method of each type calls back into these helpers. Property writers go
 * first through StartProperty, which emits the name only for defined values and writes a null
 * itself, so the value writers only receive non-null values. Cancellation is checked before every
 * object, and a failure inside an object is wrapped in a JsonException that names the property.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.Service.Shared.SerializationStj
{
	/// <summary>
	/// Writing counterpart of StjReadContext. Properties are NullableStruct values: one that is not
	/// defined (HasValue false) is left out, a defined null is written as JSON null. An abstract
	/// value is written as {"t": type name, "v": value}, the shape DeserializeTypeValueObject reads.
	/// </summary>
	public class StjWriteContext
	{
		public JsonSerializerOptions Options;
		/// <summary>
		/// Checked before every object write; it is None when the constructor is given null.
		/// </summary>
		private readonly CancellationToken m_CancellationToken;

		public StjWriteContext( CancellationToken? cancellationToken )
		{
			m_CancellationToken = cancellationToken ?? CancellationToken.None;
		}

		public void ThrowException( string message, params object[] args )
		{
			// Formats only when arguments are given, so a message containing braces and no
			// arguments is used as it is.
			throw new JsonException( args != null && args.Length > 0 ? string.Format( message, args ) : message );
		}

		public void WriteObject<T>( Utf8JsonWriter writer, string name, T obj ) where T : IStjSerializable
		{
			m_CancellationToken.ThrowIfCancellationRequested();
			if( obj == null )
			{
				writer.WriteNullValue();
				return;
			}
			// A failure in obj.Write becomes a JsonException naming the property. Cancellations,
			// existing JsonExceptions and calls with no name pass through unchanged, so in nested
			// objects the innermost property's message is kept and not wrapped again.
			try
			{
				obj.Write( writer, this );
			}
			catch( Exception ex ) when( !( ex is OperationCanceledException ) && !string.IsNullOrEmpty( name ) && !( ex is JsonException ) )
			{
				throw new JsonException( $"Cannot serialize '{name}'. {ex.Message}", ex );
			}
		}

		public void WriteCollectionOfObjects<T>( Utf8JsonWriter writer, string name, IEnumerable<T> objs ) where T : IStjSerializable
		{
			if( objs == null )
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartArray();
			// Every element is written under the same name, so a failure in any element names the
			// collection.
			foreach( var obj in objs )
				WriteObject( writer, name, obj );
			writer.WriteEndArray();
		}

		public void WriteDictionaryOfObjects<T>( Utf8JsonWriter writer, string name, IEnumerable<KeyValuePair<string, T>> objs ) where T : IStjSerializable
		{
			if( objs == null )
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartObject();
			foreach( var pair in objs )
			{
				// Keys are written as given, and null values become JSON null through WriteObject.
				writer.WritePropertyName( pair.Key );
				WriteObject( writer, name, pair.Value );
			}
			writer.WriteEndObject();
		}

		/// <summary>
		/// Returns true only when a value still has to be written. An undefined value gives false
		/// and writes nothing. A defined null writes the name and null and gives false: HasValue
		/// true with Value null yields "name": null.
		/// </summary>
		private static bool StartProperty<T>( Utf8JsonWriter writer, string name, NullableStruct<T> value )
		{
			if( !value.HasValue )
				return false;
			writer.WritePropertyName( name );
			if( value.Value == null )
			{
				writer.WriteNullValue();
				return false;
			}
			return true;
		}

		public void SerializeProperty<T>( Utf8JsonWriter writer, string name, int index, NullableStruct<T> value, Action<T> writeValue )
		{
			if( StartProperty( writer, name, value ) )
				writeValue( value.Value );
		}

		public void SerializeObjectProperty<T>( Utf8JsonWriter writer, string name, int index, NullableStruct<T> value ) where T : IStjSerializable
		{
			if( StartProperty( writer, name, value ) )
				WriteObject( writer, name, value.Value );
		}

		public void SerializeListOfObjectsProperty<T>( Utf8JsonWriter writer, string name, int index, NullableStruct<List<T>> value ) where T : IStjSerializable
		{
			if( StartProperty( writer, name, value ) )
				WriteCollectionOfObjects( writer, name, value.Value );
		}

		public void SerializeListOfScalarsProperty<T>( Utf8JsonWriter writer, string name, int index, NullableStruct<List<T>> value, Action<T> writeValue )
		{
			if( !StartProperty( writer, name, value ) )
				return;
			writer.WriteStartArray();
			foreach( var item in value.Value )
				writeValue( item );
			writer.WriteEndArray();
		}

		public void SerializeDictionaryOfScalarsProperty<T>( Utf8JsonWriter writer, string name, int index, NullableStruct<Dictionary<string, T>> value, Action<T> writeValue )
		{
			if( !StartProperty( writer, name, value ) )
				return;
			writer.WriteStartObject();
			foreach( var pair in value.Value )
			{
				writer.WritePropertyName( pair.Key );
				writeValue( pair.Value );
			}
			writer.WriteEndObject();
		}

		public void SerializeDictionaryOfObjectsProperty<T>( Utf8JsonWriter writer, string name, int index, NullableStruct<Dictionary<string, T>> value ) where T : IStjSerializable
		{
			if( StartProperty( writer, name, value ) )
				WriteDictionaryOfObjects( writer, name, value.Value );
		}

		/// <param name="enumAliases">The type names written for enum values.</param>
		public void SerializeAbstractObjectProperty<T>( Utf8JsonWriter writer, string name, int index, NullableStruct<T> value, Dictionary<Type, string> enumAliases )
		{
			if( !StartProperty( writer, name, value ) )
				return;
			object obj = value.Value;
			// obj is not null here because StartProperty returned true, and its runtime type, not
			// T, chooses the branch.
			var type = obj.GetType();
			writer.WriteStartObject();
			// Tries system types first, then enums that have an alias, then serializable objects
			// with an alias; an enum missing from enumAliases with no system writer falls through
			// to the exception.
			if( StjSystemTypes.WritersInfo.TryGetValue( type, out var systemType ) )
			{
				writer.WriteString( "t", systemType.Name );
				writer.WritePropertyName( "v" );
				systemType.Writer( writer, this, obj );
			}
			else if( type.IsEnum && enumAliases != null && enumAliases.TryGetValue( type, out var alias ) )
			{
				writer.WriteString( "t", alias );
				writer.WritePropertyName( "v" );
				StjScalarRW.WriteEnum( writer, this, type, obj );
			}
			else if( obj is IStjSerializable serializable && serializable.GetAlias() != null )
			{
				writer.WriteString( "t", serializable.GetAlias() );
				writer.WritePropertyName( "v" );
				WriteObject( writer, name, serializable );
			}
			else
			{
				// ThrowException always throws, so for a type with no alias the closing
				// WriteEndObject is never reached.
				ThrowException( "Cannot serialize '{0}': type '{1}' has no alias.", name, type.Name );
			}
			writer.WriteEndObject();
		}
	}
}
