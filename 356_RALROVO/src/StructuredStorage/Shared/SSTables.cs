/*
 * Runtime collection of SSTable objects, one per table definition in a schema, keyed by table name
 * ignoring case. The client facade and logger factory are passed on to every table. The indexer
 * throws a StructuredStorageException for unknown names instead of returning null, and enumeration
 * yields the tables in dictionary order.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;

namespace RALROVO.StructuredStorage.Shared
{
    public class SSTables : IEnumerable<SSTable>
    {
        private IStructuredStorageClientFacadeInternal m_ClientFacade;
        private Dictionary<string, SSTable> m_Tables;
        private ILogger m_Logger;
        private ILoggerFactory m_LoggerFactory;

        public SSTables(SSSchemaDef schemaDef, IStructuredStorageClientFacadeInternal clientFacade, ILoggerFactory loggerFactory)
        {
            m_ClientFacade = clientFacade;
            m_Tables = new Dictionary<string, SSTable>(StringComparer.OrdinalIgnoreCase);
            m_LoggerFactory = loggerFactory;
            m_Logger = loggerFactory?.CreateLogger<SSTables>();

            // Two definitions whose names differ only by case make Dictionary.Add throw an
            // ArgumentException.
            foreach (var item in schemaDef.TableDefs)
                m_Tables.Add(item.Name, new SSTable(item, clientFacade, m_LoggerFactory));
        }

        public int Count
        {
            get
            {
                if (m_Tables != null)
                    return m_Tables.Count;
                else
                    return 0;
            }
        }

        public SSTable this[string tableName]
        {
            get
            {
                SSTable res;
                if (m_Tables.TryGetValue(tableName, out res) == false)
                    throw new StructuredStorageException("Wanted table name '{0}' is not defined.", tableName);
                return res;
            }
        }

        public IEnumerator<SSTable> GetEnumerator()
        {
            foreach (var item in m_Tables.Values)
                yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_Tables.Values.GetEnumerator();
        }
    }
}
