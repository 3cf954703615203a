/*
 * Whether a value is valid or invalid. Unknown is the 0 default.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
    public enum ValueStatus
    {
        Unknown = 0,
        Valid,
        Invalid
    }
}
