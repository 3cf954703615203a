/*
 * Converts an SSRows to and from a JSON object with a "columns" definition written once and a
 * "rows" array, in which each row is an array of strings ordered like the columns. Writing
 * converts each cell with SSColumn.FixValue and SSColumn.ConvertValueToString. Reading turns each
 * string back with SSColumn.ConvertStringToValue, builds an SSRow per inner array and appends it
 * with SSRows.AddRow. The "columns" property must come before "rows" or ReadJson throws.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSRowsJsonConverter : JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      SSRows rows = value as SSRows;
      if (rows == null)
        throw new StructuredStorageException("Cannot serialize null rows");
      if (rows.Columns == null)
        throw new StructuredStorageException("Cannot serialize rows with no column.");

      writer.WriteStartObject();

      {
        writer.WritePropertyName("columns");
        serializer.Serialize(writer, rows.Columns);
      }

      writer.WritePropertyName("rows");
      writer.WriteStartArray();

      // Each row is written as a bare array with no property names, so a row's meaning depends on
      // the shared "columns" object.
      foreach (SSRow row in rows)
      {
        writer.WriteStartArray();

        int i = -1;
        foreach (SSColumn column in row.Columns)
        {
          i++;
          object value4Serialize = SSColumn.FixValue("Serialized", column.GetFullName, column.Type, row.Values[i]);
          string concreteValue = SSColumn.ConvertValueToString(column.Type, value4Serialize);
          writer.WriteValue(concreteValue);
        }

        writer.WriteEndArray();
      }

      writer.WriteEndArray();
      writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (objectType != typeof(SSRows))
        throw new StructuredStorageException("SSRows deserializer cannot deserialize type of '{0}'", objectType.FullName);

      SSColumns columns = null;

      if (reader.Read() && reader.TokenType == JsonToken.PropertyName && (reader.Value as string) == "columns" && reader.Read())
      {
        columns = serializer.Deserialize<SSColumns>(reader);
      }

      if (columns == null)
        throw new StructuredStorageException("Cannot find or deserialize 'columns' object.");

      bool hasNextPropertyValues = reader.Read() && reader.TokenType == JsonToken.PropertyName && (reader.Value as string) == "rows";
      if (!hasNextPropertyValues)
        throw new StructuredStorageException("Cannot find 'rows' object.");

      SSRows result = new SSRows(columns);

      // An empty "rows" array gives an SSRows with columns and no rows. A value after "rows" that
      // is not an array leaves it empty too.
      if (reader.Read() && reader.TokenType == JsonToken.StartArray)
      {
        int rowIndex = -1;
        // The loop takes one inner array per row and stops at the first token that is not
        // StartArray, normally the EndArray that closes "rows".
        while (reader.Read() && reader.TokenType == JsonToken.StartArray)
        {
          rowIndex++;
          string[] values = serializer.Deserialize<string[]>(reader);

          // Row indexes in the error are zero-based, so a bad first row is reported as row 0.
          if (values == null || values.Length != columns.Count)
            throw new StructuredStorageException("Cannot deserialize values array from {0}. row. Count of found values ({1}) must match with count of columns ({2}).",
                                                  rowIndex, values == null ? 0 : values.Length, columns.Count);

          SSRow row = new SSRow(result);

          int i = 0;
          foreach (SSColumn column in columns)
          {
            object value4Read = SSColumn.ConvertStringToValue(column.Type, values[i++]);
             
            row.SetColumnValue(column.Name, column.Type, value4Read);
          }

          result.AddRow(row);
        }
        reader.Read(); // SEEK END OF 'ROWS' ARRAY!!!
      }

      return result;
    }

    public override bool CanRead
    {
      get { return true; }
    }

    public override bool CanConvert(Type objectType)
    {
      return true;
    }
  }
}
