/*
 * Three processor kinds stored as a byte; None is zero and the default.
 */
namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors;

public enum MessageProcessorType : byte
{
    None,
    JPath,
    TemplatedBlob
}
