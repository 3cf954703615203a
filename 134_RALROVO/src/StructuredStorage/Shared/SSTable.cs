/*
 * Binds a table definition to a client facade and a logger factory, and hands out inserter,
 * selector, updater and deleter objects for that table. Columns is built once from the
 * definition's column dictionary. InsertCreator narrows it to a checked subset, while the other
 * creators receive the table itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace RALROVO.StructuredStorage.Shared
{
  public class SSTable
  {
    public readonly SSColumns Columns;

    private SSTableDef m_TableDef;
    internal IStructuredStorageClientFacadeInternal m_ClientFacade;
    private ILogger m_Logger;
    private ILoggerFactory m_LoggerFactory;

    /// <summary>
    /// Schema and Name are read through to the table definition on each access.
    /// </summary>
    public SSSchemaDef Schema { get { return m_TableDef.Schema; } }

    public string Name { get { return m_TableDef.Name; } }

    public SSTable(SSTableDef tableDef, IStructuredStorageClientFacadeInternal clientFacade, ILoggerFactory loggerFactory)
    {
      m_ClientFacade = clientFacade;
      m_TableDef = tableDef;

      m_LoggerFactory = loggerFactory;
      m_Logger = loggerFactory == null ? null : loggerFactory.CreateLogger<SSTable>();

      Columns = new SSColumns(tableDef.GetColumnsDict().Values);
    }

    private SSColumns GetColumnsSubset(bool checkForInsert, params string[] columnNames)
    {
      // For example, ("Id", "id") throws as a duplicate because the check ignores case. This check
      // runs before any column lookup.
      var distinct = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      for (int i = 0; i < columnNames.Length; i++)
        if (!distinct.Add(columnNames[i])) throw new StructuredStorageException("Duplicite column '{0}' in input.", columnNames[i]);

      var columns = new SSColumn[columnNames.Length];
      for (int i = 0; i < columnNames.Length; i++)
      {
        // TryGetValue writes straight into the array slot, so the subset keeps the caller's column
        // order.
        if (!Columns.TryGetValue(columnNames[i], out columns[i]))
          throw new StructuredStorageException("Column '{0}' is unknown for table '{1}'.", columnNames[i], this.Name);

        // When checking for an insert, auto-incremented primary-key columns are refused because
        // the server assigns their values.
        if (checkForInsert && columns[i].Type.IsAutoIncrementedPrimaryKey())
          throw new StructuredStorageException("Autoincrement column '{0}' cannot be inserted to the table '{1}'.", columnNames[i], this.Name);
      }

      return new SSColumns(columns);
    }

    public SSInserter InsertCreator(params string[] columnNames)
    {
      var columns = GetColumnsSubset(true, columnNames);
      return new SSInserter(this, columns, m_LoggerFactory);
    }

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
