/*
 * A value type bundling a resource reference, a color string, a fixed-axis flag and min and max
 * bounds, persisted as element "line".
 */
namespace RALROVO.SCADA.Modules.Schemas.Implementation.ScadaSchema.Controls
{
    using System;
    using RALROVO.Core.Persistence.Serialization;
    using RALROVO.Core.Utility;

    [SerializationGuidAttribute("D11BFBF2-8161-41A3-944E-49ECBA82D010")]
    public struct GraphLine : IRalrovoSerializable
    {
        public ResourceReference Resource;
        public string Color;
        public bool FixedYAxis;
        public double FixedYAxisMin;
        public double FixedYAxisMax;

        /// <summary>
        /// Assigns every field, as a struct constructor must before it returns.
        /// </summary>
        public GraphLine(ResourceReference resource, string color, bool fixedYAxis,
                                    double fixedYAxisMin, double fixedYAxisMax)
        {
            this.Resource = resource;
            this.Color = color;
            this.FixedYAxis = fixedYAxis;
            this.FixedYAxisMin = fixedYAxisMin;
            this.FixedYAxisMax = fixedYAxisMax;
        }

        #region overrides IRalrovoSerializable
        public string DefaultName
        {
            get
            {
                return "line";
            }
        }

        public void ReadFrom(IReader reader)
        {
            // A missing c element falls back to ColorHelper.BlackColor, the same default WriteTo
            // passes for it.
            this.Color = StringHelper.InternSafe(reader.ReadValueAsElement<string>("http://dev.scada.example/scada/schemas", "c", ColorHelper.BlackColor));
            this.Resource = reader.ReadObject<ResourceReference>("http://dev.scada.example/scada/schemas", "r");
            // Missing fy, fymin and fymax attributes give false, 0.0 and 0.0, matching the
            // defaults WriteTo passes.
            this.FixedYAxis = reader.ReadValueAsAttribute<bool>("http://dev.scada.example/scada/schemas", "fy", false);
            this.FixedYAxisMin = reader.ReadValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymin", 0.0);
            this.FixedYAxisMax = reader.ReadValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymax", 0.0);
        }

        public Guid TypeId
        {
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(this.GetType());
            }
        }

        /// <summary>
        /// Writes in the order ReadFrom reads: the color element, the resource object, then the
        /// three axis attributes. The resource is written with no default.
        /// </summary>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsElement<string>("http://dev.scada.example/scada/schemas", "c", this.Color, ColorHelper.BlackColor);
            writer.WriteObject("http://dev.scada.example/scada/schemas", "r", (IRalrovoSerializable)this.Resource);
            writer.WriteValueAsAttribute<bool>("http://dev.scada.example/scada/schemas", "fy", this.FixedYAxis, false);
            writer.WriteValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymin", this.FixedYAxisMin, 0.0);
            writer.WriteValueAsAttribute<double>("http://dev.scada.example/scada/schemas", "fymax", this.FixedYAxisMax, 0.0);
        }
        #endregion
    }
}
