// The MEF metadata view of VariableMetadataSectionPropertyFormatterAttribute, written from its caller
// MetadataPropertyExportHelpers (formatters keyed by FormatterKey).
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public interface IVariableMetadataSectionPropertyFormatterMetadata
    {
        string FormatterKey { get; }
    }
}
