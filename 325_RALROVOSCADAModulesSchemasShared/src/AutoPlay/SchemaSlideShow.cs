/*
 * Holds the ordered entries of a schema slide show and persists them as an items list of
 * schemaItem elements. ReadFrom replaces the whole list. WriteTo writes every entry, or, when the
 * writer's parameters carry a filteredSchemas collection, only the entries whose schema appears in
 * that collection.
 */
using RALROVO.Core.Persistence.Serialization;

using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.SCADA.Modules.Schemas.Shared.AutoPlay
{
    [SerializationGuid("5FE5FDBE-C8DC-4CC9-AB70-EEEBB9A3DD94")]
    public class SchemaSlideShow : IRalrovoSerializable
    {
        /// <summary>
        /// Null until ReadFrom runs. Items hands out this same list, so callers edit the stored
        /// entries directly.
        /// </summary>
        private List<SchemaSlideShowItem> m_SlideShowItems;

        public List<SchemaSlideShowItem> Items => m_SlideShowItems;

        /// <summary>
        /// Keeps each entry whose SchemaId equals the Id of any allowed schema, in the original
        /// order and with duplicates kept. For example, entries for schemas A, B and C with A and C
        /// allowed yield A and C.
        /// </summary>
        private List<SchemaSlideShowItem> GetFilteredSchemaItems(List<Schema> allowedSchemas)
        {
            List<SchemaSlideShowItem> filteredList = new List<SchemaSlideShowItem>();

            for (int i = 0; i < m_SlideShowItems.Count; i++)
            {
                if (allowedSchemas.Any(s => s.Id == m_SlideShowItems[i].SchemaId))
                {
                    filteredList.Add(m_SlideShowItems[i]);
                }
            }

            return filteredList;
        }

        public string DefaultName => "schemaSlideShow";

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        public void ReadFrom(IReader reader)
        {
            IList<SchemaSlideShowItem> items = reader.ReadListOfObjects<SchemaSlideShowItem>("http://dev.jalmedor.eu/scada/schemas", "items", "schemaItem");

            // A fresh list is made even when the reader returns null, so after reading, Items is
            // empty rather than null.
            m_SlideShowItems = new List<SchemaSlideShowItem>();

            if (items != null)
            {
                m_SlideShowItems.AddRange(items);
            }
        }

        public void WriteTo(IWriter writer)
        {
            if (m_SlideShowItems != null)
            {
                IEnumerable<Schema> AllowedSchems = null;
                // Nothing is written when the list was never read. The null passed as the fallback
                // selects the unfiltered branch below.
                if ((AllowedSchems = writer.SerializationParameters.GetData("filteredSchemas", (IEnumerable<Schema>)null)) != null)
                {
                    writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/schemas", "items", "schemaItem", GetFilteredSchemaItems(new List<Schema>(AllowedSchems)));
                }
                else
                {
                    writer.WriteListOfObjects("http://dev.jalmedor.eu/scada/schemas", "items", "schemaItem", m_SlideShowItems);
                }
            }


        }
    }
}
