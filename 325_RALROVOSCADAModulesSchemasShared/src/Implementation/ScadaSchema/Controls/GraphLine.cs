/*
 * Describes one plotted graph line: a resource reference, a colour, and an optional fixed Y-axis
 * range. Colour goes to the c element and the resource to the r element, and the fixed-axis flag
 * and its bounds are stored as the fy, fymin and fymax attributes. ReadFrom and WriteTo use the
 * same names and the same defaults, ColorHelper.BlackColor, false and 0.0. A line whose values
 * equal those defaults therefore reads back with the same values.
 */
using System;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    [SerializationGuid("D11BFBF2-8161-41A3-944E-49ECBA82D010")]
    public struct GraphLine : IRalrovoSerializable
    {
        public ResourceReference Resource;
        public string Color;
        public bool FixedYAxis;
        public double FixedYAxisMin;
        public double FixedYAxisMax;

        public GraphLine(ResourceReference resource, string color, bool fixedYAxis, double fixedYAxisMin, double fixedYAxisMax)
        {
            Resource = resource;
            Color = color;
            FixedYAxis = fixedYAxis;
            FixedYAxisMin = fixedYAxisMin;
            FixedYAxisMax = fixedYAxisMax;
        }

        public string DefaultName => "line";

        public void ReadFrom(IReader reader)
        {
            // When no c element is present, the colour falls back to ColorHelper.BlackColor. The
            // value is passed through StringHelper.InternSafe before it is stored.
            Color = StringHelper.InternSafe(reader.ReadValueAsElement("http://schemas.example/scada/schemas", "c", ColorHelper.BlackColor));
            Resource = reader.ReadObject<ResourceReference>("http://schemas.example/scada/schemas", "r");
            FixedYAxis = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "fy", false);
            FixedYAxisMin = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "fymin", 0.0);
            FixedYAxisMax = reader.ReadValueAsAttribute("http://schemas.example/scada/schemas", "fymax", 0.0);
        }

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement("http://schemas.example/scada/schemas", "c", Color, ColorHelper.BlackColor);
            writer.WriteObject("http://schemas.example/scada/schemas", "r", Resource);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "fy", FixedYAxis, false);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "fymin", FixedYAxisMin, 0.0);
            writer.WriteValueAsAttribute("http://schemas.example/scada/schemas", "fymax", FixedYAxisMax, 0.0);
        }
    }
}
