/*
 * Collects an ordered list of column and direction pairs for sorting, validating each direction on
 * add and checking column names against a table later in CheckColumns.
 */
using System.Collections.Generic;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSSort
  {
    private List<SSColumnOrder> m_ColumnOrderList;

    /// <summary>
    /// Wraps the live list, so entries added later show through an already obtained view.
    /// </summary>
    public IReadOnlyList<SSColumnOrder> ColumnOrderList { get { return m_ColumnOrderList.AsReadOnly(); } }

    public SSSort()
    {
      m_ColumnOrderList = new List<SSColumnOrder>();
    }

    public static SSSort New(string column, SSOrder order = SSOrder.Ascending)
    {
      var sort = new SSSort();
      // Returns the same instance that Add returns, so more Add calls can be chained onto it.
      return sort.Add(column, SSVerification.ValidateOrder(SSVerification.ValidateOrder(order)));
    }

    /// <summary>
    /// Duplicate columns are not rejected; entries keep their insertion order.
    /// </summary>
    public SSSort Add(string column, SSOrder order = SSOrder.Ascending)
    {
      m_ColumnOrderList.Add(new SSColumnOrder() { Column = column, Order = SSVerification.ValidateOrder(order) });
      return this;
    }

    public void CheckColumns(SSColumns columns)
    {
      foreach (var columnOrder in m_ColumnOrderList)
      {
        SSColumn column;
        // Throws on the first sort column the table does not know.
        if (!columns.TryGetValue(columnOrder.Column, out column))
          throw new StructuredStorageException("Unknown column name '{0}' for sorting.", columnOrder.Column);
      }
    }
  }
}
