/*
 * Serializable struct placing a data point in a tree by path segment, depth and order.
 * Serialization carries only the data point id; the DataPoint object is neither written nor read.
 * ReadFrom fills only DpId, PathSegment, Depth and Order.
 */
using RALROVO.Core.Persistence.Serialization;
using System;
using System.Runtime.InteropServices;
using RALROVO.SCADA.Shared.Data;

namespace RALROVO.SCADA.Shared.RemoteAccess
{
    [SerializationGuid("D617E333-59A4-446C-8D5D-C70A1F480013")]
    [StructLayout(LayoutKind.Sequential)]
    public struct TreeAndDataPointDescriptor : IRalrovoSerializable
    {
        public DataPoint Dp;

        public Guid DpId;

        public string PathSegment;
        public int Depth;
        public int Order;

        public TreeAndDataPointDescriptor(DataPoint dp, string pathSegment, int depth, int order)
        {
            Dp = dp;
            // A null Dp gives Guid.Empty as DpId.
            DpId = this.Dp != null ? this.Dp.Id : Guid.Empty;
            this.PathSegment = pathSegment;
            this.Depth = depth;
            this.Order = order;
        }

        public string DefaultName
        {
            get { return "tdpd"; }
        }

        public Guid TypeId
        {
            get { return SerializationGuidAttribute.GetTypeGuid(this.GetType()); }
        }

        public void ReadFrom(IReader reader)
        {
            // These defaults equal the values WriteTo skips, so an omitted id reads as Guid.Empty
            // and an omitted path segment as null.
            DpId = reader.ReadValueAsAttribute<Guid>("http://dev.jalmedor.eu/scada/datapoints", "id", Guid.Empty);
            PathSegment = reader.ReadValueAsAttribute<string>("http://dev.jalmedor.eu/scada/datapoints", "ps", null);
            Depth = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "d", 0);
            Order = reader.ReadValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "o", 0);
        }

        public void WriteTo(IWriter writer)
        {
            if (DpId != Guid.Empty)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "id", DpId);
            }
            if (PathSegment != null)
            {
                writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/datapoints", "ps", PathSegment);
            }
            // Depth and order are always written, even when they are 0.
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "d", Depth);
            writer.WriteValueAsAttribute<int>("http://dev.jalmedor.eu/scada/datapoints", "o", Order);
        }

        public override string ToString()
        {
            // Invariant culture keeps the numbers stable. With no Dp, the name and id parts are
            // empty, for example "Line1(depth:2/o=0): []".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}(depth:{1}/o={2}): {3}[{4}]", PathSegment, Depth, Order, Dp != null ? Dp.Name : string.Empty, Dp != null ? Dp.Id.ToString() : string.Empty);
        }
    }
}
