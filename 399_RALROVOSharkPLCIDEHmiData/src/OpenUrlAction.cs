/*
 * An action storing a Uri and a target, serialized as url and target attributes after the event
 * attribute that OnEventAction handles.
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("B9A45957-B3B7-45CB-A307-8307DECB846F")]
    public class OpenUrlAction : OnEventAction
    {
        public const string XML_ELEMENT_openUrlAction = "openUrlAction";
        public const string XML_ATTRIBUTE_url = "url";
        public const string XML_ATTRIBUTE_target = "target";

        /// <summary>
        /// This readonly instance field is assigned nowhere in this class, so it holds
        /// default(OpenUrlTarget). The constructor and ReadFrom both fall back to it.
        /// </summary>
        public readonly OpenUrlTarget DEFAULT_Target;

        public Uri Url { get; set; }
        public OpenUrlTarget Target { get; set; }

        public override string DefaultName => XML_ELEMENT_openUrlAction;

        public OpenUrlAction()
        {
            Target = DEFAULT_Target;
        }

        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);

            Url = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_url, defaultValue: default(Uri));

            Target = reader.ReadValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_target, DEFAULT_Target);
        }

        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // The url attribute is skipped when Url is null, and ReadFrom passes null as its
            // default. The target attribute is always written.
            if (Url != null)
            {
                writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_url, Url);
            }
            writer.WriteValueAsAttribute(HmiConstants.XML_NAMESPACE, XML_ATTRIBUTE_target, Target);
        }
    }
}
