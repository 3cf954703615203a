/*
 * Builds a table query as a fluent chain of four stages: SSSelector, then projection, filter and
 * sort. Each stage's GetReader fills in the missing later stages with defaults (all table columns,
 * no filter, no sort) and delegates forward, so every path ends in SSSelectorSorted.GetReader.
 * That method assembles a SelectInput from the table's schema, the context info and the chain's
 * settings. It hands the input to an SSReader together with a callback that runs the select
 * through the client facade.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSSelector : ISelector
  {
    internal SSTable m_Table;
    internal ILogger m_Logger;
    internal readonly ILoggerFactory m_LoggerFactory;

    public SSSelector(SSTable table, ILoggerFactory loggerFactory)
    {
      m_LoggerFactory = loggerFactory;
      m_Logger = loggerFactory?.CreateLogger<SSSelector>();

      m_Table = table;
    }

    public SSSelectorProjected Projection(params string[] columns)
    {
      return new SSSelectorProjected(this, columns);
    }

    public SSSelectorFiltered SetFilter(SSFilter filter)
    {
      // User API simplification: NO SELECT builder method nor indication of starting whole column set.
      return Projection(GetAllColumns()).SetFilter(filter);
    }

    public SSSelectorSorted SetSort(SSSort sort)
    {
      return SetFilter(null).SetSort(sort);
    }

    private string[] GetAllColumns()
    {
      var result = new List<string>();
      result.AddRange(m_Table.Columns.GetColumnNames(null));
      return result.ToArray();
    }

    public SSReader GetReader(ISSContext context, int offset = 0)
    {
      return this.Projection(GetAllColumns()).GetReader(context, offset);
    }
  }


  public class SSSelectorProjected : ISelector
  {
    internal readonly SSSelector m_Selector;
    internal readonly string[] m_Columns;

    public SSSelectorProjected(SSSelector selector, string[] columns)
    {
      m_Selector = selector;
      m_Columns = columns;

      // A null column list skips this check and is passed on to SelectInput as is. Otherwise each
      // named column must exist in the table or construction throws.
      if (columns != null)
      {
        foreach (string column in columns)
        {
          SSColumn col;
          if (!selector.m_Table.Columns.TryGetValue(column, out col))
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
      return SetFilter(null).SetSort(sort);
    }

    public SSReader GetReader(ISSContext context, int offset = 0)
    {
      return this.SetFilter(null).GetReader(context, offset);
    }

  }

  public class SSSelectorFiltered : ISelector
  {
    internal readonly SSSelectorProjected m_SelectorProjection;
    internal readonly SSFilter m_Filter;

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
      return this.SetSort(null).GetReader(context, offset);
    }
  }

  public class SSSelectorSorted: ISelector
  {
    private readonly SSSelectorFiltered m_SelectorFiltered;
    private readonly SSSort m_Sort;

    public SSSelectorSorted(SSSelectorFiltered selectorFiltered, SSSort sort)
    {
      m_SelectorFiltered = selectorFiltered;
      m_Sort = sort;

      // Sort columns are checked here when the stage is built, whereas the filter is checked only
      // when GetReader runs.
      if (sort != null)
        sort.CheckColumns(selectorFiltered.m_SelectorProjection.m_Selector.m_Table.Columns);
    }

    public SSReader GetReader(ISSContext context, int offset = 0)
    {
      // Context info is read once, so all of the reader's calls use this project, lock,
      // transaction and cancellation token.
      SSContextInfo contextInfo = context.GetContextInfo();

      var tbl = this.m_SelectorFiltered.m_SelectorProjection.m_Selector.m_Table;
      var filter = this.m_SelectorFiltered.m_Filter;
      // The filter is passed by reference so RemoveUnappliedFilters can change it. The column
      // check then runs on the result, and only if it is not null.
      SSFilter.RemoveUnappliedFilters(ref filter);
      if (filter != null)
        filter.CheckColumns(tbl.Columns);

      SelectInput selectInput = new SelectInput()
      {
        DatabaseToken = tbl.Schema.Token,
        DatabaseName = tbl.Schema.Name,
        DatabaseVersionKey = tbl.Schema.VersionKey,
        //
        ProjectId = contextInfo.ProjectId,
        LockId = contextInfo.LockId,
        TransactionId = contextInfo.TransactionId,
        //
        Table = tbl.Name,
        Columns = this.m_SelectorFiltered.m_SelectorProjection.m_Columns,
        Filter = filter, Sort = this.m_Sort,
        Offset = offset, Count = 1000,
      };

      IStructuredStorageClientFacadeInternal clientFacade = this.m_SelectorFiltered.m_SelectorProjection.m_Selector.m_Table.m_ClientFacade;
      // The callback sends its own input argument rather than the captured selectInput, so the
      // SSReader decides which input each call uses.
      return new SSReader(clientFacade, selectInput, async (input) =>
      {     // This closure must have only one method parameter of type 'SelectInput'
        var result = await clientFacade.CallAPIMethodWithSchemaUploadAsync(async (client) =>
        {
          return await client.SelectAsync(input, contextInfo.CancellationToken);

        }, contextInfo.ProjectId, contextInfo.CancellationToken);

        // The server's schema version is checked against the input on every call, with the result
        // data passed only when the call succeeded.
        clientFacade.CheckServerSchemaVersion(input, result.IsOK ? result.Data : null);
        return result;
      });
    }
  }
}
