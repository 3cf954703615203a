using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// A tag that is saved with the object it is attached to.
    /// </summary>
    public interface IRalrovoSerializableTag : ITag, IRalrovoSerializable
    {
    }
}
