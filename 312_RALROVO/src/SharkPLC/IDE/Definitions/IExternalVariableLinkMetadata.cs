/*
 * Link metadata that can be serialized and is identified by a string key.
 */
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public interface IExternalVariableLinkMetadata : IRalrovoSerializable
    {
        string Key { get; }
    }
}
