/*
 * Enumerates four error kinds, named for duplicate, out-of-range, decimal and other values.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.LibraryModel
{
    public enum StateMappingsErrorKind
    {
        DuplicateValue,
        OutOfRangeValue,
        DecimalValue,
        Other
    }
}
