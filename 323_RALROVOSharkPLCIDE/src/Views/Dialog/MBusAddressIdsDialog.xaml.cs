/*
 * Defines the two address kinds, with Primary as 0 and therefore the default.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
    public enum MbusAddressType : int
    {
        Primary = 0,
        Secondary = 1
    }
}
