/*
 * Specialises the generic external variable link metadata for HmiStateMappings values under a
 * fixed serialization GUID, offering a key and value constructor and a parameterless one.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    [SerializationGuid("3DF3DFA8-1DE2-4873-8DB5-0E8EF6022280")]
    public class ExternalVariableLinkMetadata_HmiStateMappings : ExternalVariableLinkMetadata<HmiStateMappings>
    {
        public ExternalVariableLinkMetadata_HmiStateMappings(string key, HmiStateMappings value)
            : base(key, value)
        {
        }

        public ExternalVariableLinkMetadata_HmiStateMappings()
        {
        }
    }
}
