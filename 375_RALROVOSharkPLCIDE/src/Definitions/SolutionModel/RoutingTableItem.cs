/*
 * Represents one routing-table row: destination, mask, interface, gateway, metric and flags. It
 * supports value equality, shallow cloning and attribute-based persistence through
 * IRalrovoSerializable. ReadFrom passes the constructor's values as its defaults, and WriteTo uses
 * the same namespace and attribute names.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
    public class RoutingTableItem : IRalrovoSerializable, ICloneable, IEquatable<RoutingTableItem>
    {
        #region Properties

        public string Destination { get; set; }
        public string Mask { get; set; }
        public string Interface { get; set; }
        public string Gateway { get; set; }
        public int Metric { get; set; }
        public RoutingTableFlags Flags { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// The defaults are an all-zero destination, mask and gateway, an empty interface, metric 0
        /// and no flags. ReadFrom repeats these values as its fallbacks, so the two places must
        /// change together.
        /// </summary>
        public RoutingTableItem()
        {
            Destination = "0.0.0.0";
            Mask = "0.0.0.0";
            Interface = string.Empty;
            Gateway = "0.0.0.0";
            Metric = 0;
            Flags = RoutingTableFlags.None;
        }

        #endregion

        #region Public methods

        public override int GetHashCode()
        {
            var hc = 0;

            hc = hc ^ (Destination != null ? Destination.GetHashCode() : 0)
                    ^ (Mask != null ? Mask.GetHashCode() : 0)
                    ^ (Interface != null ? Interface.GetHashCode() : 0)
                    ^ (Gateway != null ? Gateway.GetHashCode() : 0)
                    ^ Metric.GetHashCode()
                    ^ Flags.GetHashCode();

            return hc;
        }

        /// <summary>
        /// Hands any RoutingTableItem to the typed overload. Anything else, including null, is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RoutingTableItem;
            if (other != null)
            {
                return Equals(other as RoutingTableItem);
            }

            return false;
        }

        /// <summary>
        /// Compares by value. Null is unequal and the same reference is equal. A derived instance
        /// never equals a base instance, which keeps the comparison symmetric. The strings are
        /// compared ordinally and case-sensitively, so "eth0" and "ETH0" differ.
        /// </summary>
        public bool Equals(RoutingTableItem other)
        {
            if (other == null)
            {
                return false;
            }

            if (other == this)
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return string.Equals(other.Destination, Destination)
                && string.Equals(other.Mask, Mask)
                && string.Equals(other.Interface, Interface)
                && string.Equals(other.Gateway, Gateway)
                && other.Metric == Metric
                && other.Flags == Flags;
        }

        /// <summary>
        /// MemberwiseClone copies each field. The fields are strings, an int and an enum, so the
        /// clone shares no mutable state with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #region Implementation of IRalrovoSerializable

        public string DefaultName { get { return "routingTableItem"; } }

        /// <summary>
        /// Looks up the GUID on the runtime type rather than on RoutingTableItem itself.
        /// </summary>
        public Guid TypeId { get { return SerializationGuidAttribute.GetTypeGuid(GetType()); } }

        public void ReadFrom(IReader reader)
        {
            Destination = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "destination", "0.0.0.0");
            Mask = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "mask", "0.0.0.0");
            Interface = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "interface", string.Empty);
            Gateway = reader.ReadValueAsAttribute<string>("http://dev.vendor.example/shark-ide-2", "gateway", "0.0.0.0");
            Metric = reader.ReadValueAsAttribute<int>("http://dev.vendor.example/shark-ide-2", "metric", 0);
            Flags = reader.ReadValueAsAttribute<RoutingTableFlags>("http://dev.vendor.example/shark-ide-2", "flags", RoutingTableFlags.None);
        }

        /// <summary>
        /// Writes each field as an attribute under the same namespace and names that ReadFrom
        /// reads. Renaming an attribute on only one side would stop saved rows from loading that
        /// value.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "destination", Destination);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "mask", Mask);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "interface", Interface);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "gateway", Gateway);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "metric", Metric);
            writer.WriteValueAsAttribute("http://dev.vendor.example/shark-ide-2", "flags", Flags);
        }

        #endregion
    }
}
