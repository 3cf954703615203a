/*
 * Describes one series of an HMI chart and persists it as attributes in the HMI namespace. The
 * constructor applies the DEFAULT_ values through a virtual initializer. ReadFrom then assigns
 * every property from the reader without passing any fallback, unlike HmiElement and Image.
 * WriteTo emits the same seven attributes in the same order, so an attribute name changed on one
 * side must also change on the other or a round trip loses that value. YAxisRef and
 * VariableReference are kept as a plain string and Uri, and nothing here resolves them.
 */
using System;

using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("2C1481ED-E4D5-43A1-85CC-68312DA810BE")]
    public class ChartSeries : IRalrovoSerializable
    {

        public const string XML_ELEMENT_series = "series";
        public const string XML_ATTRIBUTE_name = "name";
        public const string XML_ATTRIBUTE_color = "color";
        public const string XML_ATTRIBUTE_thickness = "thickness";
        public const string XML_ATTRIBUTE_showPoints = "showPoints";
        public const string XML_ATTRIBUTE_stringFormat = "stringFormat";
        public const string XML_ATTRIBUTE_yAxisRef = "yAxisRef";

        public const string XML_ATTRIBUTE_varRef = "varRef";

        public const string DEFAULT_Color = "#FF000000";
        public const int DEFAULT_Thickness = 1;
        public const bool DEFAULT_ShowPoints = true;

        public string Name { get; set; }
        public string Color { get; set; }
        public int Thickness { get; set; }
        public bool ShowPoints { get; set; }

        public string StringFormat { get; set; }

        public string YAxisRef { get; set; }
        public Uri VariableReference { get; set; }

        public ChartSeries()
        {
            InitializeDefaultValues();
        }

        /// <summary>
        /// This is virtual and called from the constructor, so a subclass override runs before that
        /// subclass's own constructor body.
        /// </summary>
        protected virtual void InitializeDefaultValues()
        {
            Color = DEFAULT_Color;
            Thickness = DEFAULT_Thickness;
            ShowPoints = DEFAULT_ShowPoints;
        }

        public virtual string DefaultName => XML_ELEMENT_series;

        public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(GetType());

        /// <summary>
        /// No fallback is passed, so a missing attribute yields whatever the reader returns for
        /// that type, not the DEFAULT_ constants.
        /// </summary>
        public virtual void ReadFrom(IReader reader)
        {
            Name = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_name);
            Color = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_color);
            Thickness = reader.ReadValueAsAttribute<int>(NsHmi.NamespaceName, XML_ATTRIBUTE_thickness);
            ShowPoints = reader.ReadValueAsAttribute<bool>(NsHmi.NamespaceName, XML_ATTRIBUTE_showPoints);
            StringFormat = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_stringFormat);
            YAxisRef = reader.ReadValueAsAttribute<string>(NsHmi.NamespaceName, XML_ATTRIBUTE_yAxisRef);

            VariableReference = reader.ReadValueAsAttribute<Uri>(NsHmi.NamespaceName, XML_ATTRIBUTE_varRef);
        }

        /// <summary>
        /// Every attribute is written unconditionally, even when Name, StringFormat, YAxisRef or
        /// VariableReference is null.
        /// </summary>
        public virtual void WriteTo(IWriter writer)
        {
            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_name, Name);
            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_color, Color);
            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_thickness, Thickness);
            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_showPoints, ShowPoints);
            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_stringFormat, StringFormat);
            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_yAxisRef, YAxisRef);

            writer.WriteValueAsAttribute(NsHmi.NamespaceName, XML_ATTRIBUTE_varRef, VariableReference);
        }
    }
}
