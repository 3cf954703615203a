/*
 * Kinds of dataset type: native, enum, struct, bit flags, transform and derived.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel
{
    public enum TypeKind
    {
        Native,
        Enum,
        Struct,
        BitFlags,
        Transform,
        Derived
    }
}
