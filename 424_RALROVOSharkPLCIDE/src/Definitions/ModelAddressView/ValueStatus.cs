/*
 * Three-state status of a value: not yet known, valid, or invalid.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView
{
    public enum ValueStatus
    {
        Unknown = 0,
        Valid = 1,
        Invalid = 2,
    }
}
