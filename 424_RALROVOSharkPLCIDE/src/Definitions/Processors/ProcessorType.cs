/*
 * Processor kinds: raw, simple JPath and text formatter, numbered 0 to 2.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    public enum ProcessorType
    {
        Raw,
        SimpleJPath,
        TextFormatter,
    }
}
