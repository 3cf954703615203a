/*
 * Wraps a DataPoint as a TaggableItem so it can be serialized and permission-checked. The data
 * point is written as a "dp" element ahead of the base class data and read back in that same
 * order.
 */
using System.Xml.Serialization;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Shared.Data
{
    [SerializationGuid("2D82215B-AC56-4541-85FC-CC1E5AEAFF45")]
    public class TaggableDataPointItem : TaggableItem, IRalrovoSerializable
    {
        DataPoint m_DataPoint;

        /// <summary>
        /// Item characteristics
        /// </summary>
        public DataPoint DataPoint { get { return m_DataPoint; } }

        /// <summary>
        /// Leaves the data point null until ReadFrom fills it.
        /// </summary>
        public TaggableDataPointItem() { }

        public TaggableDataPointItem(DataPoint dataPoint)
        {
            m_DataPoint = dataPoint;
        }

        public override string DefaultName { get { return "dpi"; } }

        public override void ReadFrom(IReader reader)
        {
            // Read before base.ReadFrom, the same order WriteTo uses.
            m_DataPoint = reader.ReadObject<DataPoint>("http://dev.vendor.example/scada/datapoints", "dp", (object)null);
            base.ReadFrom(reader);
        }

        public override void WriteTo(IWriter writer)
        {
            writer.WriteObject("http://dev.vendor.example/scada/datapoints", "dp", m_DataPoint);
            base.WriteTo(writer);
        }

        /// <summary>
        /// Permission checks on this item are made against the wrapped data point rather than the
        /// wrapper.
        /// </summary>
        public override object ObjectWithPermission
        {
            get
            {
                return m_DataPoint;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}", m_DataPoint.Name);
        }
    }
}
