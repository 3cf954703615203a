/*
 * Column data types, numbered from 1 so that a default 0 matches no member. They are serialized by
 * name, so renaming a member changes the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RALROVO.StructuredStorage.Shared
{
 [JsonConverter(typeof(StringEnumConverter))]
 public enum SSColumnType
 {
  AutoIncrementedPrimaryKeyInt64 = 1,
  Int64,
  ShortString,
  Boolean,
  Double,
  Guid,
  DateTime,
  TimeSpan,
  LongString,
  Binary,
  AutoIncrementedPrimaryKeyInt32,
  Int32,
 }
}
