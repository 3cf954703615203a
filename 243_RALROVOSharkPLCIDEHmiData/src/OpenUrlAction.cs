using RALROVO.Core.Persistence.Serialization;
using System;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    /// <summary>
    /// Action element to open the specified URL when the action is executed.
    /// </summary>
    [SerializationGuid("B9A45957-B3B7-45CB-A307-8307DECB846F")]
    public class OpenUrlAction : OnEventAction
    {
        /// <summary>
        /// XML tag name of the serialization file
        /// </summary>
        public const string XML_ELEMENT_openUrlAction = "openUrlAction";
        /// <summary>
        /// XML attribute name for the  <see cref="Url"/> property
        /// </summary>
        public const string XML_ATTRIBUTE_url = "url";

        /// <summary>
        /// gets or sets the URL to be opened when this action is executed.
        /// </summary>
        public Uri Url { get; set; }

        /// <inheritdoc />
        public override string DefaultName => XML_ELEMENT_openUrlAction;

        /// <inheritdoc />
        public override void ReadFrom(IReader reader)
        {
            base.ReadFrom(reader);
            // This reads the same url attribute that WriteTo writes only when it is set, and a
            // missing attribute yields null.
            Url = reader.ReadValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_url, default(Uri));
        }

        /// <inheritdoc />
        public override void WriteTo(IWriter writer)
        {
            base.WriteTo(writer);
            // A null Url writes no attribute, and reading then gives null back, so the value
            // survives a save and load.
            if (Url != default) writer.WriteValueAsAttribute(HmiNamespaces.HMI_NS, XML_ATTRIBUTE_url, Url);
        }
    }
}
