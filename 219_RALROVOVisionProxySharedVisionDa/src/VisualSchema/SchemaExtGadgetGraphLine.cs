/*
 * One plotted series of a Graph external gadget: the Equip/Group/Number triple addressing its
 * value, a colour, and an optional fixed Y-axis range. It serialises itself as attributes in the
 * shared namespace, and ReadFrom and WriteTo use identical keys in identical order.
 */
using System.Drawing;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [SerializationGuid("A9D5F68D-D7E1-48EB-95A8-D44B149D4380")]
    public struct SchemaExtGadgetGraphLine : IRalrovoSerializable
    {
        private const string Namespace = "http://dev.vendor.example/vision-proxy";

        /// <summary>
        /// Cislo strediska.
        /// </summary>
        public uint Equip;

        /// <summary>
        /// Cislo skupiny pre docastnovu hodnotu.
        /// </summary>
        public uint Group;

        /// <summary>
        /// Cislo dat v skupine pre docastnovu hodnotu.
        /// </summary>
        public uint Number;
 
        /// <summary>
        /// Farba
        /// </summary>
        public Color Color;
 
        /// <summary>
        /// Fixna vysa os Y
        /// </summary>
        public bool FixedYAxis;
 
        /// <summary>
        /// Minimalna hodnota osi Y
         /// </summary>
        public double FixedYAxisMin;
 
        /// <summary>
        /// Maximalna hodnota v osi Y
        /// </summary>
        public double FixedYAxisMax;

        #region IRalrovoSerializable Members

        /// <summary>
        /// Shares the "line" default name with SchemaExtGadgetEqtLine, so the name alone does not
        /// tell the two apart.
        /// </summary>
        public string DefaultName => @"line";

        public void ReadFrom(IReader reader)
        {
            this.Equip = reader.ReadValueAsAttribute(Namespace, @"equip", (uint)0);
            this.Group = reader.ReadValueAsAttribute(Namespace, @"group", (uint)0);
            this.Number = reader.ReadValueAsAttribute(Namespace, @"number", (uint)0);
            this.Color = SchemaGadget.StringToColor(reader.ReadValueAsAttribute(Namespace, @"color", ""));
            // FixedYAxisMin and FixedYAxisMax are read whether or not FixedYAxis is set. A line
            // without a fixed axis therefore still carries its two limits, with 0.0 as the default
            // for each.
            this.FixedYAxis = reader.ReadValueAsAttribute(Namespace, @"fixedYAxis", false);
            this.FixedYAxisMin = reader.ReadValueAsAttribute(Namespace, @"fixedYAxisMin", 0.0);
            this.FixedYAxisMax = reader.ReadValueAsAttribute(Namespace, @"fixedYAxisMax", 0.0);
        }

        /// <summary>
        /// Resolves the GUID from the SerializationGuid attribute on this struct type.
        /// </summary>
        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespace, @"equip", this.Equip);
            writer.WriteValueAsAttribute(Namespace, @"group", this.Group);
            writer.WriteValueAsAttribute(Namespace, @"number", this.Number);
            // The colour is stored as the string from ColorToRgbString and parsed back with
            // StringToColor in ReadFrom.
            writer.WriteValueAsAttribute(Namespace, @"color", SchemaGadget.ColorToRgbString(this.Color));
            writer.WriteValueAsAttribute(Namespace, @"fixedYAxis", this.FixedYAxis);
            writer.WriteValueAsAttribute(Namespace, @"fixedYAxisMin", this.FixedYAxisMin);
            writer.WriteValueAsAttribute(Namespace, @"fixedYAxisMax", this.FixedYAxisMax);
        }

        #endregion IRalrovoSerializable Members
    }
}
