// The MEF metadata view of VariableMetadataSectionPropertyAttribute (one attribute per
// property, so single values), which no part declares; written from the attribute and its reader
// MetadataPropertyExportHelpers.
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public interface IVariableMetadataSectionPropertyMetadata
    {
        int CodePage { get; }
        byte TokenId { get; }
        string PartName { get; }
        string ValueFormatterKey { get; }
        int Priority { get; }
        bool Attribute { get; }
    }
}
