/*
 * Kind of communication target: serial or device. Unknown is the 0 default.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel
{
    public enum TargetType
    {
        Unknown = 0,
        Serial,
        Device,
    }
}
