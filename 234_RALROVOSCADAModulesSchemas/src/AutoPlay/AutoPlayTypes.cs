/*
 * Defines serializable slide-show data: a list of schema entries, each with an index, a duration
 * and an inclusion flag. SchemaSlideShow owns the list, which stays null until ReadFrom fills it.
 * Its WriteTo can limit the written items to schemas passed in the writer's serialization
 * parameters under "filteredSchemas". Each SchemaSlideShowItem is stored as four attributes under
 * one namespace URI.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Backend.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.AutoPlay
{
    [SerializationGuid("F5DE6045-3FCF-443B-86CF-D6FD06BD349E")]
	public struct SchemaSlideShowItem: IRalrovoSerializable
	{
		public Guid SchemaId;
        public int Index;
        public TimeSpan Duration;
        public bool IsIncluded;


        public string DefaultName
		{
			get { return "schemaSlideShowItem"; }
		}

		public Guid TypeId
		{
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
		}


		/// <summary>
		/// Each absent attribute reads as the default given here (empty Guid, 0, TimeSpan.Zero,
		/// false). The attribute names and namespace must match WriteTo, or values won't survive a
		/// write and read.
		/// </summary>
		public void ReadFrom(IReader reader)
        {
            SchemaId = reader.ReadValueAsAttribute<Guid>("http://dev.scada-vendor.example/scada/schemas", "schemaId", Guid.Empty);
            Index = reader.ReadValueAsAttribute<int>("http://dev.scada-vendor.example/scada/schemas", "index", 0);
            Duration = reader.ReadValueAsAttribute<TimeSpan>("http://dev.scada-vendor.example/scada/schemas", "duration", TimeSpan.Zero);
            IsIncluded = reader.ReadValueAsAttribute<bool>("http://dev.scada-vendor.example/scada/schemas", "included", false);
		}


		public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute<Guid>("http://dev.scada-vendor.example/scada/schemas", "schemaId", SchemaId);
            writer.WriteValueAsAttribute<int>("http://dev.scada-vendor.example/scada/schemas", "index", Index);
            writer.WriteValueAsAttribute<TimeSpan>("http://dev.scada-vendor.example/scada/schemas", "duration", Duration);
            writer.WriteValueAsAttribute<bool>("http://dev.scada-vendor.example/scada/schemas", "included", IsIncluded);
		}
	}


    [SerializationGuid("5FE5FDBE-C8DC-4CC9-AB70-EEEBB9A3DD94")]
    public class SchemaSlideShow: IRalrovoSerializable
    {
        /// <summary>
        /// Stays null until ReadFrom runs. On a newly constructed slide show, Items therefore
        /// returns null and WriteTo writes nothing.
        /// </summary>
        private List<SchemaSlideShowItem> m_SlideShowItems = null;


        public List<SchemaSlideShowItem> Items
        {
            get { return m_SlideShowItems; }
        }


        /// <summary>
        /// Keeps each item whose SchemaId equals the Id of some allowed schema, in the original
        /// order and with duplicates kept. For items on schemas A, B and C with allowed {A, C}, the
        /// result holds the A and C items. This method assumes m_SlideShowItems is not null.
        /// </summary>
        private List<SchemaSlideShowItem> GetFilteredSchemaItems(List<Schema> allowedSchemas)
        {
            var filteredItems = new List<SchemaSlideShowItem>();

            for (int i = 0; i < m_SlideShowItems.Count; i++)
                if (allowedSchemas.Exists(s => s.Id == m_SlideShowItems[i].SchemaId) == true)
                    filteredItems.Add(m_SlideShowItems[i]);

            return filteredItems;
        }


        public string DefaultName
        {
            get { return "schemaSlideShow"; }
        }


        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }


        public void ReadFrom(IReader reader)
        {
            IList<SchemaSlideShowItem> items = reader.ReadListOfObjects<SchemaSlideShowItem>("http://dev.scada-vendor.example/scada/schemas", "items", "schemaItem");

            // A fresh list replaces any earlier one, so repeated reads don't pile up items. A null
            // result from the reader leaves the list empty.
            m_SlideShowItems = new List<SchemaSlideShowItem>();
            if (items != null)
                m_SlideShowItems.AddRange(items);
        }


        public void WriteTo(IWriter writer)
        {
            if (m_SlideShowItems != null)
            {
                IEnumerable<Schema> filteredSchemas = null;

                // When filteredSchemas is supplied, only items on those schemas are written, and
                // an empty filter writes an empty list. When it is absent, every item is written.
                if ((filteredSchemas = writer.SerializationParameters.GetData<IEnumerable<Schema>>("filteredSchemas", null)) != null)
                {
                    List<SchemaSlideShowItem> filteredItems = GetFilteredSchemaItems(new List<Schema>(filteredSchemas));

                    writer.WriteListOfObjects<SchemaSlideShowItem>("http://dev.scada-vendor.example/scada/schemas", "items", "schemaItem", filteredItems);
                }
                else
                    writer.WriteListOfObjects<SchemaSlideShowItem>("http://dev.scada-vendor.example/scada/schemas", "items", "schemaItem", m_SlideShowItems);

            }
        }
    }

}
