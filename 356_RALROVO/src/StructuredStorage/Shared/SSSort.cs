/*
 * Holds an ordered list of column and direction pairs for sorting a select. SSSort.New starts a
 * list, and Add appends to it and returns the same instance for chaining.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSSort
  {
    [JsonProperty("columnOrderList")]
    List<SSColumnOrder> m_ColumnOrderList;

    [JsonIgnore]
    public IReadOnlyList<SSColumnOrder> ColumnOrderList => m_ColumnOrderList.AsReadOnly();

    public SSSort()
    {
      m_ColumnOrderList = new List<SSColumnOrder>();
    }

    public static SSSort New(string column, SSOrder order = SSOrder.Ascending)
    {
      SSSort result = new SSSort();
      return result.Add(column, SSVerification.ValidateOrder(SSVerification.ValidateOrder(order)));
    }

    public SSSort Add(string column, SSOrder order = SSOrder.Ascending)
    {
      // Column names are not checked here; CheckColumns checks them against a table's columns.
      m_ColumnOrderList.Add(new SSColumnOrder() { Column = column, Order = SSVerification.ValidateOrder(order) });
      return this;
    }

    public void CheckColumns(SSColumns columns)
    {
      foreach (SSColumnOrder columnOrder in m_ColumnOrderList)
      {
        SSColumn col;
        if (!columns.TryGetValue(columnOrder.Column, out col))
          throw new StructuredStorageException("Unknown column name '{0}' for sorting.", columnOrder.Column); 
      }
    }
  }
}
