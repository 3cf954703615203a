/*
 * One line of an Eqt graph: a line colour, a point colour and the points it joins. It is
 * serialised as a nested object inside the lines list of SchemaExtGadgetEqt.
 */
using System.Collections.Generic;
using System.Drawing;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [SerializationGuid("255192E7-9385-4557-9299-35D9A50C60E9")]
    public struct SchemaExtGadgetEqtLine : IRalrovoSerializable
    {
        private const string Namespace = "http://dev.vendor.example/vision-proxy";

        /// <summary>
        /// Farba spojnice bodov.
        /// </summary>
        public Color LineColor;

        /// <summary>
        /// Farba bodov.
        /// </summary>
        public Color PointColor;

        /// <summary>
        /// Kolekcia bodov.
        /// </summary>
        public List<SchemaExtGadgetEqtPoint> Points;

        #region IRalrovoSerializable Members

        /// <summary>
        /// SchemaExtGadgetGraphLine uses the same "line" name.
        /// </summary>
        public string DefaultName => @"line";

        public void ReadFrom(IReader reader)
        {
            this.LineColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute(Namespace, @"lColor", ""));
            this.PointColor = SchemaGadget.StringToColor(reader.ReadValueAsAttribute(Namespace, @"pColor", ""));
            // Points is always replaced by a new List built from the reader's result. The colours
            // use the short keys lColor and pColor.
            this.Points = new List<SchemaExtGadgetEqtPoint>(reader.ReadListOfObjects<SchemaExtGadgetEqtPoint>(Namespace, @"points", (object[])null));
        }

        public System.Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(Namespace, @"lColor", SchemaGadget.ColorToRgbString(this.LineColor));
            writer.WriteValueAsAttribute(Namespace, @"pColor", SchemaGadget.ColorToRgbString(this.PointColor));
            // Points is written even when empty, unlike Lines in SchemaExtGadgetEqt, which is
            // skipped when empty or null.
            writer.WriteListOfObjects<SchemaExtGadgetEqtPoint>(Namespace, @"points", this.Points);
        }

        #endregion IRalrovoSerializable Members
    }
}
