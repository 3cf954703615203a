/*
 * Converts audit and log parameter values to and from PersistentParam records, each holding a
 * short type tag, an invariant-culture string value, and optional metainfo and error text, and
 * converts arrays of these records to and from compact JSON. Two lookup tables, one keyed by
 * runtime type for writing and one keyed by tag for reading, are built once by Init under a shared
 * lock, and every conversion entry point calls Init before using them. Per-value conversion
 * problems come back as a "?" record or an InvalidAuditParameter, logged through the optional
 * Logger when one is set. The array methods and Serialize and Deserialize are thin loops and
 * Newtonsoft.Json wrappers over the two single-value converters.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RALROVO.Audit.Shared
{
  /// <summary>
  /// Class for constrain audit and log entry data which can be send as parameters of service
  /// to remote service.
  /// </summary>
  public static class PersistentParamsConverter
  {
    /// <summary>
    /// One lock object guards both the logger field and the one-time table build in Init.
    /// </summary>
    private static object m_Lock = new object();

    /// <summary>
    /// Backing field for Logger; go through the property so reads and writes take m_Lock.
    /// </summary>
    private static ILogger m_Logger_DontUseDirectly;

    /// <summary>
    /// Logger for this class.
    /// </summary>
    public static ILogger Logger
    {
      get
      {
        lock (m_Lock)
        {
          return m_Logger_DontUseDirectly;
        }
      }
      set
      {
        lock (m_Lock)
        {
          m_Logger_DontUseDirectly = value;
        }
      }
    }

    /// <summary>
    /// Keyed by exact runtime type, with typeof(Enum) as the single shared key for every enum type;
    /// null until Init runs.
    /// </summary>
    private static Dictionary<Type, Func<object, PersistentParam>> m_Serializers;

    /// <summary>
    /// Keyed by type tag; each entry returns the typed value, or the "???" marker when the stored
    /// string does not parse for that tag.
    /// </summary>
    private static Dictionary<string, Func<PersistentParam, object>> m_Deserializers;

    /// <summary>
    /// The null check inside the lock means the tables are filled only on the first call; later
    /// calls take the lock and skip straight out.
    /// </summary>
    private static void Init()
    {
      lock (m_Lock)
      {
        if (m_Serializers == null)
        {
          m_Serializers = new Dictionary<Type, Func<object, PersistentParam>>();
          m_Deserializers = new Dictionary<string, Func<PersistentParam, object>>();

          // Shared marker returned by deserializers on unparsable input, so the caller receives a
          // string in place of the typed value rather than an InvalidAuditParameter.
          object invalidValue = "???";

          // String.
          m_Serializers.Add(typeof(String),
            v => new PersistentParam("s", (string)v));
          // Strings round-trip unchanged, null included.
          m_Deserializers.Add("s",
            pp => pp.Value);

          // Character.
          m_Serializers.Add(typeof(Char),
            v => new PersistentParam("c", ((Char)v).ToString()));
          // Only a value of exactly one character is accepted; null, "" or "ab" all yield the
          // marker.
          m_Deserializers.Add("c",
            pp => pp.Value?.Length == 1 ? (object)pp.Value[0] : invalidValue);

          // Byte
          m_Serializers.Add(typeof(Byte),
            v => new PersistentParam("by", ((Byte)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("by",
            pp => Byte.TryParse(pp.Value, out Byte val) ? val : invalidValue);

          // Signed byte
          m_Serializers.Add(typeof(SByte),
            v => new PersistentParam("bs", ((SByte)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("bs",
            pp => SByte.TryParse(pp.Value, out SByte val) ? val : invalidValue);

          // Bool
          m_Serializers.Add(typeof(Boolean),
            v => new PersistentParam("bi", (Boolean)v ? "1" : "0"));
          // Booleans are stored as "1" or "0"; any other text, such as "true", yields the marker.
          m_Deserializers.Add("bi",
            pp => (pp.Value == "1") ? true : (pp.Value == "0") ? false : invalidValue);

          // Integer (Int32)
          m_Serializers.Add(typeof(Int32),
            v => new PersistentParam("i", ((Int32)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("i",
            pp => Int32.TryParse(pp.Value, out Int32 val) ? val : invalidValue);

          // Unsigned Integer (UInt32)
          m_Serializers.Add(typeof(UInt32),
            v => new PersistentParam("ui", ((UInt32)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("ui",
            pp => UInt32.TryParse(pp.Value, out UInt32 val) ? val : invalidValue);

          // Int64
          m_Serializers.Add(typeof(Int64),
            v => new PersistentParam("l", ((Int64)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("l",
            pp => Int64.TryParse(pp.Value, out Int64 val) ? val : invalidValue);

          // UInt64
          m_Serializers.Add(typeof(UInt64),
            v => new PersistentParam("ul", ((UInt64)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("ul",
            pp => UInt64.TryParse(pp.Value, out UInt64 val) ? val : invalidValue);

          // Decimal
          m_Serializers.Add(typeof(Decimal),
            v => new PersistentParam("dec", ((Decimal)v).ToString(CultureInfo.InvariantCulture)));
          // NumberStyles.Number accepts the serializer's invariant output such as "-12.5" but not
          // exponent notation.
          m_Deserializers.Add("dec",
            pp => Decimal.TryParse(pp.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out Decimal val) ? val : invalidValue);

          // Double
          m_Serializers.Add(typeof(Double),
            v => new PersistentParam("dbl", ((Double)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("dbl",
            pp => Double.TryParse(pp.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out Double val) ? val : invalidValue);

          // Single
          m_Serializers.Add(typeof(Single),
            v => new PersistentParam("flt", ((Single)v).ToString(CultureInfo.InvariantCulture)));
          m_Deserializers.Add("flt",
            pp => Single.TryParse(pp.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out Single val) ? val : invalidValue);

          // GUID
          m_Serializers.Add(typeof(Guid),
            v => new PersistentParam("G", ((Guid)v).ToString("D", CultureInfo.InvariantCulture)));
          // Only the "D" form, 32 hex digits in hyphenated 8-4-4-4-12 groups, is written and
          // accepted back.
          m_Deserializers.Add("G",
            pp => Guid.TryParseExact(pp.Value, "D", out Guid val) ? val : invalidValue);

          // DateTime
          m_Serializers.Add(typeof(DateTime),
            v => new PersistentParam("DT", ((DateTime)v).ToString("yyyyMMdd-HHmmss.FFFFF", CultureInfo.InvariantCulture),
                                           ((DateTime)v).Kind == DateTimeKind.Utc ? "utc" :
                                           (((DateTime)v).Kind == DateTimeKind.Local ? "loc" : null)));
          // The format keeps at most five fractional digits, so 12:30:05.1234567 is written as
          // 20240101-123005.12345 and the last two digits are lost on the round trip.
          m_Deserializers.Add("DT",
            pp =>
            {
              if (!DateTime.TryParseExact(pp.Value, "yyyyMMdd-HHmmss.FFFFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
                return invalidValue;
              // The parsed value has Kind Unspecified; metainfo "utc" or "loc" restores the
              // original Kind, and missing metainfo leaves it Unspecified, matching what the
              // serializer writes.
              if (pp.Metainfo == "utc")
                val = DateTime.SpecifyKind(val, DateTimeKind.Utc);
              else if (pp.Metainfo == "loc")
                val = DateTime.SpecifyKind(val, DateTimeKind.Local);
              return val;
            });

          // TimeSpan
          m_Serializers.Add(typeof(TimeSpan),
            v => new PersistentParam("TS", ((TimeSpan)v).ToString("g", CultureInfo.InvariantCulture)));
          // The "g" format is used in both directions; for example, 1 day 2 h 3 min 4 s becomes
          // "1:2:03:04".
          m_Deserializers.Add("TS",
            pp => TimeSpan.TryParseExact(pp.Value, "g", CultureInfo.InvariantCulture, out TimeSpan val) ? val : invalidValue);

          // Enum
          m_Serializers.Add(typeof(Enum),
            v => new PersistentParam("e", v.ToString(), v.GetType().Name));
          // Enums are written as their name, with the enum type's short name in metainfo, but are
          // read back only as that name string, not as an enum value.
          m_Deserializers.Add("e",
            pp => pp.Value);

          // Invalid value
          m_Serializers.Add(typeof(InvalidAuditParameter),
            v => new PersistentParam("?", null, ((InvalidAuditParameter)v).Type, ((InvalidAuditParameter)v).Error));
          // "?" records become InvalidAuditParameter carrying the original type name and error, so
          // invalid entries survive a write and read cycle.
          m_Deserializers.Add("?",
            pp => new InvalidAuditParameter(pp.Metainfo, pp.Error));
        }
      }
    }

    /// <summary>
    /// Conversion of typed value to convertable value.
    /// <remarks>Supported typed values: null, all primitive tyoes, GUID and DateTime + string</remarks>
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <returns>Convertable string value with type.</returns>
    public static PersistentParam ConvertObjectParamToPersistentParam(object value)
    {
      // A null value becomes a record with no tag and no value, which
      // ConvertPersistentParamToObjectParam maps back to null.
      if (value == null)
        return new PersistentParam(null, null);

      var type = value.GetType();

      // Init must run before the tables are read.
      Init();

      // Lookup uses the exact type, with enums redirected to the shared Enum key; a boxed int?
      // arrives here as Int32, while types not listed, such as List<int>, fall to the else branch.
      if (m_Serializers.TryGetValue(type.IsEnum ? typeof(Enum) : type, out Func<object, PersistentParam> ser))
      {
        try
        {
          return ser(value);
        }
        catch (Exception e)
        {
          Logger?.LogError(e, "Failed conversion object to PersistentParam.");
          // An exception thrown by a serializer is turned into a "?" record holding the type name
          // and the exception message.
          return new PersistentParam("?", null, type.Name, e.Message);
        }
      }
      else
      {
        Logger?.LogError("Conversion object of type '{0}' to PersistenParam is not supported.", type.Name);
        // For example, an object[] value yields a "?" record with type name "Object[]".
        return new PersistentParam("?", null, type.Name, "Not supported parameter type.");
      }
    }

    /// <summary>
    /// Conversion of convertable value to original typed value.
    /// </summary>
    /// <param name="value">Convertable value.</param>
    /// <returns>Typed value.</returns>
    public static object ConvertPersistentParamToObjectParam(PersistentParam value)
    {
      // Only a fully empty record means null; a record that has just an Error set continues on to
      // the type check.
      if ((value == null) || ((value.Type == null) && (value.Error == null) && (value.Value == null)))
        return null;

      // A value or error without a tag cannot be routed to any deserializer.
      if (value.Type == null)
      {
        Logger?.LogError("Failed conversion PersistentParam withnout type defined.");
        return new InvalidAuditParameter(null, "missing type");
      }

      Init();

      if (m_Deserializers.TryGetValue(value.Type, out Func<PersistentParam, object> deser))
      {
        try
        {
          return deser(value);
        }
        catch (Exception e)
        {
          Logger?.LogError(e, "Failed conversion PersistentParam of type '{0}'.", value.Type);
          // A deserializer that throws, rather than returning the marker, is reported with its
          // tag.
          return new InvalidAuditParameter(value.Type, "serialize error");
        }
      }
      else
      {
        Logger?.LogError("Conversion PersistentParam of type '{0}' is not supported.", value.Type);
        // An unknown tag, for example "x", is kept as an invalid parameter instead of being
        // dropped.
        return new InvalidAuditParameter(value.Type, "not supported parameter type");
      }
    }

    /// <summary>
    /// Conversion array of typed values to array of convertable values.
    /// </summary>
    /// <param name="values">Array of typed values.</param>
    /// <returns>Array of convertable values.</returns>
    public static PersistentParam[] ConvertToPersistentParams(object[] values)
    {
      if (values == null)
        return null;

      Init();

      PersistentParam[] result = new PersistentParam[values.Length];
      // Each element is converted on its own, so a bad element yields its own invalid entry while
      // length and order are kept.
      for (int i = 0; i < values.Length; i++)
      {
        result[i] = ConvertObjectParamToPersistentParam(values[i]);
      }
      return result;
    }

    /// <summary>
    /// Conversion array of convertable values to array of typed values.
    /// </summary>
    /// <param name="values">Array of convertable values.</param>
    /// <returns>Array of typed values.</returns>
    public static object[] ConvertToTypedParams(PersistentParam[] values)
    {
      if (values == null)
        return null;

      Init();

      object[] result = new object[values.Length];
      for (int i = 0; i < values.Length; i++)
      {
        result[i] = ConvertPersistentParamToObjectParam(values[i]);
      }
      return result;
    }

    /// <summary>
    /// Serialization of values with type description.
    /// </summary>
    /// <param name="values">Values to serialize.</param>
    /// <returns>Serialized values.</returns>
    public static string Serialize(object[] values)
    {
      return Serialize(ConvertToPersistentParams(values));
    }

    /// <summary>
    /// Serialization of values with type description.
    /// </summary>
    /// <param name="parameters">Values to serialize.</param>
    /// <returns>Serialized values.</returns>
    public static string Serialize(PersistentParam[] parameters)
    {
      // The output is compact JSON with no indentation; a null array gives null, not the text
      // "null".
      return parameters != null ? JsonConvert.SerializeObject(parameters, Formatting.None) : null;
    }

    /// <summary>
    /// Deserialization of values with type description.
    /// </summary>
    /// <param name="values">Values to deserialize.</param>
    /// <returns>Deserialized values.</returns>
    public static object[] Deserialize(string values)
    {
      if (values == null)
        return null;

      Init();

      // JSON text "null" yields a null array and therefore a null result; malformed JSON is not
      // caught here, so the exception from JsonConvert reaches the caller.
      return ConvertToTypedParams(JsonConvert.DeserializeObject<PersistentParam[]>(values));
    }
  }
}
