using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    /// <summary>
    /// The serialization guid identifies this type in stored data, so it must not change while
    /// stored screens exist.
    /// </summary>
    [SerializationGuid("585F342D-05A8-4123-B6D5-D42717B08B97")]
    public struct SchemaExtGadgetEqtPoint : IRalrovoSerializable
    {
        private const string Namespace = "http://dev.vendor.example/vision-proxy";

        /// <summary>
        /// Poradie bodu.
        /// </summary>
        public int Order;

        /// <summary>
        /// Cislo Strediska pre docasovu hodnotu.
        /// </summary>
        public uint XEquip;

        /// <summary>
        /// Cislo skupiny pre docasovu hodnotu.
        /// </summary>
        public uint XGroup;
        
        /// <summary>
        /// Cislo dat v skupine pre docasovu hodnotu.
        /// </summary>
        public uint XNumber;

        /// <summary>
        /// Cislo Strediska pre prevadzkovu hodnotu.
        /// </summary>
        public uint YEquip;

        /// <summary>
        /// Cislo skupiny pre prevadzkovu hodnotu.
        /// </summary>
        public uint YGroup;
 
        /// <summary>
        /// Cislo dat v skupine pre prevadzkovu hodnotu.
        /// </summary>
        public uint YNumber;

        #region IRalrovoSerializable Members

        /// <summary>
        /// Element name used when this point is written as an item of a line's points list.
        /// </summary>
        public string DefaultName => @"point";

        /// <summary>
        /// Every missing attribute falls back to 0, so an incomplete point reads as order 0 with
        /// all addresses zero.
        /// </summary>
        public void ReadFrom(IReader reader)
        {
            // Order is stored explicitly; nothing here sorts the points by it, so list position
            // and Order can differ.
            this.Order = reader.ReadValueAsAttribute(Namespace, @"order", 0);
            this.XEquip = reader.ReadValueAsAttribute(Namespace, @"xEquip", (uint)0);
            this.XGroup = reader.ReadValueAsAttribute(Namespace, @"xGroup", (uint)0);
            this.XNumber = reader.ReadValueAsAttribute(Namespace, @"xNumber", (uint)0);
            this.YEquip = reader.ReadValueAsAttribute(Namespace, @"yEquip", (uint)0);
            this.YGroup = reader.ReadValueAsAttribute(Namespace, @"yGroup", (uint)0);
            this.YNumber = reader.ReadValueAsAttribute(Namespace, @"yNumber", (uint)0);
        }

        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        /// <summary>
        /// Writes exactly the attributes ReadFrom reads, under the same names, so a point survives
        /// a save and reload unchanged.
        /// </summary>
        public void WriteTo(IWriter writer)
         {
            writer.WriteValueAsAttribute(Namespace, @"order", this.Order);
            writer.WriteValueAsAttribute(Namespace, @"xEquip", this.XEquip);
            writer.WriteValueAsAttribute(Namespace, @"xGroup", this.XGroup);
            writer.WriteValueAsAttribute(Namespace, @"xNumber", this.XNumber);
            writer.WriteValueAsAttribute(Namespace, @"yEquip", this.YEquip);
            writer.WriteValueAsAttribute(Namespace, @"yGroup", this.YGroup);
            writer.WriteValueAsAttribute(Namespace, @"yNumber", this.YNumber);
         }

        #endregion IRalrovoSerializable Members
    }
}
