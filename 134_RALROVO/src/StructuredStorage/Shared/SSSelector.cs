/*
 * Builds select queries through a staged chain: table selector, then projection, filter, sort and
 * finally a reader. Each stage keeps a reference to the one before it, and the shortcut methods on
 * earlier stages fill in the later stages with defaults: all columns, no filter and no sort. Only
 * SSSelectorSorted.GetReader assembles a SelectInput, from the table's schema, the context info
 * and the stage state. It gives an SSReader a callback that queries the server through the table's
 * client facade. Projection and sort columns are checked when their stage is created; filter
 * columns are checked when a reader is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSSelector : ISelector
  {
    internal SSTable m_Table;
    internal ILogger m_Logger;
    internal ILoggerFactory m_LoggerFactory;

    public SSSelector(SSTable table, ILoggerFactory loggerFactory)
    {
      m_LoggerFactory = loggerFactory;
      // Without a logger factory the logger stays null.
      m_Logger = loggerFactory == null ? null : loggerFactory.CreateLogger<SSSelector>();

      m_Table = table;
    }

    public SSSelectorProjected Projection(params string[] columns)
    {
      return new SSSelectorProjected(this, columns);
    }

    public SSSelectorFiltered SetFilter(SSFilter filter)
    {
      // Filtering without an explicit projection selects every table column.
      return Projection(GetAllColumns()).SetFilter(filter);
    }

    private string[] GetAllColumns()
    {
      var result = new List<string>();

      result.AddRange(m_Table.Columns.GetColumnNames());

      return result.ToArray();
    }

    public SSReader GetReader(ISSContext context, int offset = 0)
    {
      return Projection(GetAllColumns()).GetReader(context, offset);
    }
  }

  public class SSSelectorProjected : ISelector
  {
    internal SSSelector m_Selector;
    internal string[] m_Columns;

    /// <summary>
    /// Null columns are allowed and passed unchanged into SelectInput.Columns; every given name
    /// must exist in the table, or the first unknown one throws.
    /// </summary>
    public SSSelectorProjected(SSSelector selector, string[] columns)
    {
      m_Selector = selector;
      m_Columns = columns;

      if (columns != null)
      {
        foreach (var column in columns)
        {
          SSColumn c;
          if (!selector.m_Table.Columns.TryGetValue(column, out c))
            throw new StructuredStorageException("Unknown column name '{0}' for projecting.", column);
        }
      }
    }

    public SSSelectorFiltered SetFilter(SSFilter filter)
    {
      return new SSSelectorFiltered(this, filter);
    }

    public SSSelectorSorted SetSort(SSSort sort)
    {
      // Sorting without a filter inserts an empty filter stage.
      return SetFilter(null).SetSort(sort);
    }

    public SSReader GetReader(ISSContext context, int offset = 0)
    {
      return SetFilter(null).GetReader(context, offset);
    }
  }

  public class SSSelectorFiltered : ISelector
  {
    internal SSSelectorProjected m_SelectorProjection;
    internal SSFilter m_Filter;

    public SSSelectorFiltered(SSSelectorProjected selectorProjection, SSFilter filter)
    {
      m_SelectorProjection = selectorProjection;
      m_Filter = filter;
    }

    public SSSelectorSorted SetSort(SSSort sort)
    {
      return new SSSelectorSorted(this, sort);
    }

    public SSReader GetReader(ISSContext context, int offset = 0)
    {
      return SetSort(null).GetReader(context, offset);
    }
  }

  public class SSSelectorSorted : ISelector
  {
    private SSSelectorFiltered m_SelectorFiltered;
    private SSSort m_Sort;

    public SSSelectorSorted(SSSelectorFiltered selectorFiltered, SSSort sort)
    {
      m_SelectorFiltered = selectorFiltered;
      m_Sort = sort;

      // Sort columns are checked against all table columns, not just the projected ones.
      if (sort != null) sort.CheckColumns(selectorFiltered.m_SelectorProjection.m_Selector.m_Table.Columns);
    }

    public SSReader GetReader(ISSContext context, int offset = 0)
    {
      var contextInfo = context.GetContextInfo();

      var table = m_SelectorFiltered.m_SelectorProjection.m_Selector.m_Table;

      var filter = m_SelectorFiltered.m_Filter;

      // A local copy is passed by ref, so any change made here leaves the stored m_Filter
      // unchanged; only what remains is column-checked.
      SSFilter.RemoveUnappliedFilters(ref filter);

      if (filter != null) filter.CheckColumns(table.Columns);

      // Each request asks for at most 1000 rows, starting at the caller's offset.
      var input = new SelectInput()
      {
        DatabaseToken = table.Schema.Token,
        DatabaseName = table.Schema.Name,
        DatabaseVersionKey = table.Schema.VersionKey,
        ProjectId = contextInfo.ProjectId,
        LockId = contextInfo.LockId,
        TransactionId = contextInfo.TransactionId,
        Table = table.Name,
        Columns = m_SelectorFiltered.m_SelectorProjection.m_Columns,
        Filter = filter,
        Sort = m_Sort,
        Offset = offset,
        Count = 1000
      };

      var cf = m_SelectorFiltered.m_SelectorProjection.m_Selector.m_Table.m_ClientFacade;

      // The callback uses the input it is given rather than the captured one. It reuses the
      // cancellation token and project id read when the reader was created, and checks the schema
      // version against the response data only when the call succeeded.
      return new SSReader(cf, input, async (i) =>
      {
        var output = await cf.CallAPIMethodWithSchemaUploadAsync<SelectOutput>(async (client) =>
        {
          var r = await client.SelectAsync(i, contextInfo.CancellationToken);
          return r;
        }, contextInfo.ProjectId, contextInfo.CancellationToken);

        cf.CheckServerSchemaVersion(i, output.IsOK ? output.Data : null);

        return output;
      });
    }
  }
}
