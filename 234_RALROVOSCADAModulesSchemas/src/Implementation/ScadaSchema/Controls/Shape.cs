/*
 * Shape control that, after the Control data, stores its kind, border thickness, corner radius and
 * rotation as attributes in the namespace below. Each attribute is read with the same default that
 * is passed when writing it: ShapeKind.Rect for the kind and 0 for the three integers.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("21C4D8D2-11B3-4968-8885-54259B7708DA")]
    public class Shape : Control
    {
        private const string SchemaNs = "http://dev.vendor.example/scada/schemas";

        public ShapeKind Kind { get; set; }

        public int BorderThickness { get; set; }

        public int CornerRadius { get; set; }

        /// <summary>
        /// Stores in deg
        /// </summary>
        public int Rotation { get; set; }

        public Shape() { }

        public override string DefaultName
        {
            get
            {
                // The default name comes from ShapeGadgetId rather than a literal.
                return ShapeGadgetId;
            }
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Kind = reader.ReadValueAsAttribute(SchemaNs, "t", ShapeKind.Rect);
            BorderThickness = reader.ReadValueAsAttribute(SchemaNs, "bt", 0);
            CornerRadius = reader.ReadValueAsAttribute(SchemaNs, "cr", 0);
            // Rotation is the attribute Shape_Obsolete lacks; an element without "r" reads as 0
            // degrees.
            Rotation = reader.ReadValueAsAttribute(SchemaNs, "r", 0);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            writer.WriteValueAsAttribute(SchemaNs, "t", Kind, ShapeKind.Rect);
            writer.WriteValueAsAttribute(SchemaNs, "bt", BorderThickness, 0);
            writer.WriteValueAsAttribute(SchemaNs, "cr", CornerRadius, 0);
            writer.WriteValueAsAttribute(SchemaNs, "r", Rotation, 0);
        }
    }
}
