using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RALROVO.StructuredStorage.Shared
{
    /// <summary>
    /// Represents table collection of structured storage client data context.
    /// </summary>
    public class SSTables : IEnumerable<SSTable>
    {
        IStructuredStorageClientFacadeInternal m_ClientFacade;
        Dictionary<String, SSTable> m_Tables;
        ILogger m_Logger;
        ILoggerFactory m_LoggerFactory;
        /// <summary>
        /// Creates new client database tables.
        /// </summary>
        /// <param name="schemaDef">Schema definition.</param>
        /// <param name="clientFacade">Client facade for Strucutred Storage.</param>
        /// <param name="loggerFactory">Logger factory.</param>
        /// <seealso cref="SSSchemaDef"/>.
        /// <seealso cref="IStructuredStorageClientFacadeInternal"/>.
        /// <seealso cref="ILogger"/>.
        public SSTables(SSSchemaDef schemaDef, IStructuredStorageClientFacadeInternal clientFacade, ILoggerFactory loggerFactory)
        {
            m_ClientFacade = clientFacade;
            m_Tables = new Dictionary<String, SSTable>(StringComparer.OrdinalIgnoreCase);
            m_LoggerFactory = loggerFactory;
            // Logging is optional; a null factory leaves the logger null.
            m_Logger = loggerFactory == null ? null : loggerFactory.CreateLogger<SSTables>();

            // Schema table names must be unique ignoring case; a duplicate makes Dictionary.Add
            // throw.
            foreach (SSTableDef tableDef in schemaDef.TableDefs)
            {
                m_Tables.Add(tableDef.Name, new SSTable(tableDef, clientFacade, m_LoggerFactory));
            }
        }
        /// <summary>
        /// Returns count of tables.
        /// </summary>
        public int Count
        {
            get
            {
                return m_Tables == null ? 0 : m_Tables.Count;
            }
        }
        /// <summary>
        /// Returns client database table by its name. If specified name is not defined in this >tables< colleciton
        /// an exception is thrown.
        /// </summary>
        /// <param name="tableName">The name of the table to return.</param>
        /// <exception cref="StructuredStorageException">If >tableName< is unknown in this collection.</exception>
        /// <seealso cref="SSTable"/>.
        /// <seealso cref="StructuredStorageException"/>.
        public SSTable this[String tableName]
        {
            get
            {
                SSTable table;
                // Lookup ignores case, and an unknown name throws instead of returning null.
                if (!m_Tables.TryGetValue(tableName, out table))
                {
                    throw new StructuredStorageException("Wanted table name '{0}' is not defined.", tableName);
                }
                return table;
            }
        }
        /// <summary>
        /// Returns enumerator over tables of collection.
        /// </summary>
        /// <seealso cref="IEnumerator"/>.
        public IEnumerator<SSTable> GetEnumerator()
        {
            // Enumeration follows the dictionary's value order, which is not guaranteed to be the
            // schema order.
            foreach (SSTable table in m_Tables.Values)
            {
                yield return table;
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Tables.Values.GetEnumerator();
        }
    }
}
