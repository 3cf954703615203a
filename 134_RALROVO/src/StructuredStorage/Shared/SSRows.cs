/*
 * Holds a set of rows that share one SSColumns instance, together with the JSON converter for it.
 * Rows created here get a back-reference to the collection, and AddRow only accepts rows whose
 * Columns is the very same object. The converter writes the columns once and then a "rows" array
 * of plain string arrays. It reads them back in that fixed order, rebuilding each row and adding
 * it through AddRow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RALROVO.StructuredStorage.Shared
{
  /// <summary>
  /// Newtonsoft uses SSRowsJsonConverter for this type wherever it is serialized.
  /// </summary>
  [Newtonsoft.Json.JsonConverter(typeof(SSRowsJsonConverter))]
  public class SSRows : IEnumerable<SSRow>
  {
    //columns on one place to eliminate data  redundancy
    public readonly SSColumns Columns;
    //row columns must have shared reference and not from data cololumns! rows can cantain only actual columns subset 
    private readonly List<SSRow> m_Rows;

    /// <summary>
    /// The given columns instance is stored as-is; rows added later are compared against it by
    /// reference.
    /// </summary>
    public SSRows(SSColumns columns)
    {
      if (columns == null) throw new StructuredStorageException("Argument columns.");

      this.Columns = columns;
      this.m_Rows = new List<SSRow>();
    }

    [JsonIgnore]
    public int RowCount { get { return m_Rows == null ? 0 : m_Rows.Count; } }

    [JsonIgnore]
    public SSRow this[int i] { get { return m_Rows[i]; } }

    /// <summary>
    /// Passing null creates a new row bound to this collection. A row whose columns object is
    /// distinct, even if identical in content, is rejected because the comparison is by reference.
    /// </summary>
    public SSRow AddRow(SSRow row = null)
    {
      if (row != null && !object.ReferenceEquals(row.Columns, this.Columns)) throw new StructuredStorageException("Source row cannot be null and must has the same columns as target rows.");

      if (row == null) row = new SSRow(this);

      m_Rows.Add(row);
      return row;
    }

    /// <summary>
    /// Values are positional and their count must equal Columns.Count exactly: for example, 3
    /// columns with 2 values throws. Each value goes through FixValue with the "Insert" context
    /// before it is stored.
    /// </summary>
    public void AddRowAllValues(params object[] values)
    {
      if (values == null) throw new StructuredStorageException("Argument values cannot be null.");
      if (values.Length != Columns.Count) throw new StructuredStorageException("Values count does not match with count of row columns.");

      var idx = 0;
      var row = new SSRow(this);
      foreach (var column in Columns)
      {
        var cval = SSColumn.FixValue("Insert", column.GetFullName(), column.Type, values[idx]);
        row[idx] = cval;

        idx++;
      }

      m_Rows.Add(row);
    }

    /// <summary>
    /// Both enumerators walk m_Rows directly, so adding rows during enumeration makes the List
    /// enumerator throw.
    /// </summary>
    public IEnumerator<SSRow> GetEnumerator()
    {
      foreach (var row in m_Rows)
      {
        yield return row;
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      foreach (var row in m_Rows)
      {
        yield return row;
      }
    }
  }

  public class SSRowsJsonConverter : JsonConverter
  {
    /// <summary>
    /// Output shape is {"columns": ..., "rows": [[...], [...]]}, with no column names repeated per
    /// row.
    /// </summary>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var rows = value as SSRows;

      if (rows == null) throw new StructuredStorageException("Cannot serialize null rows");
      if (rows.Columns == null) throw new StructuredStorageException("Cannot serialize rows with no column.");

      writer.WriteStartObject();
      writer.WritePropertyName("columns");
      serializer.Serialize(writer, rows.Columns);

      writer.WritePropertyName("rows");
      writer.WriteStartArray();

      foreach (var row in rows)
      {
        writer.WriteStartArray();
        var idx = -1;
        // Each value is paired with row.Columns by position and converted to text the same way
        // SSRowJsonConverter does.
        foreach (var column in row.Columns)
        {
          idx++;

          var cval = SSColumn.FixValue("Serialized", column.GetFullName(), column.Type, row.Values[idx]);
          var valueText = SSColumn.ConvertValueToString(column.Type, cval);

          writer.WriteValue(valueText);
        }
        writer.WriteEndArray();
      }

      writer.WriteEndArray();
      writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType,
        object existingValue, JsonSerializer serializer)
    {
      if (objectType != typeof(SSRows)) throw new StructuredStorageException("SSRows deserializer cannot deserialize type of '{0}'", objectType.FullName);

      SSColumns columns = null;

      // The reader starts on the object's start token; the first Read must reach the "columns"
      // name and the second its value.
      if (reader.Read()
      && reader.TokenType == JsonToken.PropertyName
      && reader.Value as string == "columns"
      && reader.Read())
      {
        columns = serializer.Deserialize<SSColumns>(reader);
      }

      if (columns == null) throw new StructuredStorageException("Cannot find or deserialize 'columns' object.");

      // "rows" must come immediately after columns, or deserialization fails.
      if (!reader.Read()
      || reader.TokenType != JsonToken.PropertyName
      || reader.Value as string != "rows")
        throw new StructuredStorageException("Cannot find 'rows' object.");

      var rows = new SSRows(columns);

      // If "rows" is not followed by an array start, an empty collection is returned.
      if (reader.Read()
      && reader.TokenType == JsonToken.StartArray)
      {
        int rowIdx = -1;
        // Each inner StartArray begins one row. The loop ends at the first other token, normally
        // the outer array's end, because Deserialize leaves the reader on each inner array's end.
        while (reader.Read()
          && reader.TokenType == JsonToken.StartArray)
        {
          rowIdx++;
          var values = serializer.Deserialize<string[]>(reader);

          // rowIdx in the message is zero-based, so the first row reports 0.
          if (values == null || values.Length != columns.Count)
            throw new StructuredStorageException("Cannot deserialize values array from {0}. row. Count of found values ({1}) must match with count of columns ({2}).", rowIdx, values == null ? 0 : values.Length, columns.Count);

          // The row is created with SSRow(rows), the same way AddRow builds its default row, so
          // the reference check in AddRow applies to it.
          var row = new SSRow(rows);

          int valueIdx = 0;
          foreach (var column in columns)
          {
            var sval = values[valueIdx++];
            var cvalue = SSColumn.ConvertStringToValue(column.Type, sval);
            row.SetColumnValue(column.Name, column.Type, cvalue);
          }

          rows.AddRow(row);
        }

        // Moves past the outer array's end token to the object's closing token.
        reader.Read();
      }

      return rows;
    }

    public override bool CanRead { get { return true; } }

    /// <summary>
    /// Accepts any type; ReadJson itself rejects anything that is not SSRows.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
      return true;
    }
  }
}
