/*
 * Binds one table definition to a client facade and a logger factory, and hands out creators for
 * insert, select, update and delete operations on that table. Columns is built once from the
 * definition's column dictionary. Only InsertCreator narrows the columns, using a subset that must
 * be unique, known to the table and free of auto-incremented primary keys.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSTable
  {
    public SSSchemaDef Schema => this.m_TableDef.Schema;
    public string Name => this.m_TableDef.Name;

    public readonly SSColumns Columns;

    SSTableDef m_TableDef;
    internal IStructuredStorageClientFacadeInternal m_ClientFacade;
    private ILogger m_Logger;
    private ILoggerFactory m_LoggerFactory;

    public SSTable(SSTableDef tableDef, IStructuredStorageClientFacadeInternal clientFacade, ILoggerFactory loggerFactory)
    {
      m_ClientFacade = clientFacade;
      m_TableDef = tableDef;
      m_LoggerFactory = loggerFactory;
      m_Logger = loggerFactory?.CreateLogger<SSTable>();

      this.Columns = new SSColumns(tableDef.GetColumnsDict().Values);
    }

    private SSColumns GetColumnsSubset(bool checkForInsert, params string[] columnNames)
    {
      var uniqueColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      // Duplicates are found case-insensitively, so ("Id", "id") throws before any lookup.
      for (int i=0; i < columnNames.Length; i++)
      {
        if (!uniqueColumns.Add(columnNames[i]))
          throw new StructuredStorageException("Duplicite column '{0}' in input.", columnNames[i]);
      }

      // The subset keeps the caller's order, not the table's, and an empty name list gives an
      // empty SSColumns.
      SSColumn[] columns = new SSColumn[columnNames.Length];
      for (int i=0; i < columnNames.Length; i++)
      {       
        if (!this.Columns.TryGetValue(columnNames[i], out columns[i]))
          throw new StructuredStorageException("Column '{0}' is unknown for table '{1}'.", columnNames[i], this.Name);
        //
        // Auto increment column validations.
        if (checkForInsert && columns[i].Type.IsAutoIncrementedPrimaryKey())
          throw new StructuredStorageException("Autoincrement column '{0}' cannot be inserted to the table '{1}'.", columnNames[i], this.Name);
      }

      return new SSColumns(columns);
    }

    public SSInserter InsertCreator(params string[] columnNames)
    {
      SSColumns columns = GetColumnsSubset(true, columnNames);
      return new SSInserter(this, columns, m_LoggerFactory);
    }

    /// <summary>
    /// Unlike InsertCreator, the select, update and delete creators take no column list and do no
    /// checks here.
    /// </summary>
    public SSSelector SelectCreator()
    {      
      return new SSSelector(this, m_LoggerFactory);
    }

    public SSUpdater UpdateCreator()
    {
      return new SSUpdater(this, m_LoggerFactory);
    }

    public SSDeleter DeleteCreator()
    {
      return new SSDeleter(this, m_LoggerFactory);
    }

  }
}
