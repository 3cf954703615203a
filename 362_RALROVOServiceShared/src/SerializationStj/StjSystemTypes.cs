/*
 * Links built-in .NET scalar types to JSON handlers in both directions, so values whose type
 * travels as a name can be written and read back. Writing is a lookup by System.Type in a table
 * filled once by the static constructor; each entry holds a type name, a flag and a delegate that
 * casts the boxed value and passes it to the matching StjScalarRW.Write overload. Reading switches
 * on a type name, calls the matching StjScalarRW reader and returns the result boxed in an out
 * object. Every name the write table stores is among the names the reader accepts, so a name
 * produced when writing resolves when reading.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RALROVO.Service.Shared.SerializationStj {
  public static class StjSystemTypes {
    /// <summary>
    /// A static constructor runs once, before the first use of the class, so WritersInfo is filled
    /// before any caller can read it. The dictionary is wrapped in a ReadOnlyDictionary, so no
    /// entries can be added or removed through WritersInfo.
    /// </summary>
    static StjSystemTypes() {
      // Each delegate takes the value as object and casts it back. For value types, a cast like
      // (int)v needs the box to hold exactly that type. A cast like (int?)v also accepts null. For
      // example, the int entry given a boxed 5 calls the int overload of StjScalarRW.Write with 5.
      // The flag is false for the string, numeric, char and bool entries and true for the Guid,
      // DateTime, TimeSpan and byte[] entries.
      WritersInfo = new ReadOnlyDictionary<System.Type, StjSystemTypeInfoForWriter>(new Dictionary<System.Type, StjSystemTypeInfoForWriter>() {
        { typeof(string), new StjSystemTypeInfoForWriter("string", false, (writer, context, v) => StjScalarRW.Write(writer, context, (string)v)) },
        { typeof(int), new StjSystemTypeInfoForWriter("int", false, (writer, context, v) => StjScalarRW.Write(writer, context, (int)v)) },
        { typeof(int?), new StjSystemTypeInfoForWriter("int?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (int?)v)) },
        { typeof(long), new StjSystemTypeInfoForWriter("long", false, (writer, context, v) => StjScalarRW.Write(writer, context, (long)v)) },
        { typeof(long?), new StjSystemTypeInfoForWriter("long?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (long?)v)) },
        { typeof(uint), new StjSystemTypeInfoForWriter("uint", false, (writer, context, v) => StjScalarRW.Write(writer, context, (uint)v)) },
        { typeof(uint?), new StjSystemTypeInfoForWriter("uint?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (uint?)v)) },
        { typeof(ulong), new StjSystemTypeInfoForWriter("ulong", false, (writer, context, v) => StjScalarRW.Write(writer, context, (ulong)v)) },
        { typeof(ulong?), new StjSystemTypeInfoForWriter("ulong?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (ulong?)v)) },
        { typeof(float), new StjSystemTypeInfoForWriter("float", false, (writer, context, v) => StjScalarRW.Write(writer, context, (float)v)) },
        { typeof(float?), new StjSystemTypeInfoForWriter("float?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (float?)v)) },
        { typeof(double), new StjSystemTypeInfoForWriter("double", false, (writer, context, v) => StjScalarRW.Write(writer, context, (double)v)) },
        { typeof(double?), new StjSystemTypeInfoForWriter("double?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (double?)v)) },
        { typeof(char), new StjSystemTypeInfoForWriter("char", false, (writer, context, v) => StjScalarRW.Write(writer, context, (char)v)) },
        { typeof(char?), new StjSystemTypeInfoForWriter("char?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (char?)v)) },
        { typeof(byte), new StjSystemTypeInfoForWriter("byte", false, (writer, context, v) => StjScalarRW.Write(writer, context, (byte)v)) },
        { typeof(byte?), new StjSystemTypeInfoForWriter("byte?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (byte?)v)) },
        { typeof(bool), new StjSystemTypeInfoForWriter("bool", false, (writer, context, v) => StjScalarRW.Write(writer, context, (bool)v)) },
        { typeof(bool?), new StjSystemTypeInfoForWriter("bool?", false, (writer, context, v) => StjScalarRW.Write(writer, context, (bool?)v)) },
        { typeof(System.Guid), new StjSystemTypeInfoForWriter("Guid", true, (writer, context, v) => StjScalarRW.Write(writer, context, (System.Guid)v)) },
        { typeof(System.Guid?), new StjSystemTypeInfoForWriter("Guid?", true, (writer, context, v) => StjScalarRW.Write(writer, context, (System.Guid?)v)) },
        { typeof(System.DateTime), new StjSystemTypeInfoForWriter("DateTime", true, (writer, context, v) => StjScalarRW.Write(writer, context, (System.DateTime)v)) },
        { typeof(System.DateTime?), new StjSystemTypeInfoForWriter("DateTime?", true, (writer, context, v) => StjScalarRW.Write(writer, context, (System.DateTime?)v)) },
        { typeof(System.TimeSpan), new StjSystemTypeInfoForWriter("TimeSpan", true, (writer, context, v) => StjScalarRW.Write(writer, context, (System.TimeSpan)v)) },
        { typeof(System.TimeSpan?), new StjSystemTypeInfoForWriter("TimeSpan?", true, (writer, context, v) => StjScalarRW.Write(writer, context, (System.TimeSpan?)v)) },
        { typeof(byte[]), new StjSystemTypeInfoForWriter("BinaryB64", true, (writer, context, v) => StjScalarRW.Write(writer, context, (byte[])v)) },
      });
    }

    /// <summary>
    /// Keys are exact types, so typeof(int) and typeof(int?) are separate entries with separate
    /// names.
    /// </summary>
    public static ReadOnlyDictionary<System.Type, StjSystemTypeInfoForWriter> WritersInfo;

    /// <summary>
    /// Accepts both the C# keyword and the CLR name for each primitive, with or without a trailing
    /// "?". Guid, DateTime, TimeSpan and BinaryB64 have a single spelling each. The return value,
    /// not o, tells whether the name was recognised, because a recognised case may still leave o
    /// null when its reader returns null.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static bool TryReadSystemTypeValue(string typeName, ref System.Text.Json.Utf8JsonReader reader, StjReadContext context, out object o) {
      // An out parameter must be assigned on every path, so o starts as null and stays null when
      // the name is unknown.
      o = null;
      switch (typeName) {
        case "string":
        case "String":
        // Both spellings of string use the nullable reader. There is no separate non-nullable
        // string case.
        o = StjScalarRW.ReadStringNullable(ref reader, context);
          break;
        case "int":
        case "Int32":
        // The int result is boxed into o, so "int" with a JSON value of 42 leaves o holding a
        // boxed int 42.
        o = StjScalarRW.ReadInt32(ref reader, context);
          break;
        case "int?":
        case "Int32?":
        o = StjScalarRW.ReadInt32Nullable(ref reader, context);
          break;
        case "uint":
        case "UInt32":
        o = StjScalarRW.ReadUInt32(ref reader, context);
          break;
        case "uint?":
        case "UInt32?":
        o = StjScalarRW.ReadUInt32Nullable(ref reader, context);
          break;
        case "long":
        case "Int64":
        o = StjScalarRW.ReadInt64(ref reader, context);
          break;
        case "long?":
        case "Int64?":
        o = StjScalarRW.ReadInt64Nullable(ref reader, context);
          break;
        case "ulong":
        case "UInt64":
        o = StjScalarRW.ReadUInt64(ref reader, context);
          break;
        case "ulong?":
        case "UInt64?":
        o = StjScalarRW.ReadUInt64Nullable(ref reader, context);
          break;
        case "float":
        case "Single":
        o = StjScalarRW.ReadFloat(ref reader, context);
          break;
        case "float?":
        case "Single?":
        o = StjScalarRW.ReadFloatNullable(ref reader, context);
          break;
        case "double":
        case "Double":
        o = StjScalarRW.ReadDouble(ref reader, context);
          break;
        case "double?":
        case "Double?":
        o = StjScalarRW.ReadDoubleNullable(ref reader, context);
          break;
        case "char":
        case "Char":
        o = StjScalarRW.ReadChar(ref reader, context);
          break;
        case "char?":
        case "Char?":
        o = StjScalarRW.ReadCharNullable(ref reader, context);
          break;
        case "byte":
        case "Byte":
        o = StjScalarRW.ReadByte(ref reader, context);
          break;
        case "byte?":
        case "Byte?":
        o = StjScalarRW.ReadByteNullable(ref reader, context);
          break;
        case "bool":
        case "Boolean":
        o = StjScalarRW.ReadBool(ref reader, context);
          break;
        case "bool?":
        case "Boolean?":
        o = StjScalarRW.ReadBoolNullable(ref reader, context);
          break;
        // Guid, DateTime and TimeSpan are matched only by these exact names. "System.Guid" or a
        // lower-case form goes to the default case.
        case "Guid":
        o = StjScalarRW.ReadGuid(ref reader, context);
          break;
        case "Guid?":
        o = StjScalarRW.ReadGuidNullable(ref reader, context);
          break;
        case "DateTime":
        o = StjScalarRW.ReadDateTime(ref reader, context);
          break;
        case "DateTime?":
        o = StjScalarRW.ReadDateTimeNullable(ref reader, context);
          break;
        case "TimeSpan":
        o = StjScalarRW.ReadTimeSpan(ref reader, context);
          break;
        case "TimeSpan?":
        o = StjScalarRW.ReadTimeSpanNullable(ref reader, context);
          break;
        case "BinaryB64":
        // "BinaryB64" is the name the write table uses for byte[]. It is read with the nullable
        // byte reader, and no "byte[]" spelling is accepted.
        o = StjScalarRW.ReadBytesNullable(ref reader, context);
          break;
        // Matching is an exact, case-sensitive string comparison. "INT" or "Decimal" ends here,
        // returning false without calling any reader, so the reader is left where it was.
        default:
          return false;
      }
      // This is reached only after one of the cases above has assigned o from its reader.
      return true;
    }
  }
}
