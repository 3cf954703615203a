using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Core.Extensibility
{
    /// <summary>
    /// Data that can be merged with another instance and saved.
    /// </summary>
    public interface IMergeableAndSerializable : IMergeable, IRalrovoSerializable
    {
    }
}
