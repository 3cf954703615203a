/*
 * The two modes carried by address view events: Start (0) and Stop (1).
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.Events
{
    public enum AddressViewMode
    {
        Start,
        Stop
    }
}
