/*
 * Holds an ordered list of SSRow objects that all share one SSColumns instance, and is written and
 * read as JSON by SSRowsJsonConverter. Rows are appended either as an SSRow or as a full set of
 * values in column order.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
  [JsonConverter(typeof(SSRowsJsonConverter))]
  public class SSRows : IEnumerable<SSRow>
  {
    public readonly SSColumns Columns;
    private readonly List<SSRow> m_Rows;

    public SSRows(SSColumns columns)
    {
      if (columns == null)
        throw new StructuredStorageException("Argument columns.");
      this.Columns = columns;
      m_Rows = new List<SSRow>();
    }

    [JsonIgnore]
    public int RowCount
    {
      get { return m_Rows != null ? m_Rows.Count : 0; }
    }

    [JsonIgnore]
    public SSRow this[int i]
    {
      get
      {
        return m_Rows[i];
      }
    }

    public SSRow AddRow(SSRow row = null)
    {
      // Columns are compared by reference, so a row built from an equal but separate SSColumns is
      // rejected. Passing null instead creates an empty row bound to this collection.
      if (row != null && row.Columns != this.Columns)
        throw new StructuredStorageException("Source row cannot be null and must has the same columns as target rows.");

      if (row == null)
        row = new SSRow(this);

      m_Rows.Add(row);
      return row;
    }

    public void AddRowAllValues(params object[] values)
    {
      if (values == null)
        throw new StructuredStorageException("Argument values cannot be null.");

      // Values must be given one per column, in column order. Each is normalized by
      // SSColumn.FixValue before it is stored by index.
      if (values.Length != Columns.Count)
        throw new StructuredStorageException("Values count does not match with count of row columns.");

      int i = 0;
      SSRow row = new SSRow(this);
      foreach (SSColumn column in Columns)
      {       
        object valueToSet = SSColumn.FixValue("Insert", column.GetFullName, column.Type, values[i]);
        row[i] = valueToSet;
        i++;
      }
      m_Rows.Add(row);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      foreach (SSRow row in m_Rows)
        yield return row;
    }

    public IEnumerator<SSRow> GetEnumerator()
    {
      foreach (SSRow row in m_Rows)
        yield return row;
    }
  }
}
