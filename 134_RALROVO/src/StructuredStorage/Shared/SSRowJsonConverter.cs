/*
 * Converts a single SSRow to and from a JSON object that holds an optional "columns" entry and a
 * "values" array of strings. When writing, the columns are left out if the row belongs to an
 * SSRows collection. Each value is normalised with SSColumn.FixValue and turned into text in
 * column order. When reading, the converter expects exactly the sequence "columns", then "values".
 * It rebuilds SSColumns, creates the row and sets each value parsed back from its string.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSRowJsonConverter : JsonConverter
  {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var row = value as SSRow;

      if (row == null) throw new StructuredStorageException("Cannot serialize null row");
      if (row.Columns == null) throw new StructuredStorageException("Cannot serialize row with no column.");

      // A row owned by an SSRows shares that collection's columns, which are written once at the
      // collection level, so they are skipped here.
      var isRows = row.ParentRows != null;

      writer.WriteStartObject();
      if (!isRows)
      {
        writer.WritePropertyName("columns");
        serializer.Serialize(writer, row.Columns);
      }

      writer.WritePropertyName("values");
      writer.WriteStartArray();

      // idx starts at -1 and is incremented first, so it equals the current column's position in
      // row.Values; values pair with columns purely by position.
      var idx = -1;
      foreach (var column in row.Columns)
      {
        idx++;

        var cval = SSColumn.FixValue("Serialized", column.GetFullName(), column.Type, row.Values[idx]);
        var valueText = SSColumn.ConvertValueToString(column.Type, cval);

        writer.WriteValue(valueText);
      }

      writer.WriteEndArray();
      writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType,
        object existingValue, JsonSerializer serializer)
    {
      if (objectType != typeof(SSRow)) throw new StructuredStorageException("SSRow deserializer cannot deserialize type of '{0}'", objectType.FullName);

      SSColumns columns = null;

      // The reader starts on the object's start token, so the first Read must land on the
      // "columns" property name and the second on its value, which Deserialize then consumes.
      if (reader.Read()
      && reader.TokenType == JsonToken.PropertyName
      && reader.Value as string == "columns"
      && reader.Read())
      {
        columns = serializer.Deserialize<SSColumns>(reader);
      }

      if (columns == null) throw new StructuredStorageException("Cannot find or deserialize 'columns' object.");

      // The property right after columns must be "values"; any other order throws.
      if (!reader.Read()
      || reader.TokenType != JsonToken.PropertyName
      || reader.Value as string != "values")
        throw new StructuredStorageException("Cannot find 'values' object.");

      var row = new SSRow(columns);
      // If the token after "values" is not an array start, the row is returned with no values set.
      if (reader.Read()
      && reader.TokenType == JsonToken.StartArray)
      {
        var vals = serializer.Deserialize<string[]>(reader);

        // Deserialize leaves the reader on the array's end token; this Read moves past it to the
        // object's closing token.
        reader.Read(); //skip end array

        // For example, two columns with ["1"] throws, reporting 1 found value and 2 columns.
        if (vals == null || vals.Length != columns.Count)
          throw new StructuredStorageException("Cannot deserialize 'values' array. Count of found values ({0}) must match with count of columns ({1}).", vals == null ? 0 : vals.Length, columns.Count);

        int idx = 0;
        foreach (var column in columns)
        {
          var sval = vals[idx++];
          var cval = SSColumn.ConvertStringToValue(column.Type, sval);
          row.SetColumnValue(column.Name, column.Type, cval);
        }
      }

      return row;
    }

    public override bool CanRead { get { return true; } }

    /// <summary>
    /// Accepts any type; ReadJson itself rejects anything that is not SSRow.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
      return true;
    }

  }
}
