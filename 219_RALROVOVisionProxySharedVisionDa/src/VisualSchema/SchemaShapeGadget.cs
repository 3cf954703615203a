/*
 * Adds shape settings to the base schema gadget and serializes them as attributes after the base
 * ones. The shape kind is stored by name, not by number, through the StringToShapeType and
 * ShapeTypeToString pair. Because of that, reordering ShapeType does not change stored data. The
 * other shape fields are plain integers read with a default of 0.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel.VisualSchema
{
    [SerializationGuid("C0DE63C3-F6DF-4C3F-A764-A648851C717F")]
    public class SchemaShapeGadget : SchemaGadget
    {
        #region Public Enumerations

        /// <summary>
        /// Stored as the strings circle, pipe, rectangle and roundRectangle. shRectangle is both
        /// the default value and the fallback for unknown text.
        /// </summary>
        public enum ShapeType
        {
            shRectangle,
            shRoundRect,
            shCircle,
            shPipe
        }

        #endregion

        #region Public Structures

        public struct ShapeGadgetData
        {
            public ShapeType Kind;
            public int Thickness;
            public int CornerRadius;
            public int Angle;
            public int OrigWidth;
            public int OrigHeight;
        }

        #endregion

        #region Private Fields

        private ShapeGadgetData m_ShapeGadgetData;

        #endregion

        #region Constructors and Destructor

        public SchemaShapeGadget ()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns a copy of the private struct; only ReadFrom changes the gadget's own data.
        /// </summary>
        public ShapeGadgetData Data => m_ShapeGadgetData;

        #endregion

        #region Public Methods

        public override void ReadFrom (IReader reader)
        {
            base.ReadFrom (reader);

            m_ShapeGadgetData.Angle = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "angle", 0);
            m_ShapeGadgetData.CornerRadius = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "cornerRadius", 0);
            // An absent kind passes an empty string, which StringToShapeType maps to shRectangle.
            m_ShapeGadgetData.Kind = StringToShapeType (reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "kind", string.Empty));
            // The attribute names originalHeight and originalWidth differ from the field names
            // OrigHeight and OrigWidth.
            m_ShapeGadgetData.OrigHeight = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "originalHeight", 0);
            m_ShapeGadgetData.OrigWidth = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "originalWidth", 0);
            m_ShapeGadgetData.Thickness = reader.ReadValueAsAttribute ("http://schemas.example/vision-proxy", "thickness", 0);
        }

        public override void WriteTo (IWriter writer)
        {
            base.WriteTo (writer);

            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "angle", m_ShapeGadgetData.Angle);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "cornerRadius", m_ShapeGadgetData.CornerRadius);
            // For example, shPipe is written as "pipe" and reads back as shPipe.
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "kind", ShapeTypeToString (m_ShapeGadgetData.Kind));
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "originalHeight", m_ShapeGadgetData.OrigHeight);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "originalWidth", m_ShapeGadgetData.OrigWidth);
            writer.WriteValueAsAttribute ("http://schemas.example/vision-proxy", "thickness", m_ShapeGadgetData.Thickness);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Matching is exact and case-sensitive. "roundRectangle" gives shRoundRect, while
        /// "RoundRectangle", an empty string or null all fall to the default, shRectangle.
        /// </summary>
        private ShapeType StringToShapeType (string shapeType)
        {
            switch (shapeType)
            {
                case "circle":
                    return ShapeType.shCircle;
                case "pipe":
                    return ShapeType.shPipe;
                case "rectangle":
                    return ShapeType.shRectangle;
                case "roundRectangle":
                    return ShapeType.shRoundRect;
                default:
                    return ShapeType.shRectangle;
            }
        }
        /// <summary>
        /// Inverse of StringToShapeType for the four named members. Any other numeric value, such
        /// as (ShapeType)9, is written as "rectangle" and so reads back as shRectangle.
        /// </summary>
        private string ShapeTypeToString (ShapeType shapeType)
        {
            switch (shapeType)
            {
                case ShapeType.shCircle:
                    return "circle";
                case ShapeType.shPipe:
                    return "pipe";
                case ShapeType.shRectangle:
                    return "rectangle";
                case ShapeType.shRoundRect:
                    return "roundRectangle";
                default:
                    return "rectangle";
            }
        }

        #endregion
    }
}
