/*
 * Converts one SSRow to and from a JSON object holding a "columns" definition and a "values" array
 * of strings, one per column in column order. WriteJson runs each cell through SSColumn.FixValue
 * and then SSColumn.ConvertValueToString, and ReadJson reverses that with
 * SSColumn.ConvertStringToValue before storing each value through SSRow.SetColumnValue. ReadJson
 * reads the properties strictly in the order "columns" then "values", and any other order or name
 * throws.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSRowJsonConverter : JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      SSRow row = value as SSRow;
      if (row == null)
        throw new StructuredStorageException("Cannot serialize null row");
      if (row.Columns == null)
        throw new StructuredStorageException("Cannot serialize row with no column.");

      // A row that has ParentRows writes only "values" and leaves out the "columns" object.
      bool isPartOfArray = row.ParentRows != null;

      writer.WriteStartObject();

      if (!isPartOfArray)
      {
        writer.WritePropertyName("columns");
        serializer.Serialize(writer, row.Columns);
      }

      writer.WritePropertyName("values");
      writer.WriteStartArray();

      // i starts at -1 and is bumped first, so it matches the position of column within
      // row.Columns, which is also its index into row.Values.
      int i = -1;
      foreach (SSColumn column in row.Columns)
      {
        i++;
        object value4Serialize = SSColumn.FixValue("Serialized", column.GetFullName, column.Type, row.Values[i]); 
        string concreteValue = SSColumn.ConvertValueToString(column.Type, value4Serialize);
        writer.WriteValue(concreteValue);
      }

      writer.WriteEndArray();
      writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (objectType != typeof(SSRow))
        throw new StructuredStorageException("SSRow deserializer cannot deserialize type of '{0}'", objectType.FullName);

      SSColumns columns = null;

      // The reader starts on the object's StartObject token. The first Read must land on the
      // "columns" property name and the second on its value, which the serializer then consumes.
      if (reader.Read() && reader.TokenType == JsonToken.PropertyName && (reader.Value as string) == "columns" && reader.Read())
      {
        columns = serializer.Deserialize<SSColumns>(reader);
      }

      if (columns == null)
        throw new StructuredStorageException("Cannot find or deserialize 'columns' object.");

      bool hasNextPropertyValues = reader.Read() && reader.TokenType == JsonToken.PropertyName && (reader.Value as string) == "values";
      if (!hasNextPropertyValues)
        throw new StructuredStorageException("Cannot find 'values' object.");

      SSRow row = new SSRow(columns);

      // If "values" is not followed by an array, the row is returned with its columns but no
      // values set.
      if (reader.Read() && reader.TokenType == JsonToken.StartArray)
      {
        string[] values = serializer.Deserialize<string[]>(reader);
        reader.Read(); // SEEK END OF 'VALUES' ARRAY!!

        // A row of 3 columns needs exactly 3 strings. Two or four strings throw, and so does a
        // JSON null array, which is reported as 0 values.
        if (values == null || values.Length != columns.Count)
          throw new StructuredStorageException("Cannot deserialize 'values' array. Count of found values ({0}) must match with count of columns ({1}).", values == null ? 0 : values.Length, columns.Count);

        int j = 0;
        foreach (SSColumn column in columns)
        {
          object value4Read = SSColumn.ConvertStringToValue(column.Type, values[j++]);
          row.SetColumnValue(column.Name, column.Type, value4Read);
        }
      }
      return row;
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
