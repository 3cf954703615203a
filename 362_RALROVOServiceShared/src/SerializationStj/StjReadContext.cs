/*
 * Reads JSON from a Utf8JsonReader into the service's model types, carrying the serializer options
 * and a set of unknown property names through one read. Models implementing IStjSerializable read
 * themselves through Read(ref reader, this), so nested models share this context and its
 * unknown-property set. The loops here expect each element reader to leave the reader on that
 * element's last token, so they call Read once after every item to reach the next item or the
 * closing token. Polymorphic values use a {"t": type, "v": value} object that
 * DeserializeTypeValueObject resolves through system types, enum types or creator functions. Input
 * errors are raised as ApiExceptionV3 through ThrowException or RethrowException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using RALROVO.Service.Shared.Rest.V3;

namespace RALROVO.Service.Shared.SerializationStj
{
	/// <summary>
	/// Holds per-read state; the unknown-property set is never cleared here, so one instance
	/// reports everything read with it.
	/// </summary>
	public class StjReadContext
	{
		/// <summary>
		/// Used only by the scalar-list overload that delegates to JsonSerializer; the other
		/// helpers here do not read it.
		/// </summary>
		public JsonSerializerOptions Options;
		/// <summary>
		/// Created on the first AddUnknownProperty call; while it is null, GetUnknownProperties
		/// returns null rather than an empty string.
		/// </summary>
		HashSet<string> m_UnknownProperties;

		public StjReadContext( JsonSerializerOptions options )
		{
			Options = options;
		}

		#region Behavior

		/// <summary>
		/// Always throws, so code after a call is never reached; message and args go to
		/// CreateInputErrorException as a pattern and its arguments.
		/// </summary>
		public void ThrowException( string message, params object[] args )
		{
			throw ApiExceptionV3.CreateInputErrorException( message, args );
		}

		public void AddUnknownProperty( string objectName, string propertyName )
		{
			if( m_UnknownProperties == null )
				m_UnknownProperties = new HashSet<string>();
			// Entries are stored as object.property, so 'Order' and 'qty' give 'Order.qty'; a
			// repeated pair is stored once.
			m_UnknownProperties.Add( objectName + "." + propertyName );
		}

		public string GetUnknownProperties()
		{
			if( m_UnknownProperties != null )
				return string.Join( ", ", m_UnknownProperties );
			return null;
		}

		/// <summary>
		/// Reads an array of models. A JSON null is returned through NullableStruct's conversion
		/// from List&lt;T&gt;, while an array gives a NullableStruct built with isDefined true,
		/// even when the array is empty.
		/// </summary>
		public NullableStruct<List<T>> DeserializeListOfObjects<T>( ref Utf8JsonReader reader )
			where T : IStjSerializable, new()
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return ( List<T> )null;
			}

			if( reader.TokenType != JsonTokenType.StartArray )
				ThrowException( "Cannot read list from JSON. Array token not found." );

			var list = new List<T>();

			reader.Read();
			while( reader.TokenType == JsonTokenType.StartObject || reader.TokenType == JsonTokenType.Null )
			{
				// Null elements are kept as default(T), so list positions match the array; Read
				// then moves to the next element.
				if( reader.TokenType == JsonTokenType.Null )
				{
					reader.Read();
					list.Add( default( T ) );
				}
				else
				{
					T elem = new T();
					elem.Read( ref reader, this );
					// Steps past the element's closing token. The loop stops at the first token
					// that is neither an object nor null, which for a well-formed array is
					// EndArray, and the reader is left there.
					reader.Read();
					list.Add( elem );
				}
			}

			return new NullableStruct<List<T>>( isDefined: true, list );
		}

		/// <summary>
		/// Works like DeserializeListOfObjects, but each element may be polymorphic; the loop runs
		/// until EndArray, so elements of any token kind reach the element readers.
		/// </summary>
		public NullableStruct<List<T>> DeserializeListOfAbstractObjects<T>( ref Utf8JsonReader reader, Dictionary<string, Func<IStjSerializable>> modelCreators, Dictionary<string, Type> enumTypes )
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return ( List<T> )null;
			}

			if( reader.TokenType != JsonTokenType.StartArray )
				ThrowException( "Cannot read list from JSON. Array token not found." );

			// With T as object, elements may also be bare values, so [1, "x", true] is accepted;
			// any other T requires every element to be a type/value envelope.
			bool isTypeObject = typeof( T ) == typeof( object );
			var list = new List<T>();

			reader.Read();
			while( reader.TokenType != JsonTokenType.EndArray )
			{
				T elem;
				if( isTypeObject )
				{
					elem = (T)DeserializeAbstractObject( ref reader, modelCreators, enumTypes ).Value;
				}
				else
				{
					elem = DeserializeTypeValueObject<T>( ref reader, modelCreators, enumTypes ).Value;
				}
				list.Add( elem );
				reader.Read();
			}

			return new NullableStruct<List<T>>( isDefined: true, list );
		}

		public NullableStruct<List<T>> DeserializeListOfScalars<T>( ref Utf8JsonReader reader )
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return ( List<T> )null;
			}

			if( reader.TokenType != JsonTokenType.StartArray )
				ThrowException( "Cannot read list from JSON. Array token not found." );

			// JsonSerializer consumes the whole array and leaves the reader on its EndArray, the
			// same position the hand-written loops end on.
			var list = JsonSerializer.Deserialize<List<T>>(ref reader, Options );

			return new NullableStruct<List<T>>( isDefined: true, list );
		}

		/// <summary>
		/// Reads each element with a caller-supplied delegate that receives this context, so the
		/// delegate alone decides how each token, including null, is turned into a T.
		/// </summary>
		public NullableStruct<List<T>> DeserializeListOfScalars<T>( ref Utf8JsonReader reader, ScalarValueReaderDelegate<T> scalarReader )
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return ( List<T> )null;
			}

			if( reader.TokenType != JsonTokenType.StartArray )
				ThrowException( "Cannot read list from JSON. Array token not found." );

			var list = new List<T>();

			reader.Read();
			while( reader.TokenType != JsonTokenType.EndArray )
			{
				var value = scalarReader( ref reader, this );
				reader.Read();
				list.Add( value );
			}

			return new NullableStruct<List<T>>( isDefined: true, list );
		}

		/// <summary>
		/// Reads a JSON object as a string-keyed map. A null gives a plain null dictionary, not a
		/// NullableStruct, and a repeated key makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public Dictionary<string, T> DeserializeDictionaryOfScalars<T>( ref Utf8JsonReader reader, ScalarValueReaderDelegate<T> scalarReader )
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return null;
			}

			if( reader.TokenType != JsonTokenType.StartObject )
				ThrowException( "Cannot read dictionary from JSON. Object token not found." );

			var dict = new Dictionary<string, T>();

			reader.Read();
			// Each pass reads a key, moves to its value, reads the value, then moves to the next
			// property name; EndObject ends the loop and is where the reader is left.
			while( reader.TokenType == JsonTokenType.PropertyName )
			{
				string key = reader.GetString();
				reader.Read();
				var value = scalarReader( ref reader, this );
				reader.Read();
				dict.Add( key, value );
			}

			return dict;
		}

		public Dictionary<string, T> DeserializeDictionaryOfObjects<T>( ref Utf8JsonReader reader )
			where T : IStjSerializable, new()
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return null;
			}

			if( reader.TokenType != JsonTokenType.StartObject )
				ThrowException( "Cannot read dictionary from JSON. Object token not found." );

			var dict = new Dictionary<string, T>();

			reader.Read();
			while( reader.TokenType == JsonTokenType.PropertyName )
			{
				// A fresh model is created for each entry; a null value token still goes to
				// value.Read, so the model decides how to treat it.
				T value = new T();
				string key = reader.GetString();
				reader.Read();
				value.Read( ref reader, this );
				reader.Read();
				dict.Add( key, value );
			}

			return dict;
		}

		/// <summary>
		/// Map counterpart of DeserializeListOfAbstractObjects: with T as object the values may be
		/// primitives, otherwise each value must be a type/value envelope.
		/// </summary>
		public Dictionary<string, T> DeserializeDictionaryOfAbstractObjects<T>(ref Utf8JsonReader reader, Dictionary<string, Func<IStjSerializable>> modelCreators, Dictionary<string, Type> enumTypes )
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return null;
			}

			if( reader.TokenType != JsonTokenType.StartObject )
				ThrowException( "Cannot read dictionary from JSON. Object token not found." );

			bool isTypeObject = typeof( T ) == typeof( object );
			var dict = new Dictionary<string, T>();

			reader.Read();
			while( reader.TokenType == JsonTokenType.PropertyName )
			{
				string key = reader.GetString();
				reader.Read();
				T value;
				if( isTypeObject)
				{
					value = ( T ) DeserializeAbstractObject( ref reader, modelCreators, enumTypes ).Value;
				}
				else
				{
					value = DeserializeTypeValueObject<T>( ref reader, modelCreators, enumTypes ).Value;
				}
				dict.Add( key, value );
				reader.Read();
			}

			return dict;
		}

		/// <summary>
		/// A null gives a NullableStruct built with isDefined true that holds default(T), unlike
		/// the list readers; otherwise the model reads itself and is converted implicitly to
		/// NullableStruct&lt;T&gt;.
		/// </summary>
		public NullableStruct<T> DeserializeObject<T>( ref Utf8JsonReader reader )
			where T : IStjSerializable, new()
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return new NullableStruct<T>( isDefined: true, default( T ) );
			}

			T value = new T();
			value.Read( ref reader, this );
			return value;
		}

		/// <summary>
		/// Reads an envelope such as {"t":"Name?","v":...}. A trailing '?' on the type marks a
		/// nullable enum; the enum lookup uses the name without '?', while the system-type and
		/// creator lookups receive the name as written.
		/// </summary>
		public NullableStruct<TAbstract> DeserializeTypeValueObject<TAbstract>(ref Utf8JsonReader reader, Dictionary<string, Func<IStjSerializable>> creators, Dictionary<string, Type> enumTypes )
		{
			if( reader.TokenType == JsonTokenType.Null )
			{
				return new NullableStruct<TAbstract>(isDefined: true, default( TAbstract ) );
			}

			if( reader.TokenType != JsonTokenType.StartObject )
				ThrowException( "Cannot read abstract object from JSON. Object token not found." );

			bool isTypeDefined = false;
			bool isValueDefined = false;
			string type = null;
			string typeWithoutPostfix = null;
			bool isNullable = false;

			TAbstract valueA = default( TAbstract );

			// System and enum values are tried only when the target is object; for any other
			// target the value must come from a creator, so both maps are required up front.
			bool isObjectTypeAbstract = typeof( TAbstract ) == typeof( object );

			if( !isObjectTypeAbstract )
			{
				if( creators == null || enumTypes == null)
				{
					throw new ArgumentException("Cannot deserialize abstract object of type other than 'object' without specifying 'creators' and 'enumParses' function.");
				}
			}

			reader.Read();
			if( reader.TokenType == JsonTokenType.Null )
			{
				reader.Read();
				return default( NullableStruct<TAbstract> );
			}

			// Properties may come in any order except that "t" must precede "v"; each may appear
			// once, and any other property is skipped.
			while( reader.TokenType == JsonTokenType.PropertyName )
			{
				string name = reader.GetString();
				reader.Read();
				switch( name )
				{
					case "t":
						if( isTypeDefined )
							ThrowException( "Object type cannot be defined multiple times." );
						isTypeDefined = true;
						type = reader.GetString();
						// "Color?" gives isNullable true and typeWithoutPostfix "Color"; TrimEnd
						// removes every trailing '?', so "Color??" also gives "Color", and a null
						// type leaves both null and false.
						isNullable = type?.EndsWith( "?" ) ?? false;
						typeWithoutPostfix = isNullable ? type.TrimEnd( '?' ) : type;
						break;

					case "v":
						if( !isTypeDefined)
							ThrowException( "Object type must be placed before object data." );
						if( isValueDefined )
							ThrowException( "Object data cannot be defined multiple times." );
						isValueDefined = true;
						bool done = false;

						if( isObjectTypeAbstract )
						{
							// Try system types
							if( StjSystemTypes.TryReadSystemTypeValue( type, ref reader, this, out var systemValue ) )
							{
								valueA = ( TAbstract )systemValue;
								done = true;
							}
							// Try enum types
							else if( enumTypes.TryGetValue( typeWithoutPostfix, out var enumType ) )
							{
								object value;
								// The enum Type comes from enumTypes, and the '?' postfix chooses
								// between the nullable and non-nullable enum readers.
								if( isNullable )
									value = StjScalarRW.ReadEnumNullable( ref reader, this, enumType );
								else
									value = StjScalarRW.ReadEnum( ref reader, this, enumType );
								valueA = ( TAbstract )value;
								done = true;
							}
						}

						if( !done )
						{
							// Creator lookup uses the full type string, including any '?', so a
							// nullable name must be registered with its postfix.
							if( !creators.TryGetValue( type, out Func<IStjSerializable> creator ) )
							{
								ThrowException( "Given type '{0}' does not match with an abstract object class.", type );
							}
							// A null value gives default(TAbstract) without calling the creator,
							// so {"t":"X","v":null} is accepted for any registered X.
							if( reader.TokenType == JsonTokenType.Null )
							{
								valueA = default( TAbstract );
							}
							else
							{
								// The creator builds an empty instance that then reads the "v"
								// value; the checks below turn a null or wrongly typed instance
								// into an input error before Read is called.
								IStjSerializable value = creator();
								try
								{
									valueA = ( TAbstract )value;
								}
								catch( Exception ex )
								{
									// A failed cast is wrapped in a plain Exception, not
									// ApiExceptionV3, and keeps the original exception as its
									// inner exception.
									throw new Exception( "Type of model creator and deserializer mismatch.", ex );
								}

								if( valueA == null )
								{
									ThrowException( "Unknown object type '" + type + "' for abstract data." );
								}
								if( !typeof( TAbstract ).IsAssignableFrom( valueA.GetType() ) )
								{
									ThrowException( "Object of type '" + type + "' must be derived from abstract type '" + typeof( TAbstract ).Name + "'." );
								}
								if( !( valueA is IStjSerializable ) )
								{
									ThrowException( "Data type '" + valueA.GetType().Name + "' must implement IStjSerializable." );
								}
								( ( IStjSerializable )valueA ).Read( ref reader, this );
							}
						}
						break;

					default:
						// Skip moves past the whole value of an unknown property, including nested
						// objects or arrays, so the Read below lands on the next property name or
						// on EndObject.
						reader.Skip();
						break;
				}
				// The loop ends on EndObject, which leaves the reader on the envelope's closing
				// token for the caller.
				reader.Read();
			}

			// A missing "v" is allowed and leaves valueA at default, but a missing "t" is always
			// an error.
			if( !isTypeDefined )
				ThrowException( "Object type is missing." );

			return ( NullableStruct<TAbstract> )valueA;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void ThrowIfValueIsNull( ref Utf8JsonReader reader )
		{
			if( reader.TokenType == JsonTokenType.Null )
				ThrowException( "Cannot be null." );
		}

		/// <summary>
		/// Always throws, with ex as the inner exception, naming the most specific location it
		/// knows: property first, then object, then a generic text. A property "age" with a
		/// FormatException "Bad value" gives "Cannot deserialize value of property 'age'. Bad
		/// value".
		/// </summary>
		public void RethrowException( Exception ex, string currentObjectName, string currentPropertyName )
		{
			// The suffix starts with a space because the patterns place it directly after a
			// period; an ApiExceptionV3 adds no suffix, so its text is found only in the inner
			// exception.
			string msg = string.Empty;
			if( ex is JsonException || ex is FormatException )
			{
				msg = " " + ex.Message;
			}
			else if( ex is ArgumentNullException )
			{
				msg = " Value cannot be null.";
			}
			else if( !( ex is ApiExceptionV3 ) )
			{
				msg = " Unspecified error";
			}

			if( currentPropertyName != null )
			{
				throw ApiExceptionV3.CreateInputErrorException( ex, "Cannot deserialize value of property '{0}'.{1}", currentPropertyName, msg );
			}
			else if( currentObjectName != null )
			{
				throw ApiExceptionV3.CreateInputErrorException( ex, "Cannot deserialize object '{0}'.{1}", currentObjectName, msg );
			}
			else
			{
				throw ApiExceptionV3.CreateInputErrorException( ex, "Deserialization failed.{0}", msg );
			}
		}

		#endregion

		#region Scalar helpers

		/// <summary>
		/// The non-nullable scalar readers reject a JSON null with "Cannot be null." before
		/// delegating to StjScalarRW.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<int> DeserializeScalarInt32( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadInt32( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<uint> DeserializeScalarUInt32( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadUInt32( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<long> DeserializeScalarInt64( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadInt64( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<ulong> DeserializeScalarUInt64( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadUInt64( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<float> DeserializeScalarFloat( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadFloat( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<double> DeserializeScalarDouble( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadDouble( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<char> DeserializeScalarChar( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadChar( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<bool> DeserializeScalarBool( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadBool( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<Guid> DeserializeScalarGuid( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadGuid( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<DateTime> DeserializeScalarDateTime( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadDateTime( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<TimeSpan> DeserializeScalarTimeSpan( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadTimeSpan( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<byte> DeserializeScalarByte( ref Utf8JsonReader reader )
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadByte( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<TEnum> DeserializeScalarEnum<TEnum>( ref Utf8JsonReader reader ) where TEnum : struct
		{
			ThrowIfValueIsNull( ref reader );
			return StjScalarRW.ReadEnum<TEnum>( ref reader, this );
		}

		/// <summary>
		/// The nullable variants pass every token, including null, straight to StjScalarRW; strings
		/// and byte arrays have only these variants.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<string> DeserializeScalarStringNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadStringNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<byte[]> DeserializeScalarBytesNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadBytesNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<int?> DeserializeScalarInt32Nullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadInt32Nullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<uint?> DeserializeScalarUInt32Nullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadUInt32Nullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<long?> DeserializeScalarInt64Nullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadInt64Nullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<ulong?> DeserializeScalarUInt64Nullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadUInt64Nullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<float?> DeserializeScalarFloatNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadFloatNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<double?> DeserializeScalarDoubleNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadDoubleNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<decimal?> DeserializeScalarDecimalNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadDecimalNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<char?> DeserializeScalarCharNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadCharNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<bool?> DeserializeScalarBoolNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadBoolNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<Guid?> DeserializeScalarGuidNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadGuidNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<DateTime?> DeserializeScalarDateTimeNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadDateTimeNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<TimeSpan?> DeserializeScalarTimeSpanNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadTimeSpanNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<byte?> DeserializeScalarByteNullable( ref Utf8JsonReader reader )
		{
			return StjScalarRW.ReadByteNullable( ref reader, this );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<TEnum?> DeserializeScalarEnumNullable<TEnum>( ref Utf8JsonReader reader ) where TEnum : struct
		{
			return StjScalarRW.ReadEnumNullable<TEnum>( ref reader, this );
		}

		/// <summary>
		/// Maps a JSON value with no declared type to a CLR value: null, string, bool or number, or
		/// a type/value envelope read with object as the target.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public NullableStruct<object> DeserializeAbstractObject(ref Utf8JsonReader reader, Dictionary<string, Func<IStjSerializable>> modelCreators, Dictionary<string, Type> enumTypes )
		{
			object value = null;
			switch( reader.TokenType )
			{
				case JsonTokenType.Null:
					value = null;
					break;

				case JsonTokenType.String:
					string stringValue = reader.GetString();
					// Strings that StjScalarRW recognises as special numeric values become
					// doubles; all other strings are kept as they are.
					if( !TryParseSpecialString( stringValue, out value ) )
					{
						value = stringValue;
					}
					break;

				case JsonTokenType.Number:
					value = ParseAbstractNumber( ref reader );
					break;

				case JsonTokenType.False:
					value = false;
					break;

				case JsonTokenType.True:
					value = true;
					break;

				case JsonTokenType.StartObject:
					// Returns the envelope's own NullableStruct directly rather than wrapping it
					// again.
					return DeserializeTypeValueObject<object>( ref reader, modelCreators, enumTypes );

				case JsonTokenType.StartArray:
					// ThrowException throws, so this break is never reached; token kinds not
					// listed in the switch leave value null and still return isDefined true.
					ThrowException( "Array is not supported value of abstract property." );
					break;
			}
			return new NullableStruct<object>( isDefined: true, value );
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		private bool TryParseSpecialString(string value, out object parsed )
		{
			if( StjScalarRW.TryParseSpecialValue( value, out double number ) )
			{
				parsed = number;
				return true;
			}

			parsed = null;
			return false;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		private object ParseAbstractNumber( ref Utf8JsonReader reader )
		{
			// Tries the narrowest type first: 42 gives int, 3000000000 gives long,
			// 18446744073709551615 gives ulong, and 1.5 gives double because the integer getters
			// fail on a fractional literal.
			if( reader.TryGetInt32( out int int32Value ) )
			{
				return int32Value;
			}
			else if( reader.TryGetInt64( out long int64Value ) )
			{
				return int64Value;
			}
			else if( reader.TryGetUInt64( out ulong uint64 ) )
			{
				return uint64;
			}
			else if( reader.TryGetDouble( out double value ) )
			{
				return value;
			}

			// ThrowException always throws; the return below only satisfies the compiler's
			// definite-return rule.
			ThrowException( "Invalid integral of floating number. The supported types are Int32, Int64, UInt64 and Double." );
			return null;
		}

#endregion
	}
}
