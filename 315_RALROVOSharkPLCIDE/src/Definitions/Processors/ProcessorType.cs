/*
 * Names three processor kinds: raw, simple JPath and text formatter.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Processors
{
    public enum ProcessorType { Raw, SimpleJPath, TextFormatter }
}
