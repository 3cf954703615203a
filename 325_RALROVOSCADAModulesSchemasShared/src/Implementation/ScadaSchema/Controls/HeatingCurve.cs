using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Modules.Schemas.Shared.Implementation.ScadaSchema.Controls
{
    /// <summary>
    /// This class stores all properties of a single heating curve point.
    /// </summary>
    [SerializationGuid("7039B85C-8016-4495-BF50-43B8BC2B8B35")]
    public struct HeatingCurvePoint : IRalrovoSerializable
    {
        /// <summary>
        /// The order in which points should be plotted.
        /// </summary>
        public int Order;

        /// <summary>
        /// The HMI resource of the X value.
        /// </summary>
        public ResourceReference XResource;

        /// <summary>
        /// The HMI resource of the Y value.
        /// </summary>
        public ResourceReference YResource;

        #region IRalrovoSerializable implementation

        /// <inheritdoc/>
        public string DefaultName
        {
            get
            {
                return "p";
            }
        }

        /// <inheritdoc/>
        public void ReadFrom(IReader reader)
        {
            // Order sets the plotting sequence, and the list is not sorted on read or write, so
            // whoever draws the points has to order them by this value.
            Order = reader.ReadValueAsAttribute("http://schemas.vendor.example/scada/schemas", "o", 0);
            XResource = reader.ReadObject<ResourceReference>("http://schemas.vendor.example/scada/schemas", "xr");
            YResource = reader.ReadObject<ResourceReference>("http://schemas.vendor.example/scada/schemas", "yr");
        }

        /// <summary>
        /// Gets the type id of this component.
        /// </summary>
        public System.Guid TypeId
        {
            // NOTE: Do not modify or remove this property.
            get
            {
                // The type id comes from the SerializationGuid attribute above, so changing that
                // Guid breaks loading of files saved earlier.
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <inheritdoc/>
        public void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute("http://schemas.vendor.example/scada/schemas", "o", Order);
            writer.WriteObject("http://schemas.vendor.example/scada/schemas", "xr", XResource);
            writer.WriteObject("http://schemas.vendor.example/scada/schemas", "yr", YResource);
        }

        #endregion
    }

    /// <summary>
    /// This class stores all properties of a heating curve line.
    /// </summary>
    [SerializationGuid("39F32223-D4D4-4981-B29B-F7028F97E6DD")]
    public struct HeatingCurveLine : IRalrovoSerializable
    {
        /// <summary>
        /// Color of the heating curve's line.
        /// </summary>
        public string LineColor;

        /// <summary>
        /// Color of the heating curve's points.
        /// </summary>
        public string PointColor;

        /// <summary>
        /// List of all points in the heating curve
        /// </summary>
        public List<HeatingCurvePoint> Points;

        /// <inheritdoc/>
        public string DefaultName
        {
            get
            {
                return "l";
            }
        }

        /// <inheritdoc/>
        public void ReadFrom(IReader reader)
        {
            LineColor = reader.ReadValueAsElement("http://schemas.vendor.example/scada/schemas", "lc", ColorHelper.BlackColor);
            PointColor = reader.ReadValueAsElement("http://schemas.vendor.example/scada/schemas", "pc", ColorHelper.BlackColor);
            // The read list is copied into a new List; the List constructor throws if the reader
            // returns null for a missing "points" element.
            Points = new List<HeatingCurvePoint>(reader.ReadListOfObjects<HeatingCurvePoint>("http://schemas.vendor.example/scada/schemas", "points"));
        }

        /// <summary>
        /// Gets the type id of this component.
        /// </summary>
        public System.Guid TypeId
        {
            // NOTE: Do not modify or remove this property.
            get
            {
                return SerializationGuidAttribute.GetTypeGuid(GetType());
            }
        }

        /// <inheritdoc/>
        public void WriteTo(IWriter writer)
        {
            // A color equal to BlackColor matches the default, which ReadFrom restores as black
            // when the element is missing.
            writer.WriteValueAsElement("http://schemas.vendor.example/scada/schemas", "lc", LineColor, ColorHelper.BlackColor);
            writer.WriteValueAsElement("http://schemas.vendor.example/scada/schemas", "pc", PointColor, ColorHelper.BlackColor);
            // Points is a struct field and is null in a default HeatingCurveLine, so it must be
            // set before WriteTo.
            writer.WriteListOfObjects("http://schemas.vendor.example/scada/schemas", "points", Points);
        }
    }
}
