/*
 * Task metadata: an Id, a Serialized flag, DependsOn names, and a File and Line.
 */
namespace RALROVO.ApplicationModel.Definitions.CompositionAttributes
{
    public interface ITaskMetadata
    {
        string Id { get; }
        bool Serialized { get; }
        string[] DependsOn { get; }
        string File { get; }
        int Line { get; }
    }
}
