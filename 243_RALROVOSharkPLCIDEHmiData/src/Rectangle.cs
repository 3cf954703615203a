/*
 * Models a rectangle with a fill colour string, a corner radius and an optional corner radius
 * mask, added to the shared element data.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("{036B2252-1DD7-485C-A6D8-E8B3C8900D1B}")]
    public class Rectangle : HmiElement
    {
        public String Fill;
        public int CornerRadius;
        public String CornerRadiusMask;

        public const string XML_ELEMENT_rectangle = "rectangle";
        public const string XML_ATTRIBUTE_fill = "fill";
        public const string XML_ATTRIBUTE_cornerRadius = "cornerRadius";
        public const string XML_ATTRIBUTE_cornerRadiusMask = "cornerRadiusMask";

        public override string DefaultName { get { return XML_ELEMENT_rectangle; } }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            // The fallbacks passed here are the fill string shown, radius 0 and a null mask. A new
            // instance does not get them: Fill and CornerRadiusMask stay null and CornerRadius
            // stays 0 until ReadFrom runs.
            Fill = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_fill, "#00000000");
            CornerRadius = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_cornerRadius, 0);
            CornerRadiusMask = reader.ReadValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_cornerRadiusMask, (String)null);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);

            // Fill and CornerRadius are written unconditionally.
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_fill, Fill);
            writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_cornerRadius, CornerRadius);

            // Only the mask is optional, so a null mask leaves out its attribute.
            if (CornerRadiusMask!=null)
            {
                writer.WriteValueAsAttribute(Index.XML_NAMESPACE, XML_ATTRIBUTE_cornerRadiusMask, CornerRadiusMask);
            }
        }
    }
}
