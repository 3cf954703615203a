/*
 * Reads and writes single JSON scalars (numbers, bool, char, string, byte arrays, Guid, DateTime,
 * TimeSpan and enums) through Utf8JsonReader and Utf8JsonWriter, with each read method expecting
 * the reader to be positioned on the value token. Each writer emits the token shape that its
 * matching reader accepts, so values written here read back unchanged. float and double NaN and
 * infinities travel as fixed strings, because JSON numbers cannot hold them. Enums travel by name,
 * and a zero-valued flags enum is written as "" and read back as "0". The [Flags] check is cached
 * per type in one dictionary that reads and writes share.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RALROVO.Service.Shared.SerializationStj
	{
	public static class StjScalarRW
		{
		/// <summary>
		/// These strings stand for the IEEE special values on both the read and the write side, so
		/// a value written as "Infinity" parses back to PositiveInfinity; changing only one side
		/// breaks round-tripping.
		/// </summary>
		public const string FloatingNaN = "NaN";
		public const string FloatingPositiveInfinity = "Infinity";
		public const string FloatingNegativeInfinity = "-Infinity";

		/// <summary>
		/// Records per enum type whether it carries [Flags]. It is filled lazily by both
		/// FixStringForFlags and ConvertEnumOrFlagsToString and shared across threads, so each
		/// entry depends only on the type.
		/// </summary>
		static ConcurrentDictionary<Type, bool>	m_EnumTypeIsFlags = new ConcurrentDictionary<Type, bool>();
      #region read

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ReadInt32(ref Utf8JsonReader reader, StjReadContext context) => reader.GetInt32();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint ReadUInt32(ref Utf8JsonReader reader, StjReadContext context) => reader.GetUInt32();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long ReadInt64(ref Utf8JsonReader reader, StjReadContext context) => reader.GetInt64();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong ReadUInt64(ref Utf8JsonReader reader, StjReadContext context) => reader.GetUInt64();
		

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TryParseSpecialValue(string value, out float o)
			{
			if (value == FloatingNaN) o = float.NaN;
			else if (value == FloatingPositiveInfinity) o = float.PositiveInfinity;
			else if (value == FloatingNegativeInfinity) o = float.NegativeInfinity;
			else
				{
				o = float.NaN;
				return false;
				}
			return true;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float ReadFloat(ref Utf8JsonReader reader, StjReadContext context)
			{
			// A string token can only be one of the three special values here: a quoted ordinary
			// number such as "1.5" fails TryParseSpecialValue and throws FormatException.
			if (reader.TokenType == JsonTokenType.String)
				{
				float ret;
				if (TryParseSpecialValue(reader.GetString(), out ret))
					return ret;
				throw new FormatException("Unknown special double value.");
				}
			// GetSingle throws if the token is not a JSON number or does not fit in a float.
			return reader.GetSingle();
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TryParseSpecialValue(string value, out double o)
			{
			if (value == FloatingNaN) o = double.NaN;
			else if (value == FloatingPositiveInfinity) o = double.PositiveInfinity;
			else if (value == FloatingNegativeInfinity) o = double.NegativeInfinity;
			else
				{
				o = double.NaN;
				return false;
				}
			return true;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double ReadDouble(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.String)
				{
				double ret;
				if (TryParseSpecialValue(reader.GetString(), out ret))
					return ret;
				throw new FormatException("Unknown special double value.");
				}
			return reader.GetDouble();
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static char ReadChar(ref Utf8JsonReader reader, StjReadContext context)
			{
			// Only the first character is kept, so "ab" reads as 'a'; an empty or null string is
			// reported through the context.
			var text = reader.GetString();
			if (string.IsNullOrEmpty(text)) context.ThrowException("Cannot be empty.");
			return text[0];
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool ReadBool(ref Utf8JsonReader reader, StjReadContext context) => reader.GetBoolean();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Guid ReadGuid(ref Utf8JsonReader reader, StjReadContext context) => XmlConvert.ToGuid(reader.GetString());

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static DateTime ReadDateTime(ref Utf8JsonReader reader, StjReadContext context) => XmlConvert.ToDateTime(reader.GetString(), XmlDateTimeSerializationMode.RoundtripKind);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static TimeSpan ReadTimeSpan(ref Utf8JsonReader reader, StjReadContext context) => XmlConvert.ToTimeSpan(reader.GetString());

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte ReadByte(ref Utf8JsonReader reader, StjReadContext context) => reader.GetByte();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string FixStringForFlags(Type enumType, string value)
			{
			// This fix takes care of problems with System.Text.Json when reading enum flags.
			// When flags values is "empty" (= 0) it is not converted correctly, we have to replace it with "0".
			if (string.IsNullOrWhiteSpace(value))
				{
				// Is target type a flags type?
				bool targetTypeIsFlags;
				// Lookup is by exact Type; if another thread wins the TryAdd race nothing is lost,
				// because every thread computes the same answer for a type.
				if (!m_EnumTypeIsFlags.TryGetValue(enumType, out targetTypeIsFlags))
					{
					// Cache flags type attribute to concurrent dictionary to speed up following executions.
					targetTypeIsFlags = (enumType.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0);
					m_EnumTypeIsFlags.TryAdd(enumType, targetTypeIsFlags);
					}
				// Type is flag type and value is empty string => Replace string value with "0".
				if (targetTypeIsFlags)
					value = "0";
				}
			return value;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static TEnum ReadEnum<TEnum>(ref Utf8JsonReader reader, StjReadContext context) where TEnum : struct
			{
			TEnum ret;
			string value = reader.GetString();
			value = FixStringForFlags(typeof(TEnum), value);
			// Parsing ignores case and also accepts comma-separated names and numeric text, so for
			// a flags enum with members Read and Write both "read, write" and "3" can succeed.
			if (!Enum.TryParse<TEnum>(value, true, out ret))
				context.ThrowException("Unknown enum or flags value.");
			return ret;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static object? ReadEnum(ref Utf8JsonReader reader, StjReadContext context, Type enumType)
			{
			object? enumValue = null;
			string value = reader.GetString();
			value = FixStringForFlags(enumType, value);
			// Enum.Parse is called here without ignoreCase, unlike the generic overload, so names
			// must match case exactly; each parse failure is mapped to its own context message.
			try { enumValue = Enum.Parse(enumType, value); }
			catch (ArgumentNullException) { context.ThrowException("Enum value cannot be null."); }
			catch (ArgumentException) { context.ThrowException("Enum value was not recognized."); }
			catch (OverflowException) { context.ThrowException("Enum value is outside the range of the numeric type."); }
			return enumValue;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string? ReadStringNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			// GetString returns null for a JSON null token, so no separate null check is needed.
			return reader.GetString();
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte[]? ReadBytesNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			// Any token other than null must be a Base64 string, which GetBytesFromBase64 decodes
			// and throws on if it is malformed.
			if (reader.TokenType == JsonTokenType.Null)
				return null;
			return reader.GetBytesFromBase64();
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int? ReadInt32Nullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			// Each nullable reader maps a JSON null token to null and otherwise delegates to its
			// non-nullable reader, so the special-value and error rules above still apply.
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadInt32(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint? ReadUInt32Nullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadUInt32(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long? ReadInt64Nullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadInt64(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong? ReadUInt64Nullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadUInt64(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float? ReadFloatNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadFloat(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double? ReadDoubleNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadDouble(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static decimal? ReadDecimalNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			// A decimal has no special values: it is always a JSON number (or null).
			if (reader.TokenType == JsonTokenType.Null) return null;
			// GetDecimal needs a number token, so a quoted number or a "NaN" string is rejected
			// here, unlike in the float and double readers.
			return reader.GetDecimal();
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static char? ReadCharNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadChar(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool? ReadBoolNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadBool(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Guid? ReadGuidNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadGuid(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static DateTime? ReadDateTimeNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadDateTime(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static TimeSpan? ReadTimeSpanNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadTimeSpan(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte? ReadByteNullable(ref Utf8JsonReader reader, StjReadContext context)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadByte(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static TEnum? ReadEnumNullable<TEnum>(ref Utf8JsonReader reader, StjReadContext context) where TEnum : struct
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			return ReadEnum<TEnum>(ref reader, context);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static object? ReadEnumNullable(ref Utf8JsonReader reader, StjReadContext context, Type enumType)
			{
			if (reader.TokenType == JsonTokenType.Null) return null;
			// A null token returns null before the enum type is consulted, so enumType is not
			// checked on that path.
			return ReadEnum(ref reader, context, enumType);
			}
      #endregion





      #region write
      /// <summary>
      /// The integer writers emit plain JSON numbers, which the matching Get methods read back; a
      /// value too large for the target type fails only when it is read.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static void Write(Utf8JsonWriter writer, StjWriteContext context, int value) => writer.WriteNumberValue(value);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, uint value) => writer.WriteNumberValue(value);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, long value) => writer.WriteNumberValue(value);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, ulong value) => writer.WriteNumberValue(value);

		/// <summary>
		/// For a special value this writes its string and returns true; for a finite number it
		/// writes nothing and returns false, leaving the number to the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TryWriteSpecialValue(Utf8JsonWriter writer, StjWriteContext context, float value)
			{
			if (float.IsNaN(value)) writer.WriteStringValue(FloatingNaN);
			else if (float.IsPositiveInfinity(value)) writer.WriteStringValue(FloatingPositiveInfinity);
			else if (float.IsNegativeInfinity(value)) writer.WriteStringValue(FloatingNegativeInfinity);
			else return false;
			return true;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TryWriteSpecialValue(Utf8JsonWriter writer, StjWriteContext context, double value)
			{
			if (double.IsNaN(value)) writer.WriteStringValue(FloatingNaN);
			else if (double.IsPositiveInfinity(value)) writer.WriteStringValue(FloatingPositiveInfinity);
			else if (double.IsNegativeInfinity(value)) writer.WriteStringValue(FloatingNegativeInfinity);
			else return false;
			return true;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, float value)
			{
			// The special check must come first, because Utf8JsonWriter.WriteNumberValue throws on
			// NaN and infinities.
			if (!TryWriteSpecialValue(writer, context, value))
				writer.WriteNumberValue(value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, double value)
			{
			if (!TryWriteSpecialValue(writer, context, value))
				writer.WriteNumberValue(value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, char value) => writer.WriteStringValue(value.ToString());
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, bool value) => writer.WriteBooleanValue(value);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, Guid value) => writer.WriteStringValue(XmlConvert.ToString(value));
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, DateTime value) => writer.WriteStringValue(XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind));
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, TimeSpan value) => writer.WriteStringValue(XmlConvert.ToString(value));
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, byte value) => writer.WriteNumberValue(value);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static string ConvertEnumOrFlagsToString(Type enumType, object value)
			{
			// Enum ToString gives the member name, or comma-separated names for a combination of
			// flags, and gives "0" only when no member has the value zero; a flags enum that
			// declares None = 0 is therefore written as "None" and not blanked.
			var enumText = value.ToString();
			if (enumText == "0")
				{
				// Is enum type a flags type?
				bool enumTypeIsFlags;
				if (!m_EnumTypeIsFlags.TryGetValue(enumType, out enumTypeIsFlags))
					{
					// Cache flags type attribute to concurrent dictionary to speed up following executions.
					enumTypeIsFlags = (enumType.GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0);
					m_EnumTypeIsFlags.TryAdd(enumType, enumTypeIsFlags);
					}
				// Enum is flags type and value is "0" => Replace string value with "".
				// This fix takes care of problems with Microsoft.Extensions.Configuration when writing enum flags.
				if (enumTypeIsFlags)
					enumText = "";
				}
			// Together with FixStringForFlags this lets a zero flags value round-trip: it is
			// written as "", read back as "0" and parsed to zero.
			return enumText;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void WriteEnum<TEnum>(Utf8JsonWriter writer, StjWriteContext context, TEnum value) where TEnum : struct
			{
			// The value is boxed to object so that it can share the conversion with the
			// non-generic overload.
			writer.WriteStringValue(ConvertEnumOrFlagsToString(typeof(TEnum), value!));
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void WriteEnum(Utf8JsonWriter writer, StjWriteContext context, Type enumType, object value)
			{
			// enumType, not the runtime type of value, decides through the cache whether a zero
			// value is blanked.
			writer.WriteStringValue(ConvertEnumOrFlagsToString(enumType, value));
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, string? value) => writer.WriteStringValue(value);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, byte[]? value)
			{
			// A null array is written as JSON null; otherwise the bytes are written as one Base64
			// string, which ReadBytesNullable decodes.
			if (value == null) writer.WriteNullValue();
			else writer.WriteBase64StringValue(value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, int? value)
			{
			// Each nullable writer writes JSON null when the value is empty and otherwise
			// delegates to its non-nullable overload, so special floats still become strings.
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, uint? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, long? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, ulong? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, float? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, double? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, decimal? value)
			{
			// decimal has no special values, so it is written directly as a number.
			if (!value.HasValue) writer.WriteNullValue();
			else writer.WriteNumberValue(value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, char? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, bool? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, Guid? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, DateTime? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, TimeSpan? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Write(Utf8JsonWriter writer, StjWriteContext context, byte? value)
			{
			if (!value.HasValue) writer.WriteNullValue();
			else Write(writer, context, value.Value);
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void WriteEnum<TEnum>(Utf8JsonWriter writer, StjWriteContext context, TEnum? value) where TEnum : struct
			{
			// Delegates to the generic WriteEnum, so a zero flags value is still written as "".
			if (!value.HasValue) writer.WriteNullValue();
			else WriteEnum(writer, context, value.Value);
			}
      #endregion


		}
	}
