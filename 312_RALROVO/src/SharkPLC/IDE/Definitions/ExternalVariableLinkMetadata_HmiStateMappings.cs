using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// This GUID identifies the type in persisted data, so changing it breaks loading of content
    /// that was already saved.
    /// </summary>
    [SerializationGuid("B9D69DFC-0349-4972-8001-40DF7E657531")]
    public class ExternalVariableLinkMetadata_HmiStateMappings : ExternalVariableLinkMetadata<HmiStateMappings>
    {
        public ExternalVariableLinkMetadata_HmiStateMappings(string key, HmiStateMappings value)
            : base(key, value)
        {
        }

        /// <summary>
        /// A parameterless constructor, presumably for the serializer.
        /// </summary>
        public ExternalVariableLinkMetadata_HmiStateMappings()
        {
        }
    }
}
