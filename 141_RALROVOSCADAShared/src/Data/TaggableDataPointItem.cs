/*
 * Wraps a DataPoint as a TaggableItem so it serializes and exposes permissions through the base
 * class. The data point is written as a dp element before the base content and read back in the
 * same order.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Types;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("2D82215B-AC56-4541-85FC-CC1E5AEAFF45")]
    public class TaggableDataPointItem : TaggableItem, IRalrovoSerializable
    {
        public DataPoint DataPoint
        {
            get { return this.m_DataPoint; }
        }

        /// <summary>
        /// Leaves the data point unset until ReadFrom fills it.
        /// </summary>
        public TaggableDataPointItem()
            : base()
        { 
        }

        public TaggableDataPointItem(DataPoint dataPoint)
            : base()
        {
            m_DataPoint = dataPoint;
        }

        public override string DefaultName { get { return "dpi"; } }


        public override void ReadFrom(IReader reader)
        {
            m_DataPoint = reader.ReadObject<DataPoint>("http://dev.vendor.example/scada/datapoints", "dp", new object[1]);
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.vendor.example/scada/datapoints", "dp", m_DataPoint);
            base.WriteTo(writer);
        }

        public override object ObjectWithPermission
        {
            // Exposes the wrapped data point, not this wrapper, as the object that permissions
            // apply to.
            get { return m_DataPoint; }
        }

        public override string ToString()
        {
            return String.Format("{0}", m_DataPoint.Name);
        }

        private DataPoint m_DataPoint;
    }
}
